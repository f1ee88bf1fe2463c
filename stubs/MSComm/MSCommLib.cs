// Stand-in for Microsoft's MSComm ActiveX serial control (MSCOMM32.OCX) as its interop assembly
// MSCommLib presents it to the program: only the members the program calls. Serial port COMn is
// the file $COMPORT_DIR/COMn (a serial device or pseudo-terminal); bytes go through libc
// open/read/write/close and the line settings are applied with stty.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace MSCommLib
{
	public enum HandshakeConstants
	{
		comNone = 0,
		comXOnXoff = 1,
		comRTS = 2,
		comRTSXOnXOff = 3
	}

	public enum InputModeConstants
	{
		comInputModeText = 0,
		comInputModeBinary = 1
	}

	public delegate void DMSCommEvents_OnCommEventHandler();

	public interface MSComm
	{
		short CommPort { get; set; }
		string Settings { get; set; }
		bool PortOpen { get; set; }
		short RThreshold { get; set; }
		bool DTREnable { get; set; }
		HandshakeConstants Handshaking { get; set; }
		InputModeConstants InputMode { get; set; }
		short InputLen { get; set; }
		bool NullDiscard { get; set; }
		short InBufferSize { get; set; }
		object Input { get; }
		object Output { set; }
		short InBufferCount { get; }
		short OutBufferCount { get; }
		void AboutBox();
	}

	public class MSCommClass : MSComm
	{
		[DllImport("libc", SetLastError = true)]
		static extern int open(string path, int flags);
		[DllImport("libc", SetLastError = true)]
		static extern int close(int fd);
		[DllImport("libc", SetLastError = true)]
		static extern IntPtr read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)]
		static extern IntPtr write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)]
		static extern int poll(int[] fds, uint nfds, int timeout);
		[DllImport("libc", SetLastError = true)]
		static extern int flock(int fd, int operation);

		const int O_RDWR = 2;
		const int O_NOCTTY = 0x100;
		const int POLLIN = 1;
		const int LOCK_EX = 2;
		const int LOCK_NB = 4;

		public event DMSCommEvents_OnCommEventHandler OnComm;

		readonly object port_lock = new object();
		readonly List<byte> in_buffer = new List<byte>();
		readonly SynchronizationContext creator_context = SynchronizationContext.Current;
		int fd = -1;
		int generation = 0;
		Thread reader = null;
		bool on_comm_pending = false;
		short comm_port = 1;
		string settings = "9600,n,8,1";

		public short CommPort
		{
			get { return comm_port; }
			set
			{
				if (PortOpen)
					throw new InvalidOperationException("Port already open");
				comm_port = value;
			}
		}

		string PortPath()
		{
			string dir = Environment.GetEnvironmentVariable("COMPORT_DIR");
			if (dir == null)
				throw new IOException("COMPORT_DIR is not set: no serial ports");
			return Path.Combine(dir, "COM" + comm_port);
		}

		/// <summary>
		/// "baud,parity,databits,stopbits", e.g. "115200,n,8,1"; applied at once when the port is open.
		/// </summary>
		public string Settings
		{
			get { return settings; }
			set
			{
				SttyArguments(value);
				settings = value;
				lock (port_lock)
				{
					if (fd >= 0)
						ApplySettings();
				}
			}
		}

		static string SttyArguments(string value)
		{
			string[] parts = value.Split(',');
			if (parts.Length != 4)
				throw new ArgumentException("Invalid property value: " + value);
			string args = Convert.ToUInt32(parts[0]) + " raw -echo cs" + Convert.ToUInt16(parts[2]);
			switch (char.ToLower(parts[1][0]))
			{
				case 'n': args += " -parenb"; break;
				case 'e': args += " parenb -parodd"; break;
				case 'o': args += " parenb parodd"; break;
				default: throw new ArgumentException("Invalid parity: " + value);
			}
			return args + (parts[3] == "1" ? " -cstopb" : " cstopb");
		}

		void ApplySettings()
		{
			Process stty = Process.Start(new ProcessStartInfo("stty", "-F " + PortPath() + " " + SttyArguments(settings)) { UseShellExecute = false });
			stty.WaitForExit();
		}

		/// <summary>
		/// Opening takes the port for this control alone; a port that does not exist or is open
		/// elsewhere throws, as the control does.
		/// </summary>
		public bool PortOpen
		{
			get { lock (port_lock) { return fd >= 0; } }
			set
			{
				lock (port_lock)
				{
					if (value == (fd >= 0))
						return;
					if (value)
					{
						string path = PortPath();
						int new_fd = open(path, O_RDWR | O_NOCTTY);
						if (new_fd < 0)
							throw new IOException("Port not found: COM" + comm_port);
						if (flock(new_fd, LOCK_EX | LOCK_NB) != 0)
						{
							close(new_fd);
							throw new IOException("Port already open: COM" + comm_port);
						}
						fd = new_fd;
						generation++;
						ApplySettings();
						in_buffer.Clear();
						reader = new Thread(ReadLoop);
						reader.IsBackground = true;
						reader.Start(generation);
					}
					else
					{
						close(fd);
						fd = -1;
						generation++;
					}
				}
				if (!value && reader != null && reader != Thread.CurrentThread)
					reader.Join();
			}
		}

		public short RThreshold { get; set; }
		public bool DTREnable { get; set; }
		public HandshakeConstants Handshaking { get; set; }
		public InputModeConstants InputMode { get; set; }
		public short InputLen { get; set; }
		public bool NullDiscard { get; set; }
		public short InBufferSize { get; set; }

		/// <summary>
		/// InputLen bytes from the receive buffer, all waiting bytes when InputLen is 0.
		/// </summary>
		public object Input
		{
			get
			{
				lock (port_lock)
				{
					int n = (InputLen == 0) ? in_buffer.Count : Math.Min((int)InputLen, in_buffer.Count);
					byte[] bytes = in_buffer.GetRange(0, n).ToArray();
					in_buffer.RemoveRange(0, n);
					return bytes;
				}
			}
		}

		public object Output
		{
			set
			{
				byte[] bytes = (byte[])value;
				lock (port_lock)
				{
					if (fd < 0)
						throw new InvalidOperationException("Operation valid only when the port is open");
					int done = 0;
					while (done < bytes.Length)
					{
						byte[] rest = new byte[bytes.Length - done];
						Array.Copy(bytes, done, rest, 0, rest.Length);
						int n = (int)write(fd, rest, (IntPtr)rest.Length);
						if (n < 0)
							throw new IOException("Write failed on COM" + comm_port);
						done += n;
					}
				}
			}
		}

		public short InBufferCount
		{
			get { lock (port_lock) { return (short)in_buffer.Count; } }
		}

		/// <summary>
		/// Writes complete before Output returns, so nothing waits to be sent.
		/// </summary>
		public short OutBufferCount
		{
			get { return 0; }
		}

		public void AboutBox()
		{
			System.Windows.Forms.MessageBox.Show("MSComm control stand-in: COMn is $COMPORT_DIR/COMn", "About MSComm");
		}

		void ReadLoop(object reader_generation)
		{
			byte[] chunk = new byte[4096];
			while (true)
			{
				int n = 0;
				int[] poll_fd;
				lock (port_lock)
				{
					if (generation != (int)reader_generation)
						return;
					poll_fd = new int[] { fd, POLLIN };
				}
				if (poll(poll_fd, 1, 20) <= 0)
					continue;
				bool raise = false;
				lock (port_lock)
				{
					if (generation != (int)reader_generation)
						return;
					if ((poll_fd[1] >> 16 & POLLIN) != 0)
						n = (int)read(fd, chunk, (IntPtr)chunk.Length);
					for (int i = 0; i < n; i++)
						if (!(NullDiscard && chunk[i] == 0))
							in_buffer.Add(chunk[i]);
					if (n > 0 && RThreshold > 0 && in_buffer.Count >= RThreshold && !on_comm_pending)
						raise = on_comm_pending = true;
				}
				if (n <= 0)
					Thread.Sleep(20);	// the other end is gone: nothing to read until it is back
				else if (!raise)
					continue;
				else if (creator_context != null)
					creator_context.Post(RaiseOnComm, null);
				else
					RaiseOnComm(null);
			}
		}

		/// <summary>
		/// An exception in the program's handler goes back to the control, which ignores it.
		/// </summary>
		void RaiseOnComm(object state)
		{
			lock (port_lock)
			{
				on_comm_pending = false;
				if (fd < 0 || in_buffer.Count == 0)
					return;
			}
			try
			{
				if (OnComm != null)
					OnComm();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("MSComm OnComm handler: " + e.Message);
			}
		}
	}
}

namespace AxMSCommLib
{
	/// <summary>
	/// The ActiveX host wrapper of the control as the form designer creates it.
	/// </summary>
	public class AxMSComm : System.Windows.Forms.Control, System.ComponentModel.ISupportInitialize
	{
		public System.Windows.Forms.ContainerControl ContainingControl { get; set; }

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}

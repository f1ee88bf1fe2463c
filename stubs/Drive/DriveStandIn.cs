// Stand-in for the servo drive: the device at the other end of the CP210x USB-serial bridge. It plays
// the drive's application firmware (CommunicationProtocol frames answered from a text data file), its
// boot ROM's serial boot (echo, autobaud, key, blocks) and the serial flash programming kernel the boot
// loads (PacketController packets on a flash memory kept while the process runs). It follows the
// bridge's GPIO latch file $COMPORT_DIR/COMn.latch for reset and boot mode, and registers its port in
// the (mono) registry as Windows' driver does when the bridge is plugged in.
//
// Usage: mono DriveStandIn.exe DEVICE_PATH COMn DATA_FILE
//   DEVICE_PATH  the serial device to open (socat's other end of a pseudo-terminal pair)
//   COMn         the COM port name the bridge is attached as
//   DATA_FILE    the data file (format: sample-drive.txt); Save Changes writes it back
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace DriveStandIn
{
	class DriveObject
	{
		public ushort number;
		public string type;
		public string name;
		public string value;
		public string start_value;
	}

	class DrivePage
	{
		public ushort start;
		public ushort end;
		public string name;
	}

	/// <summary>
	/// The drive's table: PING answer, pages, objects, error-log slots; read from and written to
	/// the data file.
	/// </summary>
	class DriveTable
	{
		public const int LOG_SLOTS = 1280;
		public const string EMPTY_LOG = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";

		public string ping = "";
		public List<DrivePage> pages = new List<DrivePage>();
		public List<DriveObject> objects = new List<DriveObject>();
		public Dictionary<ushort, DriveObject> by_number = new Dictionary<ushort, DriveObject>();
		public string[] log = new string[LOG_SLOTS];

		public static bool IsHex(string s, int length)
		{
			if (s.Length != length)
				return false;
			foreach (char c in s)
			{
				if (!Uri.IsHexDigit(c))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Whether value is in the transmit format of SV_Object.ToTransmitString for the type.
		/// </summary>
		public static bool ValidValue(string type, string value)
		{
			if (type == "U16" || type == "S16")
				return IsHex(value, 4);
			if (type == "U32" || type == "S32" || type == "F32" || type.StartsWith("Q"))
				return IsHex(value, 8);
			if (type == "STRING")
				return IsHex(value, 32 * 4);
			return value.Length > 0 && value.IndexOfAny(new char[] { ',', '\r', '\n' }) < 0;
		}

		public static DriveTable Load(string path)
		{
			DriveTable table = new DriveTable();
			for (int i = 0; i < LOG_SLOTS; i++)
				table.log[i] = EMPTY_LOG;
			string[] lines = File.ReadAllLines(path);
			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n].Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				int space = line.IndexOf(' ');
				string key = space < 0 ? line : line.Substring(0, space);
				string text = space < 0 ? "" : line.Substring(space + 1).Trim();
				string[] f = text.Split(',');
				try
				{
					if (key == "PING")
					{
						table.ping = text;
					}
					else if (key == "PAGE" && f.Length == 3 && IsHex(f[0], 4) && IsHex(f[1], 4))
					{
						DrivePage page = new DrivePage();
						page.start = Convert.ToUInt16(f[0], 16);
						page.end = Convert.ToUInt16(f[1], 16);
						page.name = f[2];
						table.pages.Add(page);
					}
					else if (key == "OBJECT" && f.Length == 4 && IsHex(f[0], 4) && ValidValue(f[1], f[3]))
					{
						DriveObject obj = new DriveObject();
						obj.number = Convert.ToUInt16(f[0], 16);
						obj.type = f[1];
						obj.name = f[2];
						obj.value = obj.start_value = f[3].ToUpperInvariant();
						table.by_number.Add(obj.number, obj);
						table.objects.Add(obj);
					}
					else if (key == "LOG" && f.Length == 2 && IsHex(f[0], 4) && IsHex(f[1], 32))
					{
						table.log[Convert.ToInt32(f[0], 16)] = f[1].ToUpperInvariant();
					}
					else
					{
						throw new FormatException("not an entry");
					}
				}
				catch (Exception e)
				{
					throw new FormatException(path + " line " + (n + 1) + ": " + e.Message + ": " + lines[n]);
				}
			}
			return table;
		}

		public void Save(string path)
		{
			StringBuilder s = new StringBuilder();
			s.Append("# Drive stand-in data file (written by Save Changes); format as in stubs/Drive/sample-drive.txt\n");
			s.Append("PING " + ping + "\n");
			List<DriveObject> written = new List<DriveObject>();
			foreach (DrivePage page in pages)
			{
				s.Append("\nPAGE " + string.Format("{0:X4},{1:X4},{2}", page.start, page.end, page.name) + "\n");
				foreach (DriveObject obj in objects)
				{
					if (obj.number >= page.start && obj.number <= page.end && !written.Contains(obj))
					{
						s.Append(ObjectLine(obj));
						written.Add(obj);
					}
				}
			}
			foreach (DriveObject obj in objects)
			{
				if (!written.Contains(obj))
					s.Append(ObjectLine(obj));
			}
			s.Append("\n");
			for (int i = 0; i < LOG_SLOTS; i++)
			{
				if (log[i] != EMPTY_LOG)
					s.Append(string.Format("LOG {0:X4},{1}\n", i, log[i]));
			}
			File.WriteAllText(path, s.ToString());
		}

		static string ObjectLine(DriveObject obj)
		{
			return string.Format("OBJECT {0:X4},{1},{2},{3}\n", obj.number, obj.type, obj.name, obj.value);
		}
	}

	class Drive
	{
		[StructLayout(LayoutKind.Sequential)]
		struct PollFd
		{
			public int fd;
			public short events;
			public short revents;
		}

		[DllImport("libc", SetLastError = true)]
		static extern int open(string path, int flags);
		[DllImport("libc")]
		static extern int close(int fd);
		[DllImport("libc", SetLastError = true)]
		static extern IntPtr read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)]
		static extern IntPtr write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)]
		static extern int poll(ref PollFd fds, uint nfds, int timeout);

		const int O_RDWR = 2;
		const int O_NOCTTY = 0x100;
		const short POLLIN = 1;

		// latch bits of USBControlPanel.BootPorts / BootMode
		const byte RESET = 0x04;
		const byte BOOT_BITS = 0x0B;
		const byte BOOT_SCI = 0x03;

		// flash sectors A..J of FlashProgrammer.flash_sectors; erase option1 bit i = sector i
		static readonly uint[] sector_start = { 0x3F8000, 0x3F6000, 0x3F2000, 0x3EE000, 0x3EA000, 0x3E6000, 0x3E2000, 0x3DE000, 0x3DC000, 0x3DA000 };
		static readonly uint[] sector_end = { 0x3F9FFF, 0x3F7FFF, 0x3F5FFF, 0x3F1FFF, 0x3EDFFF, 0x3E9FFF, 0x3E5FFF, 0x3E1FFF, 0x3DDFFF, 0x3DBFFF };

		static readonly string[] command_names = { "PING", "SEND_INDEX", "SEND_OBJECT", "UPDATE_OBJECT", "DOWNLOAD_TEST_POINT", "SERIAL_TEST", "SAVE_CHANGES", "DOWNLOAD_ERROR_LOG", "ERASE_EEPROM" };

		enum Mode { APPLICATION, BOOT_ROM, FLASH_KERNEL }
		enum BootStep { AUTOBAUD, KEY, RESERVED, ENTRY, SIZE, ADDRESS, DATA }

		string device_path;
		string data_path;
		string latch_path;
		DriveTable table;
		int fd = -1;

		Mode mode = Mode.APPLICATION;
		bool held = false;
		int latch_count = 0;

		string rx_text = "";                    // application mode: received characters

		BootStep boot_step = BootStep.AUTOBAUD; // boot ROM
		List<byte> boot_field = new List<byte>();
		int block_size;
		uint entry_point;
		int blocks_loaded;
		int words_loaded;

		List<byte> packet = new List<byte>();   // flash kernel: packet being received
		Dictionary<uint, ushort> flash = new Dictionary<uint, ushort>();

		static void Print(string text)
		{
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
		}

		static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: DriveStandIn.exe DEVICE_PATH COMn DATA_FILE");
				return 2;
			}
			Drive drive = new Drive();
			try
			{
				drive.Start(args[0], args[1], Path.GetFullPath(args[2]));
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("drive: " + e.Message);
				return 1;
			}
			drive.Run();
			return 0;
		}

		void Start(string device, string com, string data_file)
		{
			device_path = device;
			data_path = data_file;
			table = DriveTable.Load(data_path);
			Print(string.Format("drive: data file {0}: {1} pages, {2} objects, PING {3}", data_path, table.pages.Count, table.objects.Count, table.ping));

			string key_name = @"SYSTEM\CurrentControlSet\Enum\USB\VID_10C4&PID_EA60\" + com + @"\Device Parameters";
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(key_name))
			{
				key.SetValue("PortName", com);
			}
			Print(@"drive: registered HKLM\" + key_name + " PortName=" + com);

			string dir = Environment.GetEnvironmentVariable("COMPORT_DIR");
			if (string.IsNullOrEmpty(dir))
				dir = Path.GetDirectoryName(Path.GetFullPath(device));
			latch_path = Path.Combine(dir, com + ".latch");
			byte[] latch = ReadLatch();
			if (latch == null)
			{
				Print("drive: no latch file " + latch_path + ", application mode");
			}
			else
			{
				latch_count = latch[1];
				Boot(latch[0]);
				if ((latch[0] & RESET) == 0)
				{
					held = true;
					Print("drive: RESET low, held in reset");
				}
			}
		}

		void Run()
		{
			byte[] buf = new byte[4096];
			while (true)
			{
				if (fd < 0 && !OpenDevice())
				{
					Thread.Sleep(200);
					continue;
				}
				PollFd p = new PollFd();
				p.fd = fd;
				p.events = POLLIN;
				int ready = poll(ref p, 1, 2);
				// the latch is looked at before the bytes, so bytes sent after a reset are taken
				// in the mode the reset boots
				CheckLatch();
				if (ready <= 0 || p.revents == 0)
					continue;
				int n = (int)read(fd, buf, (IntPtr)buf.Length);
				if (n <= 0)
				{
					Print("drive: " + device_path + " closed (read " + n + "), reopening");
					close(fd);
					fd = -1;
					Thread.Sleep(200);
					continue;
				}
				if (held)
					continue;
				List<byte> output = new List<byte>();
				for (int i = 0; i < n; i++)
				{
					if (mode == Mode.APPLICATION)
						rx_text += (char)buf[i];
					else if (mode == Mode.BOOT_ROM)
						BootByte(buf[i], output);
					else
						KernelByte(buf[i], output);
				}
				if (mode == Mode.APPLICATION)
					ApplicationFrames(output);
				Write(output);
			}
		}

		bool OpenDevice()
		{
			try
			{
				Process stty = Process.Start(new ProcessStartInfo("stty", "-F " + device_path + " 115200 raw -echo") { UseShellExecute = false });
				stty.WaitForExit();
			}
			catch (Exception e)
			{
				Print("drive: stty: " + e.Message);
			}
			fd = open(device_path, O_RDWR | O_NOCTTY);
			if (fd < 0)
				return false;
			Print("drive: opened " + device_path);
			return true;
		}

		void Write(List<byte> output)
		{
			byte[] data = output.ToArray();
			int done = 0;
			while (fd >= 0 && done < data.Length)
			{
				byte[] rest = new byte[data.Length - done];
				Array.Copy(data, done, rest, 0, rest.Length);
				int n = (int)write(fd, rest, (IntPtr)rest.Length);
				if (n <= 0)
					break;
				done += n;
			}
		}

		#region Reset and boot (the bridge's GPIO latch)

		/// <summary>
		/// Returns { latch, release count } or null when there is no latch file (yet).
		/// </summary>
		byte[] ReadLatch()
		{
			try
			{
				if (!File.Exists(latch_path))
					return null;
				byte[] b = File.ReadAllBytes(latch_path);
				if (b.Length == 0)
					return null;
				return new byte[] { b[0], b.Length > 1 ? b[1] : (byte)0 };
			}
			catch (IOException)
			{
				return null;
			}
		}

		void CheckLatch()
		{
			byte[] latch = ReadLatch();
			if (latch == null)
				return;
			bool reset_low = (latch[0] & RESET) == 0;
			bool pulse = latch[1] != latch_count;
			latch_count = latch[1];
			if (pulse || (held && !reset_low))
			{
				held = false;
				Print(string.Format("reset: released (latch 0x{0:X2}, release count {1})", latch[0], latch[1]));
				Boot(latch[0]);
			}
			if (reset_low && !held)
			{
				held = true;
				Print(string.Format("reset: RESET low (latch 0x{0:X2}), held in reset", latch[0]));
			}
		}

		void Boot(byte latch)
		{
			rx_text = "";
			packet.Clear();
			if ((latch & BOOT_BITS) == BOOT_SCI)
			{
				mode = Mode.BOOT_ROM;
				boot_step = BootStep.AUTOBAUD;
				boot_field.Clear();
				blocks_loaded = words_loaded = 0;
				Print("boot: SCI boot mode, boot ROM waits for autobaud 'A'");
			}
			else
			{
				mode = Mode.APPLICATION;
				Print(string.Format("boot: FLASH boot mode (boot bits 0x{0:X2}), application running", latch & BOOT_BITS));
			}
		}

		#endregion

		#region Boot ROM (serial boot)

		int BootFieldSize()
		{
			switch (boot_step)
			{
				case BootStep.KEY: return 2;
				case BootStep.RESERVED: return 16;
				case BootStep.ENTRY: return 4;
				case BootStep.SIZE: return 2;
				case BootStep.ADDRESS: return 4;
				default: return 2 * block_size;
			}
		}

		// HexDataBlock.ConvertToBinaryTransmitString(uint): bits 16-23, 24-31, 0-7, 8-15
		static uint BootAddress(List<byte> f)
		{
			return (uint)(f[0] << 16 | f[1] << 24 | f[2] | f[3] << 8);
		}

		void BootByte(byte b, List<byte> echo)
		{
			if (boot_step == BootStep.AUTOBAUD || (boot_step == BootStep.KEY && boot_field.Count == 0 && b == 0x41))
			{
				if (b == 0x41)
				{
					echo.Add(b);
					boot_step = BootStep.KEY;
					Print("boot ROM: autobaud 'A' locked, echoed");
				}
				return;
			}
			echo.Add(b);
			boot_field.Add(b);
			if (boot_field.Count < BootFieldSize())
				return;
			switch (boot_step)
			{
				case BootStep.KEY:
					if (boot_field[0] != 0xAA || boot_field[1] != 0x08)
					{
						Print(string.Format("boot ROM: key 0x{0:X2}{1:X2} is not 0x08AA, boots from flash", boot_field[1], boot_field[0]));
						mode = Mode.APPLICATION;
						break;
					}
					Print("boot ROM: key 0x08AA");
					boot_step = BootStep.RESERVED;
					break;
				case BootStep.RESERVED:
					boot_step = BootStep.ENTRY;
					break;
				case BootStep.ENTRY:
					entry_point = BootAddress(boot_field);
					Print(string.Format("boot ROM: entry point 0x{0:X8}", entry_point));
					boot_step = BootStep.SIZE;
					break;
				case BootStep.SIZE:
					block_size = boot_field[0] | boot_field[1] << 8;
					if (block_size > 0)
					{
						boot_step = BootStep.ADDRESS;
						break;
					}
					Print(string.Format("boot ROM: loaded {0} blocks, {1} words; flash kernel runs from 0x{2:X8}", blocks_loaded, words_loaded, entry_point));
					mode = Mode.FLASH_KERNEL;
					packet.Clear();
					break;
				case BootStep.ADDRESS:
					Print(string.Format("boot ROM: block {0}: {1} words at 0x{2:X8}", blocks_loaded, block_size, BootAddress(boot_field)));
					boot_step = BootStep.DATA;
					break;
				default:
					blocks_loaded++;
					words_loaded += block_size;
					boot_step = BootStep.SIZE;
					break;
			}
			boot_field.Clear();
		}

		#endregion

		#region Flash kernel (PacketController / FlashProgrammer)

		static ushort Word(byte[] p, int at)
		{
			return (ushort)(p[at] << 8 | p[at + 1]);
		}

		ushort FlashWord(uint address)
		{
			ushort w;
			return flash.TryGetValue(address, out w) ? w : (ushort)0xFFFF;
		}

		void KernelByte(byte b, List<byte> output)
		{
			if (packet.Count == 0 && b == 0x41)
			{
				output.Add(b);
				Print("flash kernel: autobaud 'A' echoed");
				return;
			}
			if (packet.Count == 0 && b != 0x01 && b != 0x06)
				return;
			packet.Add(b);
			if (packet.Count < 8)
				return;
			int length = packet[4] << 8 | packet[5];
			if (length < 8)
			{
				Print("flash kernel: packet length " + length + " below the header, dropped");
				packet.Clear();
				return;
			}
			if (packet.Count < length)
				return;
			byte[] p = packet.ToArray();
			packet.Clear();
			if (p[0] == 0x01)
				KernelPacket(p, output);
		}

		void KernelPacket(byte[] p, List<byte> output)
		{
			byte seq = p[3];
			if (p[1] != 0x66 || p[2] != 0x99 || p.Length < 28)
			{
				Print(string.Format("flash kernel: packet #{0} not a host command (src 0x{1:X2}, dst 0x{2:X2}, {3} bytes), ignored", seq, p[1], p[2], p.Length));
				return;
			}
			ushort command = Word(p, 8);
			uint address = (uint)(Word(p, 10) << 16 | Word(p, 12));
			ushort length = Word(p, 16);
			ushort option1 = Word(p, 18);
			int data_words = (p.Length - 28) / 2;
			List<ushort> words = new List<ushort>();
			ushort status = 0;
			string what;
			switch (command)
			{
				case 0x01:
					what = "LOOPBACK";
					break;
				case 0x0A:
					what = string.Format("FLASH_ERASE sectors 0x{0:X4}", option1);
					if ((option1 & 0x3FF) == 0)
					{
						status = 0x14;
						break;
					}
					List<uint> erased = new List<uint>();
					foreach (uint a in flash.Keys)
					{
						for (int i = 0; i < sector_start.Length; i++)
						{
							if ((option1 & 1 << i) != 0 && a >= sector_start[i] && a <= sector_end[i])
								erased.Add(a);
						}
					}
					foreach (uint a in erased)
						flash.Remove(a);
					break;
				case 0x0B:
					what = string.Format("FLASH_PROGRAM {0} words at 0x{1:X8}", length, address);
					if (data_words < length)
					{
						status = 0x1E;
						break;
					}
					for (int i = 0; i < length && status == 0; i++)
					{
						if ((Word(p, 28 + 2 * i) & ~FlashWord(address + (uint)i)) != 0)
							status = 0x1F;
					}
					for (int i = 0; i < length && status == 0; i++)
						flash[address + (uint)i] = Word(p, 28 + 2 * i);
					break;
				case 0x0C:
					what = string.Format("FLASH_VERIFY {0} words at 0x{1:X8}", length, address);
					for (int i = 0; i < length && status == 0; i++)
					{
						if (i >= data_words || Word(p, 28 + 2 * i) != FlashWord(address + (uint)i))
							status = 0x28;
					}
					break;
				case 0x03:
					what = string.Format("MEM_READ {0} words at 0x{1:X8}", length, address);
					if (length > 30000)
					{
						status = 0x0C;
						break;
					}
					// Reads come only from the flash dictionary, so every address that was never
					// programmed, in a flash sector or outside one, gives 0xFFFF. On a real drive
					// only erased flash reads that way, and RAM or registers hold their own
					// contents.
					for (int i = 0; i < length; i++)
						words.Add(FlashWord(address + (uint)i));
					break;
				default:
					what = string.Format("command 0x{0:X4}", command);
					status = 0x0C;
					break;
			}
			words.Insert(0, status);
			int total = 8 + 2 * words.Count;
			output.AddRange(new byte[] { 0x06, 0x66, 0x99, seq, 0x00, 0x08, 0, 0 });
			output.AddRange(new byte[] { 0x01, 0x99, 0x66, seq, (byte)(total >> 8), (byte)total, 0, 0 });
			foreach (ushort w in words)
			{
				output.Add((byte)(w >> 8));
				output.Add((byte)w);
			}
			Print(string.Format("flash kernel: #{0} {1} -> ACK, status 0x{2:X4}{3}", seq, what, status, words.Count > 1 ? ", " + (words.Count - 1) + " words" : ""));
		}

		#endregion

		#region Application firmware (CommunicationProtocol frames)

		static ushort CheckSum(string text)
		{
			ushort sum = 0;
			foreach (char c in text)
				sum += (byte)c;
			return sum;
		}

		/// <summary>
		/// Takes every complete request out of rx_text (CommunicationProtocol.CreateMessage:
		/// "H,cc\r\n[body\r\n]End,kkkk\r\n") and answers it; garbage and bad frames are dropped.
		/// </summary>
		void ApplicationFrames(List<byte> output)
		{
			while (true)
			{
				int start = rx_text.IndexOf("H,");
				if (start < 0)
				{
					rx_text = rx_text.EndsWith("H") ? "H" : "";
					return;
				}
				rx_text = rx_text.Substring(start);
				if (rx_text.Length < 14)
					return;
				int cmd;
				if (rx_text.Substring(4, 2) != "\r\n" || !int.TryParse(rx_text.Substring(2, 2), NumberStyles.AllowHexSpecifier, null, out cmd))
				{
					rx_text = rx_text.Substring(2);
					continue;
				}
				// a serial test body is 84 characters of any kind, so "End," is looked for past it
				int end = rx_text.IndexOf("End,", cmd == 5 ? 6 + 84 : 6);
				if (end < 0 || end + 8 > rx_text.Length)
				{
					if (rx_text.Length > 4096)
						rx_text = rx_text.Substring(2);
					return;
				}
				string frame = rx_text.Substring(0, end + 4);
				uint sum;
				bool ok = (end == 6 || (end >= 9 && rx_text.Substring(end - 2, 2) == "\r\n"))
					&& uint.TryParse(rx_text.Substring(end + 4, 4), NumberStyles.AllowHexSpecifier, null, out sum) && sum == CheckSum(frame);
				if (!ok)
				{
					Print("app: frame with a bad checksum or layout dropped");
					rx_text = rx_text.Substring(2);
					continue;
				}
				rx_text = rx_text.Substring(end + 8);
				string body = end == 6 ? "" : frame.Substring(6, end - 8);
				string answer = Answer(cmd, body);
				if (answer == null)
					continue;
				string reply = string.Format("h,{0:X2}\r\n", cmd) + (answer.Length > 0 ? answer + "\r\n" : "") + "End,";
				reply += string.Format("{0:X4}\r\n", CheckSum(reply));
				foreach (char c in reply)
					output.Add((byte)c);
			}
		}

		/// <summary>
		/// The answer body for a request, "" for an answer without body, null for no answer.
		/// </summary>
		string Answer(int cmd, string body)
		{
			string name = cmd < command_names.Length ? command_names[cmd] : string.Format("command {0:X2}", cmd);
			string answer = null;
			string note = "";
			string[] f = body.Split(',');
			DriveObject obj = null;
			if ((cmd == 2 || cmd == 3) && DriveTable.IsHex(f[0], 4))
				table.by_number.TryGetValue(Convert.ToUInt16(f[0], 16), out obj);
			switch (cmd)
			{
				case 0:
					answer = table.ping;
					break;
				case 1:
					List<string> lines = new List<string>();
					foreach (DrivePage page in table.pages)
						lines.Add(string.Format("{0:X4},{1:X4},{2}", page.start, page.end, page.name));
					answer = string.Join("\r\n", lines.ToArray());
					note = lines.Count + " pages";
					break;
				case 2:
					if (obj != null && f.Length == 1)
						answer = string.Format("{0:X4},{1},{2},{3}", obj.number, obj.type, obj.name, obj.value);
					break;
				case 3:
					if (obj == null || f.Length > 2)
						break;
					if (f.Length == 2)
					{
						if (DriveTable.ValidValue(obj.type, f[1]))
						{
							obj.value = f[1].ToUpperInvariant();
							note = body + " (stored)";
						}
						else
						{
							note = body + " (refused: not a " + obj.type + " value)";
						}
					}
					answer = string.Format("{0:X4},{1}", obj.number, obj.value);
					break;
				case 5:
					answer = body;
					note = body.Length + " characters";
					break;
				case 6:
					table.Save(data_path);
					answer = "";
					note = "table written to " + data_path;
					break;
				case 7:
					if (f.Length == 1 && DriveTable.IsHex(body, 4) && Convert.ToInt32(body, 16) < DriveTable.LOG_SLOTS)
						answer = body.ToUpperInvariant() + "," + table.log[Convert.ToInt32(body, 16)];
					break;
				case 8:
					if (f.Length != 2 || !DriveTable.IsHex(f[0], 4) || !DriveTable.IsHex(f[1], 4))
						break;
					int first = Convert.ToInt32(f[0], 16);
					int last = Convert.ToInt32(f[1], 16);
					note = body + " (";
					if (first <= 0xFFFF && last >= 0x3000)
					{
						for (int i = 0; i < DriveTable.LOG_SLOTS; i++)
							table.log[i] = DriveTable.EMPTY_LOG;
						note += "error log emptied ";
					}
					if (first <= 0x2010 && last >= 0)
					{
						foreach (DriveObject o in table.objects)
							o.value = o.start_value;
						note += "parameters restored ";
					}
					note = note.TrimEnd() + ")";
					answer = "";
					break;
			}
			if (note.Length == 0 && cmd != 5)
				note = body;
			Print("app: " + name + (note.Length > 0 ? " " + note : "") + " -> " + (answer == null ? "no answer" : answer.Length == 0 ? "answered (no body)" : answer.Replace("\r\n", " | ")));
			return answer;
		}

		#endregion
	}
}

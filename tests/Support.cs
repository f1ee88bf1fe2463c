using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ServoTools;
using Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalneTro.Tests
{
	/// <summary>
	/// The test thread as the program's UI thread: forms, the MSComm stand-in's events and
	/// modal dialogs run on it while a test pumps its messages.
	/// </summary>
	static class Ui
	{
		/// <summary>
		/// What the program logged since the test started (a log that is collected closes its writer).
		/// </summary>
		public static StringWriter log_text;

		static Ui()
		{
			string registry = Path.Combine(Path.GetTempPath(), "zalnetro-tests-registry-" + Process.GetCurrentProcess().Id);
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
			AppDomain.CurrentDomain.DomainUnload += delegate
			{
				if (Directory.Exists(registry))
					Directory.Delete(registry, true);
			};
		}

		public static void Start()
		{
			log_text = new StringWriter();
			DeviceParamManager.log = new SimpleLog(LogPriority.VERBOSE, new LogStream(TextWriter.Synchronized(log_text)), false, false, true);
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
		}

		public static bool Pump(Func<bool> until, int timeout_ms = 8000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!until())
			{
				if (watch.ElapsedMilliseconds > timeout_ms)
					return false;
				// As promptly as the program's message loop: AutoBaud waits 25 ms for an echo that
				// reaches it through a posted OnComm.
				Application.DoEvents();
				Thread.Sleep(1);
			}
			return true;
		}

		public static void Wait(int ms)
		{
			Pump(() => false, ms);
		}

		/// <summary>
		/// Runs action; each modal dialog it opens (message boxes included) is passed to answer,
		/// which may fill it in, and is then closed. Returns the texts the dialogs showed.
		/// </summary>
		public static List<string> Dialogs(Action action, Action<Form> answer = null)
		{
			List<string> texts = new List<string>();
			HashSet<Form> before = new HashSet<Form>();
			foreach (Form f in Application.OpenForms)
				before.Add(f);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form f in new List<Form>(OpenForms()))
				{
					if (before.Contains(f) || !f.Modal || !f.Visible)
						continue;
					texts.Add(AllText(f));
					if (answer != null)
						answer(f);
					if (!f.IsDisposed && f.Visible)
						f.Close();
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
			}
			return texts;
		}

		static IEnumerable<Form> OpenForms()
		{
			foreach (Form f in Application.OpenForms)
				yield return f;
		}

		public static string AllText(Control c)
		{
			string text = c.Text;
			FieldInfo message = c.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
			if (message != null)
				text += "\n" + message.GetValue(c);
			foreach (Control child in c.Controls)
				text += "\n" + AllText(child);
			return text;
		}

		public static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		/// <summary>
		/// Calls a form's event handler, as a click on its button or menu item does.
		/// </summary>
		public static void Click(object o, string handler)
		{
			o.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, new object[] { null, EventArgs.Empty });
		}
	}

	/// <summary>
	/// A serial cable (socat pseudo-terminal pair) in a temporary COMPORT_DIR: the program's end is
	/// COMn, the other end is the drive stand-in run on a data file, or a test's own scripted end.
	/// </summary>
	class VirtualDrive : IDisposable
	{
		public static readonly string sample = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../stubs/Drive/sample-drive.txt"));
		public readonly string dir = Path.Combine(Path.GetTempPath(), "zalnetro-test-" + Guid.NewGuid().ToString("N"));
		public readonly string port;
		public readonly string data_file;
		readonly StringWriter printout = new StringWriter();
		Process socat;
		Process drive;

		public VirtualDrive(string data = null, string port = "COM4", bool start_drive = true)
		{
			this.port = port;
			data_file = Path.Combine(dir, "drive.txt");
			Directory.CreateDirectory(dir);
			File.WriteAllText(data_file, data ?? sample);
			Environment.SetEnvironmentVariable("COMPORT_DIR", dir);
			socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,link={0}/{1},raw,echo=0 pty,link={0}/drive,raw,echo=0", dir, port)) { UseShellExecute = false });
			Assert.True(Ui.Pump(() => File.Exists(Path.Combine(dir, port)) && File.Exists(Path.Combine(dir, "drive")), 5000));
			if (start_drive)
				StartDrive();
		}

		public void StartDrive()
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("DriveStandIn.exe {0}/drive {1} {2}", dir, port, data_file));
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			drive = Process.Start(info);
			drive.OutputDataReceived += (sender, e) => { lock (printout) printout.WriteLine(e.Data); };
			drive.BeginOutputReadLine();
			Assert.True(Ui.Pump(() => Printout.Contains("PortName=" + port) && Printout.Contains("opened"), 10000), "the drive stand-in did not start");
		}

		public string Printout
		{
			get { lock (printout) return printout.ToString(); }
		}

		public string DrivePath
		{
			get { return Path.Combine(dir, "drive"); }
		}

		public void StopDrive()
		{
			if (drive != null && !drive.HasExited)
			{
				drive.Kill();
				drive.WaitForExit();
			}
		}

		public void Dispose()
		{
			StopDrive();
			if (!socat.HasExited)
				socat.Kill();
			socat.WaitForExit();
			Environment.SetEnvironmentVariable("COMPORT_DIR", null);
			Directory.Delete(dir, true);
		}
	}

	/// <summary>
	/// MainForm started with the drive stand-in attached, as the start command runs it.
	/// </summary>
	public abstract class MainFormWithDrive : IDisposable
	{
		internal readonly VirtualDrive drive;
		internal readonly MainForm form;

		protected MainFormWithDrive()
		{
			Ui.Start();
			drive = new VirtualDrive();
			form = new MainForm();
			form.Show();
		}

		public void Dispose()
		{
			if (Manager != null)
				Ui.Click(form, "disconnectB_Click");
			form.Close();
			form.Dispose();
			drive.Dispose();
		}

		internal DeviceParamManager Manager
		{
			get { return Ui.Get<DeviceParamManager>(form, "sv_dpm"); }
		}

		internal ObjectUserControl.ObjectListUC ObjectList
		{
			get { return Ui.Get<ObjectUserControl.ObjectListUC>(form, "objectListControl"); }
		}

		internal string Status(string panel)
		{
			return Ui.Get<StatusBarPanel>(form, panel).Text;
		}

		/// <summary>
		/// Communication > Connect to Device, until the first page is listed.
		/// </summary>
		internal List<string> Connect()
		{
			return Ui.Dialogs(delegate
			{
				Ui.Click(form, "connectB_Click");
				Assert.True(Ui.Pump(() => Status("comm_status_BP") == "Connected" && ObjectList.ObjectsVisibility && ObjectList.NumberOfObjects() == 6));
			});
		}

		/// <summary>
		/// Update time "Only Once", until the requests sent so far are answered.
		/// </summary>
		internal Communication.MessageHandler StopAutoReload()
		{
			Communication.MessageHandler handler = Ui.Get<Communication.MessageHandler>(Manager, "msg_handler");
			Ui.Get<ComboBox>(form, "updateTimerCB").SelectedIndex = 0;
			Assert.True(Ui.Pump(() => handler.outbox.Count == 0));
			return handler;
		}

		internal ObjectUserControl.SV_Object Object(ushort object_num)
		{
			return (ObjectUserControl.SV_Object)Manager.sv_objects[object_num];
		}

		/// <summary>
		/// As typing in the list does (ObjectValueSettingUC reports the parsed value to its ObjectUC).
		/// </summary>
		internal void Edit(ushort object_num, object value)
		{
			foreach (Control c in ObjectList.Controls.Find("SVO_" + object_num + "_" + Object(object_num).object_name, true))
				((ObjectUserControl.ObjectUC)c).ObjectModified(0, value);
		}
	}
}

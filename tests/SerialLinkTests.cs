using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Communication;
using ServoTools;
using Xunit;

namespace ZalneTro.Tests
{
	/// <summary>
	/// The serial link as the program uses it: port detection, the COM Port Setting dialog, the
	/// bridge's reset line and RS232 over the MSComm stand-in.
	/// </summary>
	public class SerialLinkTests
	{
		[Fact]
		public void StartTakesTheDetectedPortSilently()
		{
			Ui.Start();
			using (VirtualDrive drive = new VirtualDrive(port: "COM7"))
			using (MainForm form = new MainForm())
			{
				Assert.Equal("COM7,115200,n,8,1", Ui.Get<CommInterface>(form, "comm").Settings);
			}
		}

		[Fact]
		public void AutoDetectNamesTheBridgesPortOrNone()
		{
			Ui.Start();
			using (MainForm form = new MainForm())
			{
				// Built before the COM7 link exists, the form is on COM4; once detection finds
				// COM7, answering No keeps COM4 and Yes switches to COM7.
				using (VirtualDrive drive = new VirtualDrive(port: "COM7"))
				{
					List<string> dialogs = Ui.Dialogs(() => Ui.Click(form, "menuItem14_Click"), Answer("No"));
					Assert.Contains("Found the USB port installed on COM7", dialogs[0]);
					Assert.Equal("COM4,115200,n,8,1", Ui.Get<CommInterface>(form, "comm").Settings);
					Ui.Dialogs(() => Ui.Click(form, "menuItem14_Click"), Answer("Yes"));
					Assert.Equal("COM7,115200,n,8,1", Ui.Get<CommInterface>(form, "comm").Settings);
				}
				// After the drive is disposed its links are gone and detection finds nothing.
				Assert.Contains("No device could be auto detected.", Ui.Dialogs(() => Ui.Click(form, "menuItem14_Click"))[0]);
			}
		}

		/// <summary>
		/// The returned answer clicks every button whose text contains the given word.
		/// </summary>
		static Action<Form> Answer(string button)
		{
			return delegate(Form dialog)
			{
				foreach (Control c in dialog.Controls)
					if (c is Button && c.Text.Contains(button))
						((Button)c).PerformClick();
			};
		}

		/// <summary>
		/// Opens the port dialog, picks port and speed, clicks the named button and returns what
		/// PropertyConfigDialog returned.
		/// </summary>
		static bool SetPort(RS232 comm, string port, string speed, string button)
		{
			bool changed = false;
			Ui.Dialogs(() => changed = comm.PropertyConfigDialog(false), delegate(Form dialog)
			{
				RS232Setting setting = (RS232Setting)dialog;
				Ui.Get<ComboBox>(setting, "comCB").SelectedItem = port;
				Ui.Get<ComboBox>(setting, "speedCB").SelectedItem = speed;
				Ui.Get<Button>(setting, button).PerformClick();
			});
			return changed;
		}

		[Fact]
		public void ManualSetListsThePortsAndAppliesTheChoice()
		{
			Ui.Start();
			using (VirtualDrive drive = new VirtualDrive(start_drive: false))
			{
				// Empty files named COM5 and COM6 sit beside the COM4 link; with COM6 held open by
				// another RS232, the dialog lists only COM4 and COM5.
				File.WriteAllText(Path.Combine(drive.dir, "COM5"), "");
				File.WriteAllText(Path.Combine(drive.dir, "COM6"), "");
				RS232 other = new RS232();
				other.Settings = "COM6,115200,n,8,1";
				other.port_open = true;
				RS232 comm = new RS232();
				comm.Settings = "COM4,115200,n,8,1";
				List<object> listed = null;
				Ui.Dialogs(() => comm.PropertyConfigDialog(false), dialog => listed = new List<object>(System.Linq.Enumerable.Cast<object>(Ui.Get<ComboBox>(dialog, "comCB").Items)));
				Assert.Equal(new object[] { "COM4", "COM5" }, listed);

				// button2 returns false and leaves the settings as they were; button1 returns true
				// and applies the new port and speed.
				Assert.False(SetPort(comm, "COM5", "9600", "button2"));
				Assert.Equal("COM4,115200,n,8,1", comm.Settings);
				Assert.True(SetPort(comm, "COM5", "9600", "button1"));
				Assert.Equal("COM5,9600,n,8,1", comm.Settings);
				other.port_open = false;
			}
		}

		[Fact]
		public void ResetPulsesAndHoldReset()
		{
			Ui.Start();
			using (VirtualDrive drive = new VirtualDrive())
			using (Form host = new Form())
			{
				USBControlPanel usb = new USBControlPanel();
				usb.Port = "COM4";
				host.Controls.Add(usb);
				host.Show();
				Ui.Wait(200);
				string latch_file = Path.Combine(drive.dir, "COM4.latch");
				// Byte 1 of the latch file counts releases and is read as a baseline, or 0 when
				// the file is absent, so the checks are relative.
				int releases = File.Exists(latch_file) ? File.ReadAllBytes(latch_file)[1] : 0;

				// A reset click adds one release and leaves bit 0x04 of byte 0 set; holding reset
				// clears that bit and disables the button, and unchecking adds a second release.
				Ui.Get<Button>(usb, "resetB").PerformClick();
				byte[] latch = File.ReadAllBytes(latch_file);
				Assert.Equal(releases + 1, latch[1]);
				Assert.NotEqual(0, latch[0] & 0x04);
				Assert.True(Ui.Pump(() => drive.Printout.Contains("reset: released")));

				Ui.Get<CheckBox>(usb, "keepReseting").Checked = true;
				Assert.Equal(0, File.ReadAllBytes(latch_file)[0] & 0x04);
				Assert.False(Ui.Get<Button>(usb, "resetB").Enabled);
				Ui.Get<CheckBox>(usb, "keepReseting").Checked = false;
				Assert.Equal(releases + 2, File.ReadAllBytes(latch_file)[1]);
			}
		}

		[Fact]
		public void RS232CarriesBytesWhileTheBridgeIsAttached()
		{
			Ui.Start();
			using (VirtualDrive drive = new VirtualDrive())
			{
				RS232 comm = new RS232();
				comm.Settings = "COM4,115200,n,8,1";
				comm.port_open = true;
				string received = "";
				comm.OnCommEvent += (sender, e) => received += comm.ReadInput();
				Assert.True(comm.port_still_available);
				comm.WriteOutput("H,00\r\nEnd,022E\r\n");
				Assert.True(Ui.Pump(() => received.Contains("ZT-200")));
				Assert.StartsWith("h,00\r\n2.10,Mar 14 2024,09:30:00,ZT-200\r\nEnd,", received);

				// Renaming the COM4 link away makes the port unavailable, after which port_open
				// reads false as well.
				File.Move(Path.Combine(drive.dir, "COM4"), Path.Combine(drive.dir, "unplugged"));
				Assert.False(comm.port_still_available);
				Assert.False(comm.port_open);
			}
		}
	}
}

/*
 * Drives MainForm against a serial link made of files and checks the warnings it shows when the
 * drive is missing, its data lacks an expected name, it stops answering, or it sends back another
 * value. Most tests start Ui, open a VirtualDrive and a MainForm, click handlers by name and pump
 * messages until a condition holds, collecting the dialog texts raised meanwhile. A VirtualDrive
 * built with start_drive false only lays the cable, so ScriptedDrive can answer on it with fixed
 * replies and a chosen delay. SendOnce skips the form and runs DeviceParamManager.SendCommand
 * directly to test its timeout and transmission count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ObjectUserControl;
using ServoTools;
using Xunit;

namespace ZalneTro.Tests
{
	/// <summary>
	/// The warnings MainForm shows when the drive does not answer as expected.
	/// </summary>
	public class ConnectionFailureTests
	{
		/// <summary>
		/// Clicks Connect inside Ui.Dialogs, so the text of each dialog raised while connecting is
		/// returned, and fails the test if until never turns true while pumping.
		/// </summary>
		static List<string> ConnectAndWait(MainForm form, Func<bool> until)
		{
			return Ui.Dialogs(delegate
			{
				Ui.Click(form, "connectB_Click");
				Assert.True(Ui.Pump(until));
			});
		}

		static string CommStatus(MainForm form)
		{
			return Ui.Get<StatusBarPanel>(form, "comm_status_BP").Text;
		}

		[Fact]
		public void NoAnswerToPingMeansNoConnection()
		{
			Ui.Start();
			using (VirtualDrive cable = new VirtualDrive(start_drive: false))
			using (MainForm form = new MainForm())
			{
				form.Show();
				List<string> dialogs = Ui.Dialogs(delegate
				{
					Ui.Click(form, "connectB_Click");
					// No drive answers behind the cable, so the wait ends when the form has closed
					// its port again.
					Assert.True(Ui.Pump(() => !Ui.Get<Communication.CommInterface>(form, "comm").port_open));
					// Another 500 ms inside the Dialogs call, so a dialog raised after the port
					// closes is still collected.
					Ui.Wait(500);
				});
				Assert.Contains(dialogs, d => d.Contains("No Connection Can be Established!"));
				Assert.NotEqual("Connected", CommStatus(form));
			}
		}

		/// <summary>
		/// The dialogs shown while connecting to a drive of this data.
		/// </summary>
		static List<string> ConnectTo(string data)
		{
			Ui.Start();
			using (VirtualDrive drive = new VirtualDrive(data))
			using (MainForm form = new MainForm())
			{
				form.Show();
				// The disconnect runs before the usings end, while the drive is still there to
				// answer it.
				List<string> dialogs = ConnectAndWait(form, () => CommStatus(form) == "Connected");
				Ui.Click(form, "disconnectB_Click");
				return dialogs;
			}
		}

		[Fact]
		public void AMissingPredefinedObjectIsReported()
		{
			// Renaming EEPROMStatus in the drive's data leaves the predefined object
			// SystemStatus/EEPROMStatus with no match, which must be reported.
			List<string> dialogs = ConnectTo(VirtualDrive.sample.Replace("EEPROMStatus", "EEPROMState"));
			Assert.Contains(dialogs, d => d.Contains("could not be retrived") && d.Contains("SystemStatus/EEPROMStatus"));
		}

		[Fact]
		public void AMissingPredefinedPageIsReported()
		{
			// Replacing ",SystemStatus" with ",Status" renames the page in the data, so the
			// predefined page is missing.
			List<string> dialogs = ConnectTo(VirtualDrive.sample.Replace(",SystemStatus", ",Status"));
			Assert.Contains(dialogs, d => d.Contains("Some of the pages for predefined objects") && d.Contains("SystemStatus"));
		}

		[Fact]
		public void ADriveThatStopsAnsweringDisconnects()
		{
			Ui.Start();
			using (VirtualDrive drive = new VirtualDrive())
			using (MainForm form = new MainForm())
			{
				form.Show();
				ConnectAndWait(form, () => CommStatus(form) == "Connected");
				// After a good connection the drive goes quiet, so later requests get no answer;
				// the form must report the loss, disconnect and close its port.
				drive.StopDrive();
				List<string> dialogs = Ui.Dialogs(() => Assert.True(Ui.Pump(() => CommStatus(form) == "Disconnected")));
				Assert.Contains(dialogs, d => d.Contains("The communication is lost!"));
				Assert.Contains(dialogs, d => d.Contains("Device is disconnected!"));
				Assert.False(Ui.Get<Communication.CommInterface>(form, "comm").port_open);
			}
		}

		[Fact]
		public void AnotherValueBackFromTheDriveIsWarnedAbout()
		{
			Ui.Start();
			using (VirtualDrive cable = new VirtualDrive(start_drive: false))
			using (ScriptedDrive drive = new ScriptedDrive(cable.DrivePath))
			using (MainForm form = new MainForm())
			{
				form.Show();
				// The scripted drive has one page of one object, so the form is ready once exactly
				// one object is listed.
				ConnectAndWait(form, () => CommStatus(form) == "Connected" && Ui.Get<ObjectListUC>(form, "objectListControl").NumberOfObjects() == 1);
				DeviceParamManager manager = Ui.Get<DeviceParamManager>(form, "sv_dpm");
				SV_Object obj = (SV_Object)manager.sv_objects[(ushort)0];
				// A value other than the 0x0007 the scripted drive keeps, marked as edited so
				// button1_Click sends it.
				obj.object_value = (ushort)0x1234;
				obj.status = SV_ObjectStatus.EDIT_BY_GUI;
				List<string> dialogs = Ui.Dialogs(delegate
				{
					Ui.Click(form, "button1_Click");
					// The status leaving EDIT_BY_GUI shows the answer was handled; the 300 ms
					// after it let the warning dialog be collected.
					Assert.True(Ui.Pump(() => obj.status != SV_ObjectStatus.EDIT_BY_GUI));
					Ui.Wait(300);
				});
				Assert.Contains(dialogs, d => d.Contains("did not return the correct updated value for EEPROMStatus"));
				// The object takes the value the drive sent back, not the one written.
				Assert.Equal((ushort)0x0007, obj.object_value);
				Ui.Click(form, "disconnectB_Click");
			}
		}

		/// <summary>
		/// A request sent on this link with one transmission: what became of it.
		/// </summary>
		static string SendOnce(string settings, int timeout_ms)
		{
			Communication.RS232 comm = new Communication.RS232();
			comm.Settings = settings;
			// Set open directly, since no form opens the port here.
			comm.port_open = true;
			DeviceParamManager manager = new DeviceParamManager(comm);
			string result = null;
			// The last argument allows one transmission; the response handler records "answered",
			// the failure handler "failed".
			manager.SendCommand(Communication.CommandType.SAVE_CHANGES, null,
				delegate(string response) { result = "answered"; return Communication.ResponseHandlerStatus.VALID; },
				delegate(string request) { result = "failed"; }, timeout_ms, 1);
			Assert.True(Ui.Pump(() => result != null));
			manager.Disconnect();
			return result;
		}

		[Fact]
		public void TheLastTransmissionWaitsItsWholeTimeout()
		{
			Ui.Start();
			using (VirtualDrive cable = new VirtualDrive(start_drive: false))
			using (ScriptedDrive drive = new ScriptedDrive(cable.DrivePath, 400))
			{
				// The drive waits 400 ms before answering and the timeout is 1000 ms, so the
				// single transmission is answered inside its window.
				Assert.Equal("answered", SendOnce("COM4,115200,n,8,1", 1000));
			}
		}

		[Fact]
		public void AWriteThatFailsUsesUpTheTransmissions()
		{
			Ui.Start();
			using (VirtualDrive cable = new VirtualDrive())
			{
				// The bridge is attached, but COM9 is not there to be opened and written.
				Assert.Equal("failed", SendOnce("COM9,115200,n,8,1", 100));
			}
		}

		/// <summary>
		/// A drive of one object that keeps 0x0007 whatever is written to it, answering after delay_ms.
		/// </summary>
		class ScriptedDrive : IDisposable
		{
			readonly FileStream port;
			readonly int delay_ms;

			public ScriptedDrive(string path, int delay_ms = 0)
			{
				this.delay_ms = delay_ms;
				port = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
				// A background thread, so a read still waiting does not keep the test process
				// alive.
				Thread thread = new Thread(Answer);
				thread.IsBackground = true;
				thread.Start();
			}

			static string Frame(string cmd, string body)
			{
				// Answers begin with a lower-case "h,", where requests begin "H,"; the frame ends
				// with "End," and the checksum of everything before it.
				string frame = "h," + cmd + "\r\n" + body + "\r\nEnd,";
				return frame + Utilities.Utils.CheckSumStr(frame) + "\r\n";
			}

			void Answer()
			{
				string input = "";
				byte[] buffer = new byte[1024];
				try
				{
					int n;
					while ((n = port.Read(buffer, 0, buffer.Length)) > 0)
					{
						// Input is accumulated because a request can arrive over several reads;
						// only the first n characters come from this read.
						input += Utilities.Utils.ByteArrayToString(buffer).Substring(0, n);
						int end;
						// A request is complete once "End," has six more characters after it (end
						// + 10); each complete request in the input is answered in turn.
						while ((end = input.IndexOf("End,")) >= 0 && input.Length >= end + 10)
						{
							// The command code is characters 2 and 3, just after the "H," of the
							// request at the start of the input.
							string cmd = input.Substring(2, 2);
							// Drops the request being answered, keeping any start of the next one.
							input = input.Substring(end + 10);
							// 00 gets the ping answer, 01 the page list, 02 the one object; any
							// other command, writes included, gets 0007 back, so the value never
							// changes.
							string answer = cmd == "00" ? "1.0,Jan 1 2026,00:00:00,Scripted" : cmd == "01" ? "0000,0000,SystemStatus"
								: cmd == "02" ? "0000,U16,EEPROMStatus,0007" : "0000,0007";
							Thread.Sleep(delay_ms);
							byte[] bytes = Utilities.Utils.StringToByteArray(Frame(cmd, answer));
							port.Write(bytes, 0, bytes.Length);
							port.Flush();
						}
					}
				}
				catch (IOException)
				{
				}
			}

			public void Dispose()
			{
				port.Dispose();
			}
		}
	}
}

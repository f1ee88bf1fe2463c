/*
 * Runs MainForm's drive jobs against the drive: connect, page choice, edit and update, save,
 * reload, connection test, disconnect, the traffic log and statistics windows and the drive info
 * dialog, through MainFormWithDrive's helpers. Each test connects first, clicks handlers by name
 * and pumps messages until the drive's Printout, an object's status or a status panel shows the
 * job is done. ObjectValueTests then checks SV_Object parsing and the list's value row on their
 * own, with no drive or connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Communication;
using ObjectUserControl;
using ServoTools;
using Xunit;

namespace ZalneTro.Tests
{
	/// <summary>
	/// The jobs of MainForm and DeviceParamManager against the drive stand-in.
	/// </summary>
	public class DriveJobTests : MainFormWithDrive
	{
		bool DriveAnswered(string text)
		{
			// True once the drive's printout contains text, which is how tests see a request
			// reached it.
			return drive.Printout.Contains(text);
		}

		[Fact]
		public void ConnectShowsTheDriveAndItsPages()
		{
			Assert.Empty(Connect());
			Assert.Equal("2.10,Mar 14 2024,09:30:00,ZT-200", Status("drive_info_BP"));
			ComboBox pages = Ui.Get<ComboBox>(form, "indexCB");
			Assert.Equal(new object[] { "SystemStatus", "MotorParameters", "CurrentLoop", "SpeedLoop" }, new List<object>(System.Linq.Enumerable.Cast<object>(pages.Items)));
			// No predefined object was left without a match in the drive's data.
			Assert.Equal(0, Manager.predefined_configuration_objects.NumberOfUnhandledObjects());
			Assert.Equal("SystemStatus", ObjectList.PageNameText);
			Assert.Equal("ZT-200 Servo Drive", Object(1).object_value);
		}

		[Fact]
		public void ChoosingAPageListsItsObjects()
		{
			Connect();
			// Index 2 is the third page, CurrentLoop, which lists 8 objects.
			Ui.Get<ComboBox>(form, "indexCB").SelectedIndex = 2;
			Assert.True(Ui.Pump(() => ObjectList.PageNameText == "CurrentLoop" && ObjectList.ObjectsVisibility && ObjectList.NumberOfObjects() == 8));
			Assert.Equal((short)-25, Object(0x0F).object_value);
			Assert.Equal(0.35, ((Utilities.IQ_Base)Object(0x0D).object_value).float_val, 6);
			// In the default view -25 shows in decimal, on a line of its own.
			Assert.Contains("\n-25\n", Ui.AllText(ObjectList));
			ObjectList.ChangeAllViewsTo("HEX");
			// In HEX view -25 shows as its 16-bit two's complement: 0x10000 - 25 = 0xFFE7.
			Assert.Contains("\nFFE7\n", Ui.AllText(ObjectList));
		}

		[Fact]
		public void EditedValuesAreWrittenToTheDriveAndSaved()
		{
			Connect();
			// -40 as S16 travels as FFD8 (0x10000 - 40), the text the drive prints for object 3.
			Edit(3, (short)-40);
			Ui.Click(form, "button1_Click");
			Assert.True(Ui.Pump(() => DriveAnswered("0003,FFD8") && Object(3).status != SV_ObjectStatus.EDIT_BY_GUI));
			Assert.Equal((short)-40, Object(3).object_value);

			Ui.Click(form, "button2_Click");
			// BUSY is shown at once after the click; READY follows when the drive has saved.
			Assert.Equal("BUSY", Status("drive_status_BP"));
			Assert.True(Ui.Pump(() => Status("drive_status_BP") == "READY"));
			Assert.True(Ui.Get<Button>(form, "button2").Visible);
			// The saved value reached the drive's data file.
			Assert.Contains("OBJECT 0003,S16,Temperature,FFD8", File.ReadAllText(drive.data_file));
		}

		[Fact]
		public void AutoReloadKeepsReadingThePage()
		{
			Connect();
			ulong sent = Ui.Get<MessageHandler>(Manager, "msg_handler").sent_messages;
			Ui.Wait(2000);
			// At least 6 more messages go out over 2 s with nothing clicked.
			Assert.True(Ui.Get<MessageHandler>(Manager, "msg_handler").sent_messages >= sent + 6);
		}

		[Fact]
		public void ReloadDropsEditsAndShowsTheDrivesValues()
		{
			Connect();
			Edit(4, (ushort)9);
			Assert.Equal(SV_ObjectStatus.EDIT_BY_GUI, Object(4).status);
			Ui.Click(form, "ReloadB_Click");
			// Reloaded once the list shows the page's 6 objects again and object 4 is no longer
			// marked edited.
			Assert.True(Ui.Pump(() => Object(4) != null && Object(4).status != SV_ObjectStatus.EDIT_BY_GUI && ObjectList.NumberOfObjects() == 6));
			// The drive's 0 replaces the 9 typed in.
			Assert.Equal((ushort)0, Object(4).object_value);
		}

		[Fact]
		public void AssumeSaveCompleteStopsWaiting()
		{
			Connect();
			// With the drive stopped the save never completes, so only the cancel ends the wait.
			drive.StopDrive();
			Ui.Click(form, "button2_Click");
			Ui.Click(form, "CancelSaveChanges_Click");
			Assert.True(Ui.Get<Button>(form, "button2").Visible);
			Assert.False(Ui.Get<Button>(form, "cancelSaveChangesB").Visible);
		}

		[Fact]
		public void TestConnectionPassesWithTheDrive()
		{
			Connect();
			List<string> dialogs = Ui.Dialogs(delegate
			{
				Ui.Click(form, "testConnectionB_Click");
				Ui.Wait(1000);
			});
			Assert.Contains(dialogs, d => d.Contains("The SerialTest passed."));
		}

		/// <summary>
		/// With the auto reload off, the first request finds the port gone; the next is refused.
		/// </summary>
		[Fact]
		public void TestConnectionWithThePortGoneLosesTheConnection()
		{
			Connect();
			StopAutoReload();
			// Deleting the port file removes the port under the open connection.
			File.Delete(Path.Combine(drive.dir, drive.port));
			List<string> dialogs = Ui.Dialogs(delegate
			{
				Ui.Click(form, "testConnectionB_Click");
				Ui.Click(form, "testConnectionB_Click");
				Assert.True(Ui.Pump(() => Status("comm_status_BP") == "Disconnected"));
			});
			Assert.Contains(dialogs, d => d.Contains("The communication is lost!"));
		}

		[Fact]
		public void DisconnectClosesThePort()
		{
			Connect();
			CommInterface comm = Ui.Get<CommInterface>(form, "comm");
			Ui.Click(form, "disconnectB_Click");
			Assert.False(comm.port_open);
			// Disconnect also drops the manager.
			Assert.Null(Manager);
			Assert.Equal("Disconnected", Status("comm_status_BP"));
			Assert.True(Ui.Get<MenuItem>(form, "connectB").Enabled);
		}

		[Fact]
		public void StatisticsAndLogWindowsShowTheTraffic()
		{
			Connect();
			Ui.Click(form, "viewCommLog_Click");
			CommLogForm log_form = Ui.Get<CommLogForm>(Manager, "commLogForm");
			// Requests of command 03 start "H,03" and answers "h,03".
			Assert.True(Ui.Pump(() => Ui.AllText(log_form).Contains("H,03") && Ui.AllText(log_form).Contains("h,03")));
			log_form.EnableLogToFile = true;
			Ui.Wait(1500);
			log_form.EnableLogToFile = false;
			// Both log files are written in the working folder and deleted after the check.
			Assert.Contains("H,03", File.ReadAllText("log_send.txt"));
			Assert.Contains("h,03", File.ReadAllText("log_received.txt"));
			File.Delete("log_send.txt");
			File.Delete("log_received.txt");
			// This button clears the sent log.
			Ui.Click(log_form, "button1_Click");
			Assert.Equal("", Ui.Get<RichTextBox>(Ui.Get<Utilities.LogUserControl>(log_form, "sentLogT"), "textBox").Text);
			log_form.Close();

			MenuItem statistics = Ui.Get<MenuItem>(form, "viewCommStatistics");
			Ui.Click(form, "viewCommStatistics_Click");
			// The menu item stays disabled while the statistics dialog is open and is enabled
			// again when it closes.
			Assert.False(statistics.Enabled);
			Form statistics_form = Ui.Get<Form>(Manager, "commStatisticDialog");
			// Auto reload stops so the counters stop moving; after 1.2 s the dialog's text should
			// match the handler's counts exactly.
			MessageHandler handler = StopAutoReload();
			Ui.Wait(1200);
			string shown = Ui.AllText(statistics_form);
			Assert.True(handler.responsed_messages > 6);
			Assert.Contains("Messages sent:         " + handler.sent_messages + "\r\n", shown);
			Assert.Contains("Unique messages sent:  " + handler.unique_sent_messages + "\r\n", shown);
			Assert.Contains("Messages received:     " + handler.received_messages + "\r\n", shown);
			Assert.Contains("Messages responded:    " + handler.responsed_messages + "\r\n", shown);
			Assert.True(Ui.Get<CommInterface>(form, "comm").BytesWritten() > 100);
			statistics_form.Close();
			Assert.True(statistics.Enabled);
		}

		[Fact]
		public void DriveInfoShowsThePingAnswer()
		{
			Connect();
			// Only the dialog's text is read; it is never shown.
			string text = Ui.AllText(new DriveInfoDialog(Manager));
			foreach (string field in new[] { "2.10", "Mar 14 2024", "09:30:00", "ZT-200" })
				Assert.Contains(field, text);
		}
	}

	/// <summary>
	/// SV_Object and the value row (ObjectValueSettingUC) of the Device Manager list, on their own.
	/// </summary>
	public class ObjectValueTests
	{
		[Fact]
		public void ARefusedKeyOrCopyLeavesTheSelectedTextAlone()
		{
			// Index F, type S16, value FFE7, which is -25.
			SV_Object obj = new SV_Object("F,S16,OffsetPhaseA,FFE7");
			ObjectUC row = new ObjectUC();
			row.SetObject(ref obj);
			using (Form form = new Form())
			{
				form.Controls.Add(row);
				form.Show();
				ObjectValueSettingUC part = (ObjectValueSettingUC)Ui.Get<System.Collections.ArrayList>(row, "object_part_list")[0];
				TextBox value = Ui.Get<TextBox>(part, "valueC");
				foreach (char key in "x\u0003")	// a letter, Ctrl+C
				{
					// Selects the "2" of "-25" before each key; the text must stay as it was.
					value.Select(2, 1);
					// The key handler is private, so it is invoked by reflection with a
					// KeyPressEventArgs.
					part.GetType().GetMethod("valueC_KeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(part, new object[] { value, new KeyPressEventArgs(key) });
					Assert.Equal("-25", value.Text);
				}
				Assert.Equal((short)-25, obj.object_value);
			}
		}

		[Fact]
		public void AValueEqualToTheOneHeldIsNoChange()
		{
			foreach (string line in new[] { "F,S16,OffsetPhaseA,FFE7", "D,Q24,CurrentKp,999A0059" })
			{
				SV_Object obj = new SV_Object(line);
				obj.status = SV_ObjectStatus.IDLE;	// as Update Changes leaves it before the drive's answer
				// The value the object was built from, in the same hex, must leave it IDLE.
				obj.SetValue(line.Split(',')[3]);
				Assert.Equal(SV_ObjectStatus.IDLE, obj.status);
			}
			ObjectValueSettingUC part = new ObjectValueSettingUC("", 15, 0, "S16", (short)-25, null, SV_ObjectStatus.IDLE);
			// The same -25 it already holds counts as no change.
			part.ObjectValue = (short)-25;
			Assert.Equal(SV_ObjectStatus.IDLE, part.Modified);
		}

		[Fact]
		public void AnIQValueReadInHexKeepsTheBaseOfItsType()
		{
			// 0x8000 is 32768 and Q15 divides by 2^15 = 32768, giving 1.0.
			Assert.Equal(1.0, ((Utilities.IQ_Base)SV_Object.QuickConvertToObject("Q15", "00008000", 16)).float_val);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ObjectUserControl;
using ServoTools;
using Xunit;

namespace ZalneTro.Tests
{
	/// <summary>
	/// Configuration files online and in simulation, and the Error Log View tab.
	/// </summary>
	public class FileAndErrorLogTests : MainFormWithDrive
	{
		readonly string file;

		public FileAndErrorLogTests()
		{
			file = Path.Combine(drive.dir, "configuration.xml");
			// Connect needs the form and drive the base constructor created; it returns only once
			// the status reads Connected and six objects are listed.
			Connect();
		}

		ErrorLogView LogView
		{
			get { return Ui.Get<ErrorLogView>(form, "errorLogView1"); }
		}

		DataTable LogTable
		{
			get { return Ui.Get<DataTable>(LogView, "ErrorLogTable"); }
		}

		/// <summary>
		/// File > Save to File while connected: written once the objects not held yet have come in.
		/// </summary>
		void SaveConnected()
		{
			// The file is written only after the objects not yet held arrive from the drive, so it
			// may not exist when the call returns and the test polls for it.
			Manager.SaveToFile(file);
			Assert.True(Ui.Pump(() => File.Exists(file)));
		}

		[Fact]
		public void ASaveWhileConnectedHoldsEveryObjectOfEveryPage()
		{
			SaveConnected();
			string saved = File.ReadAllText(file);
			foreach (string line in VirtualDrive.sample.Split('\n'))
			{
				if (!line.StartsWith("OBJECT "))
					continue;
				// Substring(7) drops "OBJECT " and Trim drops any carriage return left by
				// splitting on newline; the fields are number in hex, type, name, value. For
				// "OBJECT 001A,t,n,v" the expected text is ObjectNumber="26" ObjectName="n"
				// ObjectValue="v" ObjectType="t".
				string[] fields = line.Substring(7).Trim().Split(',');
				Assert.Contains(string.Format("ObjectNumber=\"{0}\" ObjectName=\"{1}\" ObjectValue=\"{2}\" ObjectType=\"{3}\"",
					Convert.ToInt32(fields[0], 16), fields[2], fields[3], fields[1]), saved);
			}
		}

		[Fact]
		public void ASavedConfigurationOpensInSimulation()
		{
			SaveConnected();
			Ui.Click(form, "disconnectB_Click");
			Ui.Click(form, "simulateB_Click");
			Assert.Equal("Offline", Status("comm_status_BP"));
			Manager.LoadFromFile(file);
			Assert.True(Ui.Pump(() => ObjectList.PageNameText == "SystemStatus" && ObjectList.ObjectsVisibility && ObjectList.NumberOfObjects() == 6));
			Assert.Equal("ZT-200 Servo Drive", Object(1).object_value);

			// A negative short is saved as its 16-bit two's complement in hex: -7 becomes 0x10000
			// - 7 = 0xFFF9.
			Edit(3, (short)-7);
			Manager.SaveToFile(file);
			Assert.Contains("ObjectNumber=\"3\" ObjectName=\"Temperature\" ObjectValue=\"FFF9\"", File.ReadAllText(file));
		}

		[Fact]
		public void AConfigurationOpenedOnlineIsWrittenByUpdateChanges()
		{
			SaveConnected();
			File.WriteAllText(file, File.ReadAllText(file).Replace("ObjectValue=\"0023\"", "ObjectValue=\"0030\""));
			Manager.LoadFromFile(file);
			// An online load marks the changed object as edited with the new value; the
			// UPDATE_OBJECT line is awaited only after button1_Click.
			Assert.Equal(SV_ObjectStatus.EDIT_BY_GUI, Object(3).status);
			Assert.Equal((short)0x30, Object(3).object_value);
			Ui.Click(form, "button1_Click");
			Assert.True(Ui.Pump(() => drive.Printout.Contains("UPDATE_OBJECT 0003,0030")));
		}

		[Fact]
		public void OpenWithoutADeviceOffersSimulation()
		{
			Ui.Click(form, "disconnectB_Click");
			Ui.Dialogs(() => Ui.Click(form, "menuItem10_Click"), delegate(Form dialog)
			{
				foreach (Control c in dialog.Controls)
					if (c is Button && c.Text.Contains("Yes"))
						((Button)c).PerformClick();
			});
			Assert.True(Ui.Get<MenuItem>(form, "simulateB").Checked);
			Assert.Equal("Offline", Status("comm_status_BP"));
		}

		/// <summary>
		/// Selects the second tab and downloads the log; Downloading must turn true at once and
		/// back to false within the default wait.
		/// </summary>
		void DownloadLog()
		{
			Ui.Get<TabControl>(form, "tabControl").SelectedIndex = 1;
			Ui.Click(LogView, "downloadButton_Click");
			Assert.True(LogView.Downloading);
			Assert.True(Ui.Pump(() => !LogView.Downloading));
		}

		[Fact]
		public void DownloadLogListsTheErrorsWithTheirDescriptions()
		{
			DownloadLog();
			Assert.Equal(5, LogTable.Rows.Count);
			DataRow first = LogTable.Select("Index = 0")[0];
			Assert.Equal("1", first["Error Code"]);
			Assert.Equal("Over current: 500 mA in phase 0", first["Description"]);

			StringWriter saved = new StringWriter();
			XmlTextWriter xtw = new XmlTextWriter(saved);
			LogView.SaveAllErrorsToFile(ref xtw);
			// Splitting on "<Error " gives one piece more than there are elements: five errors
			// give six pieces.
			Assert.Equal(5, saved.ToString().Split(new[] { "<Error " }, StringSplitOptions.None).Length - 1);
			Assert.Contains(">Over current: 500 mA in phase 0</Error>", saved.ToString());
		}

		[Fact]
		public void DefinitionsEditedInTheGridDescribeTheLog()
		{
			// The definitions table inside the log view's df control is edited directly: code 1
			// renumbered to 9, codes 2 and 3 removed, a new code 3 added.
			DataTable definitions = Ui.Get<DataTable>(Ui.Get<ErrorDefinitions>(LogView, "df"), "errorDefTable");
			definitions.Select("[Error Code] = 1")[0]["Error Code"] = 9u;
			definitions.Select("[Error Code] = 2")[0].Delete();
			definitions.Select("[Error Code] = 3")[0].Delete();
			DataRowView added = definitions.DefaultView.AddNew();
			added["Error Code"] = 3u;
			added["Description"] = "Bus under voltage";
			added.EndEdit();
			// The download describes rows by the edited table: codes 1 and 2 now have no
			// definition and get an empty description, code 3 gets the new text.
			DownloadLog();
			Assert.Equal(5, LogTable.Rows.Count);
			Assert.Equal("", LogTable.Select("[Error Code] = '1'")[0]["Description"]);
			Assert.Equal("", LogTable.Select("[Error Code] = '2'")[0]["Description"]);
			Assert.Equal("Bus under voltage", LogTable.Select("[Error Code] = '3'")[0]["Description"]);
		}

		[Fact]
		public void SaveLogReportsAFileItCannotWrite()
		{
			Ui.Get<TabControl>(form, "tabControl").SelectedIndex = 1;
			// The save dialog's file name is retargeted under /proc, where no file can be created,
			// before Save is clicked.
			List<string> texts = Ui.Dialogs(() => Ui.Click(LogView, "SaveB_Click"), delegate(Form dialog)
			{
				foreach (Control c in dialog.Controls)
					if (c is ComboBox && c.Text == "error-log.xml")
						c.Text = "/proc/error-log.xml";
				foreach (Control c in dialog.Controls)
					if (c is Button && c.Text == "Save")
						((Button)c).PerformClick();
			});
			Assert.Equal(2, texts.Count);
			Assert.Contains("/proc/error-log.xml", texts[1]);
		}

		[Fact]
		public void FormattingTheErrorLogEmptiesIt()
		{
			DownloadLog();
			Ui.Click(LogView, "eraseLogOnlyB_Click");
			Assert.True(Ui.Pump(() => drive.Printout.Contains("ERASE_EEPROM 3000,FFFF") && !LogView.Downloading && LogTable.Rows.Count == 0));
		}

		[Fact]
		public void AFormatTheDriveDoesNotAnswerGivesTheButtonsBack()
		{
			DownloadLog();
			drive.StopDrive();
			Ui.Dialogs(delegate
			{
				Ui.Click(LogView, "eraseLogOnlyB_Click");
				Assert.True(LogView.Downloading);
				Assert.True(Ui.Pump(() => Status("comm_status_BP") == "Disconnected", 20000));
			});
			drive.StartDrive();
			Ui.Get<TabControl>(form, "tabControl").SelectedIndex = 0;
			Connect();
			Ui.Get<TabControl>(form, "tabControl").SelectedIndex = 1;
			Assert.False(LogView.Downloading);
		}

		[Fact]
		public void FormattingTheParametersRestoresTheirValues()
		{
			Edit(3, (short)-40);
			Ui.Click(form, "button1_Click");
			Assert.True(Ui.Pump(() => Object(3).status != SV_ObjectStatus.EDIT_BY_GUI));
			DownloadLog();
			Ui.Click(LogView, "eraseConstantOnlyB_Click");
			// Erasing the parameters leaves the log at five rows; back on the first tab, object 3
			// must return to 0x23, its value before the -40 edit.
			Assert.True(Ui.Pump(() => drive.Printout.Contains("ERASE_EEPROM 0000,2010") && !LogView.Downloading));
			Assert.Equal(5, LogTable.Rows.Count);
			Ui.Get<TabControl>(form, "tabControl").SelectedIndex = 0;
			Assert.True(Ui.Pump(() => Object(3).object_value.Equals((short)0x23)));
		}
	}

	/// <summary>
	/// The error definitions (ErrorDefs.xml) the Error Log View describes its rows with.
	/// </summary>
	public class ErrorDefinitionsTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "zalnetro-defs-" + Guid.NewGuid().ToString("N"));
		readonly ErrorDefinitions definitions;
		readonly DataTable table;

		public ErrorDefinitionsTests()
		{
			Ui.Start();
			Directory.CreateDirectory(dir);
			definitions = new ErrorDefinitions();
			table = Ui.Get<DataTable>(definitions, "errorDefTable");
		}

		public void Dispose()
		{
			definitions.Dispose();
			Directory.Delete(dir, true);
		}

		List<string> SaveTo(string file)
		{
			// The private filename field is set through reflection so saveB_Click writes to the
			// given path; the returned list holds the texts of any dialogs it raised.
			typeof(ErrorDefinitions).GetField("filename", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(definitions, file);
			return Ui.Dialogs(() => Ui.Click(definitions, "saveB_Click"));
		}

		[Fact]
		public void SaveKeepsARowWithEmptyCellsAndReportsAFileItCannotWrite()
		{
			DataRowView added = table.DefaultView.AddNew();
			added["Error Code"] = 9u;
			added["Description"] = "Stall";
			added.EndEdit();
			Assert.Empty(SaveTo(Path.Combine(dir, "ErrorDefs.xml")));
			Ui.Click(definitions, "reloadB_Click");
			Assert.Equal(6, table.Rows.Count);
			Assert.Equal("Stall", table.Select("[Error Code] = 9")[0]["Description"]);

			Assert.Single(SaveTo(Path.Combine(dir, "missing", "ErrorDefs.xml")));
		}

		[Fact]
		public void ACodeAboveTheLargestIsReportedNotAdded()
		{
			// 4294967296 is one more than uint.MaxValue; adding it raises one dialog and leaves
			// the table at its five starting rows.
			Ui.Get<TextBox>(definitions, "errorCode").Text = "4294967296";
			Assert.Single(Ui.Dialogs(() => Ui.Click(definitions, "add_Click")));
			Assert.Equal(5, table.Rows.Count);
		}
	}
}

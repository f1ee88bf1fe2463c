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
	/// Drive > Device Programmer: boot loader and flash programmer on the drive stand-in's boot ROM
	/// and flash kernel.
	/// </summary>
	public class DeviceProgrammerTests : IDisposable
	{
		readonly VirtualDrive drive;
		readonly Form host = new Form();

		public DeviceProgrammerTests()
		{
			drive = new VirtualDrive();
		}

		public void Dispose()
		{
			host.Dispose();
			drive.Dispose();
		}

		static RS232 Port()
		{
			RS232 comm = new RS232();
			comm.Settings = "COM4,115200,n,8,1";
			return comm;
		}

		string HexFile(string name, ushort first_word)
		{
			return HexFileTests.WriteHexFile(Path.Combine(drive.dir, name), 0x3F6000, 40, first_word);
		}

		FlashProgrammer Programmer()
		{
			FlashProgrammer programmer = new FlashProgrammer();
			programmer.port = Port();
			host.Controls.Add(programmer);
			host.Show();
			return programmer;
		}

		BootLoader Loader()
		{
			USBControlPanel usb = new USBControlPanel();
			usb.Port = "COM4";
			BootLoader loader = new BootLoader(usb);
			host.Controls.Add(loader);
			host.Show();
			loader.SelectFile(HexFile("boot.x00", 0x1111));
			return loader;
		}

		static List<string> Execute(FlashProgrammer programmer)
		{
			return Ui.Dialogs(delegate
			{
				programmer.ExecuteOperations();
				Assert.True(Ui.Pump(() => programmer.Enabled, 30000));
			});
		}

		[Fact]
		public void DownloadToDspBootsTheFileThroughTheBootRom()
		{
			Ui.Start();
			BootLoader loader = Loader();
			loader.BootLoadStart();
			Assert.True(Ui.Pump(() => loader.progressStatus1.status != null, 15000));
			Assert.Equal("Bootloading Complete.", loader.progressStatus1.status_string);
			Assert.Contains("loaded 2 blocks, 40 words", drive.Printout);
		}

		[Fact]
		public void DownloadWithoutADriveFails()
		{
			Ui.Start();
			drive.StopDrive();
			BootLoader loader = Loader();
			List<string> dialogs = Ui.Dialogs(delegate
			{
				loader.BootLoadStart();
				Assert.True(Ui.Pump(() => loader.progressStatus1.status != null, 15000));
			});
			Assert.Equal("Bootloading Failed.", loader.progressStatus1.status_string);
			Assert.Contains(dialogs, d => d.Contains("No baudrate succeeded auto baudrate."));
			Assert.Contains("No baudrate succeeded auto baudrate.", Ui.log_text.ToString());
		}

		[Fact]
		public void ExecuteOperationsErasesProgramsVerifiesAndReads()
		{
			Ui.Start();
			FlashProgrammer programmer = Programmer();
			programmer.SelectFile(HexFile("app.x00", 0x2345));
			programmer.SetOperationSetting(15);
			HexDataBlock read = programmer.ReadBuffer_AddRAddress(0x3F601E, 4);
			Assert.Empty(Execute(programmer));
			Assert.Equal("Operations Completed", programmer.progressStatus1.status_string);
			Assert.Equal(new ushort[] { 0x2345 + 30 * 0x0101, 0x2345 + 31 * 0x0101, 0x2345 + 32, 0x2345 + 32 + 0x0101 }, read.data);
			Assert.Contains("boot ROM: loaded", drive.Printout);
			Assert.Contains("FLASH_ERASE", drive.Printout);
		}

		[Fact]
		public void VerifyOfAnotherFileReportsItsFirstFailingBlock()
		{
			Ui.Start();
			FlashProgrammer programmer = Programmer();
			programmer.SelectFile(HexFile("app.x00", 0x2345));
			programmer.SetOperationSetting(3);
			Execute(programmer);
			programmer.SelectFile(HexFile("other.x00", 0x0F0F));
			programmer.SetOperationSetting(4);
			List<string> dialogs = Execute(programmer);
			Assert.Contains(dialogs, d => d.Contains("Failed in verifying block starting address 0x003F6000"));
			Assert.Equal("Failed in verifying block starting address 0x003F6000", programmer.progressStatus1.status_string);
		}

		[Fact]
		public void ThePanelWorksOnTheConnectionsPortAndClosingItBootsFromFlash()
		{
			Ui.Start();
			RS232 comm = Port();
			DeviceControlPanel panel = new DeviceControlPanel(comm);
			Assert.Equal("COM4", panel.usbControlPanel1.Port);
			Assert.Same(comm, panel.flashProgrammer1.port);

			File.WriteAllText(Path.Combine(drive.dir, "COM5"), "");
			Ui.Dialogs(() => Ui.Click(panel, "button1_Click"), delegate(Form dialog)
			{
				Ui.Get<ComboBox>(dialog, "comCB").SelectedItem = "COM5";
				Ui.Get<Button>(dialog, "button1").PerformClick();
			});
			Assert.Equal("COM5", panel.usbControlPanel1.Port);

			comm.Settings = "COM4,115200,n,8,1";
			panel = new DeviceControlPanel(comm);
			panel.Show();
			panel.bootLoader1.SelectFile(HexFile("boot.x00", 0x1111));
			panel.bootLoader1.BootLoadStart();
			Assert.True(Ui.Pump(() => panel.bootLoader1.progressStatus1.status != null, 15000));
			panel.Close();
			Assert.True(Ui.Pump(() => drive.Printout.Contains("FLASH boot mode")));

			DeviceParamManager manager = new DeviceParamManager(comm);
			comm.port_open = true;
			manager.Connect();
			Assert.True(Ui.Pump(() => manager.IsConnected()));
			manager.Disconnect();
		}
	}
}

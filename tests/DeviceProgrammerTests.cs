/*
 * Runs the boot loader and flash programmer controls against VirtualDrive's boot ROM and flash
 * kernel, over a serial port backed by files in the drive's folder. Each test gets a new drive, a
 * host form that gives the controls window handles, and an error output redirected into
 * handler_errors, with cross-thread control access made to throw. A test starts an operation,
 * pumps messages until the progress status or the programmer's Enabled state marks its end, then
 * checks the status text, the dialogs collected, Ui.log_text and the drive's Printout. BootRom
 * replaces the drive with an echoing thread that corrupts or drops bytes, to reach the failure
 * paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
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
		/// <summary>
		/// xUnit builds a class instance for each test, so every test gets a drive of its own,
		/// started here and disposed in Dispose.
		/// </summary>
		readonly VirtualDrive drive;
		readonly Form host = new Form();
		/// <summary>
		/// The process's real error writer, put back in Dispose.
		/// </summary>
		readonly TextWriter stderr = Console.Error;
		/// <summary>
		/// What reached the serial control from the program's comm handlers (the control writes it
		/// to the error output).
		/// </summary>
		readonly StringWriter handler_errors = new StringWriter();

		public DeviceProgrammerTests()
		{
			drive = new VirtualDrive();
			// As under a debugger: a control touched off its own thread throws.
			Control.CheckForIllegalCrossThreadCalls = true;
			// Synchronized because the comm handlers write from other threads than the test's.
			Console.SetError(TextWriter.Synchronized(handler_errors));
		}

		public void Dispose()
		{
			// Both the error writer and the cross-thread check are process-wide, so they are reset
			// before the next test.
			Console.SetError(stderr);
			Control.CheckForIllegalCrossThreadCalls = false;
			host.Dispose();
			drive.Dispose();
		}

		static RS232 Port()
		{
			RS232 comm = new RS232();
			// COM4 is the port file the drive answers on in these tests.
			comm.Settings = "COM4,115200,n,8,1";
			return comm;
		}

		string HexFile(string name, ushort first_word)
		{
			// 40 words at 0x3F6000 whose first word is first_word; files with different first
			// words differ in content, which the verify test relies on.
			return HexFileTests.WriteHexFile(Path.Combine(drive.dir, name), 0x3F6000, 40, first_word);
		}

		FlashProgrammer Programmer()
		{
			FlashProgrammer programmer = new FlashProgrammer();
			programmer.port = Port();
			// Added to the shown host so the control has a window handle before it is driven.
			host.Controls.Add(programmer);
			host.Show();
			return programmer;
		}

		BootLoader Loader()
		{
			USBControlPanel usb = new USBControlPanel();
			usb.Port = "COM4";
			// This loader reaches the port through the USB panel's Port, where the one in
			// ALoaderWithoutAUsbPanel has no panel.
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
				// The programmer is disabled while it works; Enabled again marks the end, waited
				// for up to 30 s.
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
			// The file's 40 words reach the drive as 2 blocks.
			Assert.Contains("loaded 2 blocks, 40 words", drive.Printout);
			// Autobaud locks at the first, fastest rate and leaves the comm events cleanly.
			Assert.Equal("COM4,115200,n,8,1", Ui.Get<CommInterface>(loader, "comm").Settings);
			// Nothing from the comm handlers reached the redirected error output.
			Assert.DoesNotContain("OnComm handler", handler_errors.ToString());
		}

		/// <summary>
		/// In place of the drive, a boot ROM that echoes what it gets but the wrong_byte-th byte after
		/// the autobaud 'A' (the key is bytes 0-1, the dummy data 2-17, the first block's words from
		/// 28): that one it echoes wrong or, when silent, from that one on it echoes nothing.
		/// </summary>
		FileStream BootRom(int wrong_byte, bool silent)
		{
			// The drive stops so that only this thread answers on its port.
			drive.StopDrive();
			// Unbuffered: a buffered stream writes back what it read before.
			FileStream rom = new FileStream(drive.DrivePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			Thread thread = new Thread(delegate()
			{
				int n = -1;
				byte[] buffer = new byte[1024];
				try
				{
					int count;
					while ((count = rom.Read(buffer, 0, buffer.Length)) > 0)
					{
						int echo = 0;
						for (int i = 0; i < count; i++)
						{
							// The counter stays at -1 over the autobaud 'A's; the first other byte
							// becomes byte 0 and each byte after it counts, 'A' or not. For "AAK",
							// n runs -1, -1, 0.
							if (n >= 0 || buffer[i] != 'A')
								n++;
							// Silent, it echoes nothing from byte wrong_byte on; otherwise only
							// that byte comes back changed, inverted by XOR 0xFF, so 0x12 returns
							// as 0xED.
							if (!silent || n < wrong_byte)
								buffer[echo++] = (byte)(n == wrong_byte ? buffer[i] ^ 0xFF : buffer[i]);
						}
						// Writes back only the bytes kept, so a silent read may echo nothing.
						rom.Write(buffer, 0, echo);
						rom.Flush();
					}
				}
				catch (Exception)
				{
				}
			});
			thread.IsBackground = true;
			thread.Start();
			return rom;
		}

		/// <summary>
		/// Byte 5 lies in the dummy data and byte 40 in the first block's words, each echoed wrong;
		/// silent from byte 5 on, the loader waits until it times out.
		/// </summary>
		[Theory]
		[InlineData(5, false, "dummy data was not responded back")]
		[InlineData(40, false, "start address or block was not responded back")]
		[InlineData(5, true, "Time out")]
		public void ABootRomThatEchoesWrongOrStopsFailsTheDownload(int wrong_byte, bool silent, string warning)
		{
			Ui.Start();
			using (BootRom(wrong_byte, silent))
			{
				BootLoader loader = Loader();
				loader.BootLoadStart();
				Assert.True(Ui.Pump(() => loader.progressStatus1.status != null, 15000));
				Assert.Equal("Bootloading Failed.", loader.progressStatus1.status_string);
				Assert.Contains(warning, Ui.log_text.ToString());
			}
		}

		[Fact]
		public void ALoaderWithoutAUsbPanelDownloadsOnItsOwnPort()
		{
			Ui.Start();
			// Without a USB panel the loader opens its own port, COM1, which has no file in the
			// drive's folder, so the download fails at once.
			BootLoader loader = new BootLoader();
			host.Controls.Add(loader);
			host.Show();
			loader.SelectFile(HexFile("boot.x00", 0x1111));
			List<string> dialogs = Ui.Dialogs(delegate
			{
				Ui.Click(loader, "button1_Click");
				Assert.True(Ui.Pump(() => loader.progressStatus1.status != null, 15000));
			});
			Assert.Contains(dialogs, d => d.Contains("Can not open the port:COM1"));
			Assert.Equal("Bootloading Failed.", loader.progressStatus1.status_string);
		}

		[Fact]
		public void DownloadWithoutADriveFails()
		{
			Ui.Start();
			// Nothing answers on COM4, so no rate of the autobaud gets its echo; the failure is
			// both shown and logged.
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
			// Registered before the run and filled by it: 4 words from 0x3F601E, and 0x1E is 30,
			// so words 30 to 33 of the 40-word file.
			HexDataBlock read = programmer.ReadBuffer_AddRAddress(0x3F601E, 4);
			Assert.Empty(Execute(programmer));
			Assert.Equal("Operations Completed", programmer.progressStatus1.status_string);
			Assert.Equal(new ushort[] { 0x2345 + 30 * 0x0101, 0x2345 + 31 * 0x0101, 0x2345 + 32, 0x2345 + 32 + 0x0101 }, read.data);
			// The kernel went through the boot ROM before the flash was erased.
			Assert.Contains("boot ROM: loaded", drive.Printout);
			Assert.Contains("FLASH_ERASE", drive.Printout);
		}

		[Fact]
		public void AKernelThatDoesNotAnswerTheAutobaudFailsTheOperations()
		{
			Ui.Start();
			// 46 bytes load the placeholder kernel (one block of 8 words); its autobaud 'A' is next.
			using (BootRom(46, true))
			{
				FlashProgrammer programmer = Programmer();
				programmer.SelectFile(HexFile("app.x00", 0x2345));
				Execute(programmer);
				Assert.Equal("No baudrate succeeded auto baudrate.", programmer.progressStatus1.status_string);
			}
		}

		[Fact]
		public void ALaterRunPingsTheKernelAndBootLoadsItAgainAfterAReset()
		{
			Ui.Start();
			FlashProgrammer programmer = Programmer();
			// With no reset after the first run, only the USB reset below clears the running
			// kernel, so the second run has to boot-load it again.
			programmer.ResetAfterOperation = false;
			programmer.SelectFile(HexFile("app.x00", 0x2345));
			programmer.SetOperationSetting(2);
			Assert.Empty(Execute(programmer));
			USBControlPanel usb = new USBControlPanel();
			usb.Port = "COM4";
			usb.ResetDevice();
			Assert.Empty(Execute(programmer));
			Assert.Equal("Operations Completed", programmer.progressStatus1.status_string);
			// Splitting on the phrase gives one more piece than it has matches, so two loads give
			// 3 pieces.
			Assert.Equal(2, drive.Printout.Split(new string[] { "boot ROM: loaded" }, StringSplitOptions.None).Length - 1);

			// The bridge unplugged: its port is gone.
			File.Move(Path.Combine(drive.dir, "COM4"), Path.Combine(drive.dir, "COM5"));
			Execute(programmer);
			// The programmer still asks for COM4, whose file is now COM5.
			Assert.StartsWith("Can not open the port:COM4", programmer.progressStatus1.status_string);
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
			// The other file differs from the flash from its first block on, at 0x003F6000.
			Assert.Contains(dialogs, d => d.Contains("Failed in verifying block starting address 0x003F6000"));
			Assert.Equal("Failed in verifying block starting address 0x003F6000", programmer.progressStatus1.status_string);
		}

		[Fact]
		public void ThePanelWorksOnTheConnectionsPortAndClosingItBootsFromFlash()
		{
			Ui.Start();
			RS232 comm = Port();
			DeviceControlPanel panel = new DeviceControlPanel(comm);
			// The panel takes its port name from the connection's settings and gives that same
			// connection to its flash programmer.
			Assert.Equal("COM4", panel.usbControlPanel1.Port);
			Assert.Same(comm, panel.flashProgrammer1.port);

			// An empty COM5 file adds a second port to choose from.
			File.WriteAllText(Path.Combine(drive.dir, "COM5"), "");
			// The second delegate handles the port dialog: it selects COM5 in comCB and clicks
			// button1.
			Ui.Dialogs(() => Ui.Click(panel, "button1_Click"), delegate(Form dialog)
			{
				Ui.Get<ComboBox>(dialog, "comCB").SelectedItem = "COM5";
				Ui.Get<Button>(dialog, "button1").PerformClick();
			});
			Assert.Equal("COM5", panel.usbControlPanel1.Port);

			// The second panel is built on COM4 again, where the drive answers.
			comm.Settings = "COM4,115200,n,8,1";
			panel = new DeviceControlPanel(comm);
			panel.Show();
			panel.bootLoader1.SelectFile(HexFile("boot.x00", 0x1111));
			panel.bootLoader1.BootLoadStart();
			Assert.True(Ui.Pump(() => panel.bootLoader1.progressStatus1.status != null, 15000));
			panel.Close();
			// Closing the panel after a boot load leads the drive to report flash boot mode.
			Assert.True(Ui.Pump(() => drive.Printout.Contains("FLASH boot mode")));

			// Normal parameter traffic then works on the same connection.
			DeviceParamManager manager = new DeviceParamManager(comm);
			comm.port_open = true;
			manager.Connect();
			Assert.True(Ui.Pump(() => manager.IsConnected()));
			manager.Disconnect();
		}
	}
}

/*
 * Checks HexDataFile reading and writing block files, and two FlashProgrammer views built on it.
 * WriteHexFile is the shared fixture: it cuts a run of words into blocks of at most 32 words at
 * consecutive addresses, ends the list with an empty block and saves it, and tests read the file
 * back or hand it to the programmer. Each instance works in its own temporary directory, removed
 * by Dispose.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ServoTools;
using Xunit;

namespace ZalneTro.Tests
{
	public class HexFileTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "zalnetro-hex-" + Guid.NewGuid().ToString("N"));

		public HexFileTests()
		{
			Ui.Start();
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// A file of blocks as hex2000 writes them: full 32-word records, a short one, the
		/// terminator.
		/// </summary>
		public static string WriteHexFile(string path, uint address, int words, ushort first_word)
		{
			HexDataFile file = new HexDataFile();
			// For 40 words the loop runs at offsets 0 and 32, giving a 32-word block at address
			// and an 8-word block at address + 0x20.
			for (int offset = 0; offset < words; offset += 32)
			{
				ushort[] data = new ushort[Math.Min(32, words - offset)];
				for (int i = 0; i < data.Length; i++)
					data[i] = (ushort)(first_word + offset + i * 0x0101);
				file.AddBlock(address + (uint)offset, data);
			}
			// The empty block appended after the data is the terminator and reads back as a last
			// block of size 0.
			file.blocks.Add(new HexDataBlock(0, 0));
			file.SaveToFile(path);
			return path;
		}

		[Fact]
		public void TektronixFilesWrittenBySaveToFileReadBackWhole()
		{
			string path = WriteHexFile(Path.Combine(dir, "app.x00"), 0x3F6000, 40, 0xA55A);
			HexDataFile read = new HexDataFile(path);
			Assert.Equal(3, read.blocks.Count);
			HexDataBlock first = (HexDataBlock)read.blocks[0];
			HexDataBlock second = (HexDataBlock)read.blocks[1];
			Assert.Equal(0x3F6000u, first.address);
			Assert.Equal(32, first.size);
			Assert.Equal(0xA55A, first.data[0]);
			// Word 31 is 0xA55A + 31 * 0x0101 = 0xA55A + 0x1F1F = 0xC479.
			Assert.Equal((ushort)(0xA55A + 31 * 0x0101), first.data[31]);
			Assert.Equal(0x3F6020u, second.address);
			Assert.Equal(8, second.size);
			Assert.Equal(0, ((HexDataBlock)read.blocks[2]).size);
		}

		[Fact]
		public void ASaveThatCannotWriteFailsToTheCaller()
		{
			Assert.ThrowsAny<IOException>(() => WriteHexFile(Path.Combine(dir, "missing", "app.x00"), 0x3F6000, 8, 1));
		}

		[Fact]
		public void TheReadBufferViewShowsBlocksOfMoreThan32Words()
		{
			FlashProgrammer programmer = new FlashProgrammer();
			Ui.Get<TextBox>(programmer, "rd_size_t").Text = "64";
			Ui.Click(programmer, "button4_Click");
			Ui.Click(programmer, "button3_Click");
			Form view = Application.OpenForms["HEXView"];
			DataTable table = (DataTable)((DataGrid)view.Controls[0]).DataSource;
			view.Close();
			Assert.Equal("0000", table.Rows[0]["D63"]);
		}

		[Fact]
		public void CoffFilesAreConvertedByHex2000()
		{
			string kernel = Path.Combine(dir, "kernel.out");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "F2812SerialFlash.out"), kernel);
			HexDataFile file = new HexDataFile(kernel);
			Assert.Equal(2, file.blocks.Count);
			Assert.Equal(0x8000u, ((HexDataBlock)file.blocks[0]).address);
			Assert.Equal(8, ((HexDataBlock)file.blocks[0]).size);
			Assert.Equal(0, ((HexDataBlock)file.blocks[1]).size);
		}

		[Fact]
		public void AutoselectChecksOnlyTheSectorsTheFileWrites()
		{
			FlashProgrammer programmer = new FlashProgrammer();
			// Forty words from 0x3F6100 end at 0x3F6127 and check only sector index 1; menuItem1
			// then checks all ten and menuItem2 clears them.
			programmer.SelectFile(WriteHexFile(Path.Combine(dir, "app.x00"), 0x3F6100, 40, 1));
			CheckedListBox sectors = Ui.Get<CheckedListBox>(programmer, "eraseSectorListBox");
			Assert.Equal(new[] { 1 }, new System.Collections.Generic.List<int>(System.Linq.Enumerable.Cast<int>(sectors.CheckedIndices)));
			Ui.Click(programmer, "menuItem1_Click");
			Assert.Equal(10, sectors.CheckedIndices.Count);
			Ui.Click(programmer, "menuItem2_Click");
			Assert.Empty(sectors.CheckedIndices);

			// Sixteen words from 0x3F1FF0 end at 0x3F1FFF and select sector index 3 alone.
			programmer.SelectFile(WriteHexFile(Path.Combine(dir, "end.x00"), 0x3F1FF0, 16, 1));
			Assert.Equal(new[] { 3 }, new System.Collections.Generic.List<int>(System.Linq.Enumerable.Cast<int>(sectors.CheckedIndices)));
		}
	}
}

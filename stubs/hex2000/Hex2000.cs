// Stand-in for TI's hex2000 COFF-to-hex converter as HexDataFile runs it: "hex2000.exe NAME.out"
// reads the COFF file's loadable sections and writes them to NAME.x00 (low bytes) and NAME.x01
// (high bytes) as Tektronix records of at most 32 words, through HexDataFile.AddBlock and
// SaveToFile, ending with a block of size 0 (the boot stream's terminator).
using System;
using System.IO;
using ServoTools;

namespace Hex2000
{
	class Hex2000
	{
		const int MAX_RECORD_WORDS = 32;
		const uint NOT_LOADED = 0x01 | 0x02 | 0x10 | 0x80;	// DSECT, NOLOAD, COPY, BSS

		/// <summary>
		/// COFF version 1 and 2 (little-endian): 22-byte file header, optional header, then the
		/// section headers (40 or 48 bytes). Section sizes and addresses count 16-bit words.
		/// </summary>
		static HexDataFile ReadCoff(byte[] coff)
		{
			ushort version = BitConverter.ToUInt16(coff, 0);
			if (version != 0xC1 && version != 0xC2)
				throw new Exception("Not a COFF version 1 or 2 file");
			bool coff2 = version == 0xC2;
			int sections = BitConverter.ToUInt16(coff, 2);
			int header = 22 + BitConverter.ToUInt16(coff, 16);
			HexDataFile hex = new HexDataFile();
			for (int s = 0; s < sections; s++)
			{
				int h = header + s * (coff2 ? 48 : 40);
				uint address = BitConverter.ToUInt32(coff, h + 8);
				int size = (int)BitConverter.ToUInt32(coff, h + 16);
				int raw_data = (int)BitConverter.ToUInt32(coff, h + 20);
				uint flags = coff2 ? BitConverter.ToUInt32(coff, h + 40) : BitConverter.ToUInt16(coff, h + 36);
				if (size == 0 || raw_data == 0 || (flags & NOT_LOADED) != 0)
					continue;
				for (int offset = 0; offset < size; offset += MAX_RECORD_WORDS)
				{
					ushort[] words = new ushort[Math.Min(MAX_RECORD_WORDS, size - offset)];
					for (int i = 0; i < words.Length; i++)
						words[i] = BitConverter.ToUInt16(coff, raw_data + 2 * (offset + i));
					hex.AddBlock(address + (uint)offset, words);
				}
			}
			hex.blocks.Add(new HexDataBlock(0, 0));
			return hex;
		}

		static void Convert(string filename)
		{
			ReadCoff(File.ReadAllBytes(filename)).SaveToFile(filename);
		}

		/// <summary>
		/// HexDataFile starts this program as "...bin\hex2000.exe", so mono looks for ZalneTro.exe
		/// beside a folder name that ends in a backslash: load it from this program's folder.
		/// </summary>
		static System.Reflection.Assembly LoadBeside(object sender, ResolveEventArgs e)
		{
			string folder = Path.GetDirectoryName(typeof(Hex2000).Assembly.Location.Replace('\\', '/'));
			return System.Reflection.Assembly.LoadFrom(Path.Combine(folder, new System.Reflection.AssemblyName(e.Name).Name + ".exe"));
		}

		static int Main(string[] args)
		{
			AppDomain.CurrentDomain.AssemblyResolve += LoadBeside;
			try
			{
				Convert(args[0]);
				Console.WriteLine("hex2000 stand-in: " + args[0] + " converted");
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("hex2000 stand-in: " + e.Message);
				return 1;
			}
		}
	}
}

/*
 * Holds a boot image as a list of blocks of 16-bit words and converts it between a pair of
 * line-based hex files and the byte strings sent to the device. OpenFromFile reads two '%' record
 * files, one with the low byte and one with the high byte of each word. It parses matching lines
 * with ParseTektronixHex and merges them with HexDataBlock.Combine, and SaveToFile does the
 * reverse split. StartRead and NextBlock walk the list in order during a download, and
 * ToTransmitString encodes one block with the ConvertToBinaryTransmitString overloads. ViewHexData
 * shows the blocks in a read-only grid.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

namespace ServoTools
{
    /// <summary>
    /// HEX file data element
    /// </summary>
    public class HexDataBlock
    {
        /// <summary>
        /// Convert a 16bit unsigned value to string to transmit
        /// </summary>

        public static string ConvertToBinaryTransmitString(ushort val)
        {
            // Low byte first: 0x1234 becomes the characters 0x34 then 0x12.
            string str = "";
            str += (char)((val >> 0) & 0xFF);
            str += (char)((val >> 8) & 0xFF);
            return str;
        }
        /// <summary>
        /// Convert a 32bit unsigned value to string to transmit
        /// </summary>
        public static string ConvertToBinaryTransmitString(uint val)
        {
            string str = "";
            // The high 16 bits go first and each half is sent low byte first, so 0x003F8000
            // becomes 0x3F, 0x00, 0x00, 0x80.
            str += (char)((val >> 16) & 0xFF);
            str += (char)((val >> 24) & 0xFF);
            str += (char)((val >> 0) & 0xFF);
            str += (char)((val >> 8) & 0xFF);
            return str;
        }
        /// <summary>
        /// Internal, block data size, a value of 0 indicates the end of file.
        /// </summary>
        public ushort size = 0;
        /// <summary>
        /// Internal, address data gets loaded to
        /// </summary>
        public uint address = 0;  // data address

        /// <summary>
        /// Data
        /// </summary>
        public ushort[] data = null;
        /// <summary>
        /// For a non-zero size, data holds size words, all zero until filled.
        /// </summary>
        public HexDataBlock(ushort size, uint address)
        {
            this.size = size;
            this.address = address;
            if (size == 0)
            {
                data = null;
                return;
            }
            //Serial output is 16bit data. TI DSP is little indean, unsigned char assignment is different from signed number assignment.
            data = new ushort[size];
        }
        /// <summary>
        /// The layout is the size, then, for a non-empty block, the address and each word. A block
        /// of 3 words gives 2 + 4 + 3 × 2 = 12 characters; an empty block gives only the two size
        /// characters.
        /// </summary>
        public string ToTransmitString()
        {
            string str = "";
            str += ConvertToBinaryTransmitString(size);
            if (size > 0)
            {
                str += ConvertToBinaryTransmitString(address);
                for (int i = 0; i < size; i++)
                {
                    str += ConvertToBinaryTransmitString(data[i]);
                }
            }
            return str;
        }
        /// <summary>
        /// Size and address come from msb, and lsb is read at the same indexes, so lsb must hold at
        /// least msb.size entries. Only the low 8 bits of each input are kept, e.g. 0x12 and 0x34
        /// give 0x1234.
        /// </summary>
        public static HexDataBlock Combine(HexDataBlock msb, HexDataBlock lsb)
        {
            HexDataBlock block = new HexDataBlock(msb.size, msb.address);
            for (int i = 0; i < msb.size; i++)
            {
                block.data[i] = (ushort)(((msb.data[i] << 8) & 0xFF00) | (lsb.data[i] & 0xFF));
            }
            return block;
        }
    }

    /// <summary>
    /// A HEX data file contains data in data blocks
    /// </summary>
    public class HexDataFile
    {
        /// <summary>
        /// Stores HexDataBlock in a list
        /// </summary>
		public System.Collections.ArrayList blocks = new System.Collections.ArrayList();
        /// <summary>
        /// Internal, used to sequentially read blocks
        /// </summary>
		public int read_index = 0;
        /// <summary>
        /// An address start setting, stored when bootloader dialog box is invoked
        /// </summary>
        public uint start_address = 0x003F8000;

		public HexDataFile(string filename)
		{
			OpenFromFile(filename);
		}

        public HexDataFile()
		{
		}

		public bool OpenFromFile(string filename)
		{
			StreamReader lsb = null;
			StreamReader msb = null;
			try
			{
				blocks.Clear();
				// For "boot.out", dot_index points just past the dot, so the partner files become
				// "boot.x00" and "boot.x01" beside it.
				int dot_index = filename.LastIndexOf('.')+1;
				if (!File.Exists(filename))
				{
					MessageBox.Show("File " + filename + " does not exist.");
					return false;
				}
				string prelimname = filename.Substring(0, dot_index);
				string msbname = prelimname + "x01";
				string lsbname = prelimname + "x00";
				bool convert = false;
				// Only a ".out" extension, in any letter case, triggers conversion; for other
				// names the .x00 and .x01 files must already exist.
				if ("out"==filename.Substring(dot_index).ToLower())
				{
					convert = true;
				}
				if (convert)
				{
					Process hex2000 = new Process();
					// The converter is taken from the running assembly's directory, with a
					// trailing backslash added when missing. It runs with the input file's
					// directory as working directory, and the .x00 and .x01 files are then looked
					// for beside the input.
					string hex2000_dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
					string file_dir = Path.GetDirectoryName(filename);
					if (hex2000_dir[hex2000_dir.Length-1] != '\\')
						hex2000_dir += @"\";
					hex2000.StartInfo.FileName = hex2000_dir + @"hex2000.exe";
					hex2000.StartInfo.Arguments = "\"" + filename + "\"";
					hex2000.StartInfo.UseShellExecute = false;
					hex2000.StartInfo.RedirectStandardOutput = true;
					hex2000.StartInfo.RedirectStandardError = true;
					hex2000.StartInfo.WorkingDirectory = file_dir;
					hex2000.Start();
					string error_message;
					// The error stream is read while the output is, so neither pipe fills and stops it.
					System.Threading.Tasks.Task<string> errors = hex2000.StandardError.ReadToEndAsync();
					error_message = hex2000.StandardOutput.ReadToEnd();
					error_message = errors.Result;
					// The process must have exited before the output files are checked for below.
					hex2000.WaitForExit();
				}
				if (!File.Exists(lsbname))
				{
					MessageBox.Show("File " + lsbname + " does not exist.");
					return false;
				}
				if (!File.Exists(msbname))
				{
					MessageBox.Show("File " + msbname + " does not exist.");
					return false;
				}
				lsb = new StreamReader(lsbname);
				msb = new StreamReader(msbname);
				string lsb_line = null;
				string msb_line = null;
				// Lines are read in pairs, one from each file, and each pair becomes one combined
				// block; the loop ends when the low-byte file runs out.
				do
				{
					lsb_line = lsb.ReadLine();
					msb_line = msb.ReadLine();
					if (lsb_line != null)
					{
						HexDataBlock lsb_block = ParseTektronixHex(lsb_line);
						HexDataBlock msb_block = ParseTektronixHex(msb_line);
						HexDataBlock combined = HexDataBlock.Combine(msb_block, lsb_block);
						blocks.Add(combined);
					}
				} while(lsb_line!=null);
				lsb.Close();
				msb.Close();
				return true;
			}
			catch (Exception e)
			{
				// Errors are logged, the files closed and false returned; blocks may then hold only
				// the lines parsed so far.
				DeviceParamManager.log.error(e.Message);
				if (lsb != null) lsb.Close();
				if (msb != null) msb.Close();
				return false;
			}
		}

        /// <summary>
        /// Splits every word into its high byte for the .x01 file and its low byte for the .x00
        /// file, and writes one '%' record per block to both. The last record gets type '8' and the
        /// others '6'; an exception closes both writers and is rethrown.
        /// </summary>
        public void SaveToFile(string filename)
        {
            StreamWriter lsb = null;
            StreamWriter msb = null;
            try
            {
                int dot_index = filename.LastIndexOf('.') + 1;
                filename = filename.Substring(0, dot_index);
                string lsbname = filename + "x00";
                string msbname = filename + "x01";

                lsb = new StreamWriter(lsbname);
                msb = new StreamWriter(msbname);
                int block_number = 0;
                foreach (HexDataBlock block in blocks)
                {
                    // Record length counts the characters after '%': 14 plus two hex digits a
                    // byte, e.g. size 4 gives "%16".
                    int length = 14 + 2 * block.size;
                    block_number++;
                    string s = '%' + String.Format("{0:X2}", length) + ((block_number >= blocks.Count) ? '8' : '6') + "**";
                    // Address-length digit 8, followed by the address as eight hex digits.
                    s += 8;
                    s += String.Format("{0:X8}", block.address);

                    string msbstring = s;
                    string lsbstring = s;
                    int lsb_checksum = 0;
                    for (int i = 0; i < block.size; i++)
                    {
                        ushort value = block.data[i];
                        msbstring += String.Format("{0:X2}", ((value >> 8) & 0xFF));
                        lsbstring += String.Format("{0:X2}", ((value) & 0xFF));
                    }
                    // The checksum sums the values of the length and type digits and of every
                    // character from index 6 on. This skips '%' and the "**" placeholder, matching
                    // the check in ParseTektronixHex, and the low 8 bits then replace the
                    // placeholder.
                    lsb_checksum += TektronixValue(s[1]) + TektronixValue(s[2]) + TektronixValue(s[3]);
                    int msb_checksum = lsb_checksum;
                    for (int i = 6; i < lsbstring.Length; i++)
                    {
                        lsb_checksum += TektronixValue(lsbstring[i]);
                        msb_checksum += TektronixValue(msbstring[i]);
                    }
                    lsbstring = lsbstring.Replace("**", String.Format("{0:X2}", (lsb_checksum & 0xFF)));
                    msbstring = msbstring.Replace("**", String.Format("{0:X2}", (msb_checksum & 0xFF)));

                    lsb.WriteLine(lsbstring);
                    msb.WriteLine(msbstring);
                }
                lsb.Close();
                msb.Close();
		    }
		    catch
		    {
                // Write errors close the files and go to the caller.
                if (lsb != null) lsb.Close();
                if (msb != null) msb.Close();
                throw;
		    }
        }

        /// <summary>
        /// Add new data block
        /// </summary>
        public void AddBlock(uint address, ushort[] data)
        {
            // The size is the array length cast to ushort; the values are copied, so later changes
            // to the array do not reach the block.
            ushort size = (ushort)data.Length;
            HexDataBlock block = new HexDataBlock(size, address);
            data.CopyTo(block.data, 0);
            blocks.Add(block);
        }

		public HexDataBlock ParseIntelHex(string line) //An example line :2EFC000078F41F8098F350F44FF9BCFBD2FB5F
		{
            /* An example line :2EFC000078F41F8098F350F44FF9BCFBD2FB5F
             * 2E - Number of data bytes
             * FC00 - Address
             * 00 - Mode data
             * data
             */
			if (line[0] != ':')
			{
				throw new Exception("Not a valid Intel Hex format");
			}
			// For the example line, 0x2E = 46, minus 6 is 40, and halved gives 20 values, each
			// read as two hex digits from index 9 on.
			ushort size = (ushort)(Convert.ToUInt16(line.Substring(1,2), 16)-6);
			uint address = Convert.ToUInt32(line.Substring(3,4), 16);
			ushort mode = Convert.ToUInt16(line.Substring(7,2),16);
			size >>= 1;
			HexDataBlock block = new HexDataBlock(size, address);
			int index = 9;
			for (int i = 0; i < size; i++)
			{
				ushort value = Convert.ToUInt16(line.Substring(index, 2), 16);
				index+=2;
				block.data[i] = value;
			}
			return block;
		}

        /// <summary>
        /// Maps one record character to its checksum value: digits 0 to 9, 'A' to 'Z' from 10, 'a'
        /// to 'z' from 40, then '$', '%', '.', '_' as 54 to 57; any other character counts 0. For
        /// example, 'F' gives 15.
        /// </summary>
        public static int TektronixValue(char ch)
        {
            if (Char.IsDigit(ch))
                return ch - '0';
            if (Char.IsUpper(ch))
                return ch - 'A' + 10;
            if (Char.IsLower(ch))
                return ch - 'a' + 40;
            switch (ch)
            {
                case '$':
                    return 54;
                case '%':
                    return 55;
                case '.':
                    return 56;
                case '_':
                    return 57;
            }
            return 0;
        }

		public HexDataBlock ParseTektronixHex(string line)
		{
            /* Record layout
             * % - header
             * 2 hex digits - record length
             * 1 hex digit - record type
             * 2 hex digits - checksum
             * 1 hex digit - address length (0 means 16)
             * address, then data
             */
			if (line[0] != '%')
			{
				throw new Exception("Not a valid Tektronix Hex format");
			}
			ushort size = (ushort)(Convert.ToUInt16(line.Substring(1,2), 16)-6);
			ushort mode = Convert.ToUInt16(line.Substring(3,1),16);

			// The checksum covers the record from index 1 to the end, except the two checksum
			// digits at 4 and 5, taken modulo 256.
			int record_checksum = Convert.ToUInt16(line.Substring(4,2),16);
            int checksum = 0;
            for (int i = 1; i <= 3; i++)
                checksum += TektronixValue(line[i]);
            for (int i = 6; i < line.Length; i ++)
                checksum += TektronixValue(line[i]);
            checksum%=256;
            if (record_checksum != checksum)
                throw new Exception("Wrong Check Sum");
            ushort addstrlen = Convert.ToUInt16(line.Substring(6, 1), 16);
            if (addstrlen == 0)
                addstrlen = 16;
            // The length minus the 6 fixed characters after '%' leaves address plus data digits.
            // For "%16" with an 8-digit address: 22 - 6 = 16, minus 8 is 8 digits, halved gives 4
            // bytes.
            size -= addstrlen;
			size >>= 1;
			uint address = Convert.ToUInt32(line.Substring(7, addstrlen), 16);
			HexDataBlock block = new HexDataBlock(size, address);
			// Data starts right after the address digits, e.g. at index 15 for an 8-digit address.
			int index = 7 + addstrlen;
			for (int i = 0; i < size; i++)
			{
				ushort value = Convert.ToUInt16(line.Substring(index, 2), 16);
				index+=2;
				block.data[i] = value;
			}
			return block;
		}
		public void StartRead()
		{
			read_index = 0;
		}

		public HexDataBlock NextBlock()
		{
			// Returns null once every block has been read; read_index then stays at blocks.Count.
			if (read_index >= blocks.Count)
				return null;
			HexDataBlock block = (HexDataBlock)blocks[read_index];
			read_index++;
			return block;
		}

		/// <summary>
		/// Returns the block last given by NextBlock, the first block if none has been read yet, or
		/// null when the list is empty.
		/// </summary>
		public HexDataBlock CurBlock()
		{
			int index = read_index - 1;
			if (index < 0)
				index = 0;
			if (index >= blocks.Count)
				return null;
			HexDataBlock block = (HexDataBlock)blocks[index];
			return block;
		}

		/// <summary>
		/// Linear search: the first block whose address matches exactly is returned, otherwise
		/// null.
		/// </summary>
		public HexDataBlock AtAddress(uint address)
		{
			foreach (HexDataBlock block in blocks)
			{
				if (block.address == address)
				{
					return block;
				}
			}
			return null;
		}

		public void ViewHexData(string name)
		{
			DataGrid grid = new DataGrid();
			DataTable table = new DataTable("HEX View");

			table.Columns.Add(new DataColumn("Index"));
			table.Columns.Add(new DataColumn("Address"));
			int i = 0;
			int index = 0;
			// 32 data columns, D0 to D31, or one for each entry of the longest block.
			int columns = 32;
			foreach (HexDataBlock block in blocks)
				columns = Math.Max(columns, block.size);
			for (i = 0; i < columns; i++)
			{
				table.Columns.Add(new DataColumn("D" + i.ToString()));
			}
			index = 0;
			foreach (HexDataBlock block in blocks)
			{
				index++;
				DataRow row = table.NewRow();
				row["Index"] = index.ToString();
				row["Address"] = String.Format("{0:X8}", block.address);
				for (i = 0; i < block.size; i++)
				{
					// Data columns start at position 2, after Index and Address, and each value
					// shows as four hex digits.
					row[i+2] = String.Format("{0:X4}", block.data[i]);
				}
				table.Rows.Add(row);
			}
			grid.PreferredColumnWidth = 40;
			grid.DataSource = table;
			grid.Dock = DockStyle.Fill;
			grid.ReadOnly = true;

			DataGridTextBoxColumn cs = new DataGridTextBoxColumn();
			cs.MappingName = "D10";
			cs.NullText = "";
			DataGridTableStyle ts = new DataGridTableStyle();
			ts.GridColumnStyles.Add(cs);
			grid.TableStyles.Add(ts);

			Form hexform = new Form();
			hexform.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			hexform.ClientSize = new System.Drawing.Size(800, 400);
			hexform.Name = "HEXView";
			hexform.Text = "HEX VIEW" + ((name == null) ? "" : (" - " + name));
			hexform.Controls.Add(grid);
			hexform.ResumeLayout(false);
			// Show is modeless, so the method returns while the form stays open.
			hexform.Show();
		}
	}
}

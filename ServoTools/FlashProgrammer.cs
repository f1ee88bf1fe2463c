/*
 * Runs a chain of flash steps on a device through a CommInterface: it bootloads a flash API image,
 * finds the baud rate, pings the device, then erases, programs, verifies and reads according to
 * the checked boxes. ExecuteOperations sets _status and calls OperationTick, which sends the first
 * message for that state. The PacketController delivers each reply to ResponseHandler, which
 * either sends the next block or asks NextOperation for the next checked step and re-enters
 * OperationTick. The chain ends in FinishOperations or FailedOperations. _status, write_data,
 * read_data and pkt are shared across all of these, and timer1 watches _status to end a run that
 * has stalled.
 */
namespace ServoTools
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Threading;
	using System.Windows.Forms;
	using System.Collections;
	using System.ComponentModel;
	using System.IO;
	using Communication;
	using Utilities;

	public class FlashProgrammer : UserControl
	{
		/// <summary>
		/// Four 16-bit option words placed after the length field of every command header; each
		/// command fills them in its own way (Erase puts its sector mask in option1, VerifyFlash
		/// puts its sum in option4).
		/// </summary>
		public class PrgExtraOptions
		{

			/// <summary>
			/// Bit i selects the sector at index i of flash_sectors: A is bit 0 and J is bit 9.
			/// This is also the row order of eraseSectorListBox, so list-box masks and these values
			/// line up.
			/// </summary>
			public enum EraseOption1 :ushort 
			{
				SECTOR_A	= 1 << 0,
				SECTOR_B	= 1 << 1,
				SECTOR_C	= 1 << 2,
				SECTOR_D	= 1 << 3,
				SECTOR_E	= 1 << 4,
				SECTOR_F	= 1 << 5,
				SECTOR_G	= 1 << 6,
				SECTOR_H	= 1 << 7,
				SECTOR_I	= 1 << 8,
				SECTOR_J	= 1 << 9,

				/// <summary>
				/// Masks of the first 4, 5 or 10 sectors from A; ALL_10_SECTORS (0x3FF) is also the
				/// early-stop value in AutoSelectSectors.
				/// </summary>
				ALL_4_SECTORS = 0x000F,
				ALL_5_SECTORS = 0x001F,
				ALL_10_SECTORS = 0x000003FF
			};

			/// <summary>
			/// Appends option1 through option4 in that order, each encoded by ConvertToTransmitU16;
			/// CommandHeader places the result right after the length word.
			/// </summary>
			public string ToTransmitString()
			{
				string msg = "";
				msg += PacketController.ConvertToTransmitU16(option1);
				msg += PacketController.ConvertToTransmitU16(option2);
				msg += PacketController.ConvertToTransmitU16(option3);
				msg += PacketController.ConvertToTransmitU16(option4);
				return msg;
			}

			public ushort option1 = 0;
			public ushort option2 = 0;
			public ushort option3 = 0;
			public ushort option4 = 0;
		}

		private const char AUTO_BAUD_LOCK = 'A';
		/// <summary>
		/// Sent as option4 of the erase command.
		/// </summary>
		private const UInt16 DEFAULT_ERASE_RETRIES = 500;
		/// <summary>
		/// Image loaded by SelectFile; it stays null until a file with at least one block is
		/// loaded, and PROGRAM and VERIFY walk it block by block.
		/// </summary>
		private HexDataFile write_data = null;
		/// <summary>
		/// Address and size blocks the user adds for reading; READ replies overwrite their data in
		/// place.
		/// </summary>
		private HexDataFile read_data = null;
		/// <summary>
		/// Created in the constructor, with ResponseHandler as its reply callback.
		/// </summary>
		private PacketController pkt = null;
		/// <summary>
		/// Must be set before ExecuteOperations, because Ping, CallBootLoad and ResetDeviceToFlash
		/// all read it.
		/// </summary>
		private CommInterface __port = null;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button load;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.CheckedListBox eraseSectorListBox;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.GroupBox operationsGroupBox;
		private System.Windows.Forms.CheckedListBox operationsListBox;
		private System.Windows.Forms.Label filenameT;
		private System.Windows.Forms.GroupBox eraseSectorGB;
		public System.Windows.Forms.Panel SettingPanel;
		public Utilities.ProgressStatus progressStatus1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem autoSelect;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button5;
		private System.Windows.Forms.Panel ReadPanel;
		private System.Windows.Forms.TextBox rd_address_t;
		private System.Windows.Forms.TextBox rd_size_t;
		private System.Windows.Forms.Button changeFlashApiB;
		private System.Windows.Forms.CheckBox resetAfter;



		/// <summary>
		/// Only Close reads this flag; the Reset-after-Operation checkbox is separate.
		/// </summary>
		public bool ResetDeviceAfterClose
		{
			get
			{
				return (_reset_after_close);
			}
			set
			{
				_reset_after_close = value;
			}
		}

		/// <summary>
		/// The setter also sets the autoSelect menu check mark, so the menu and the flag stay in
		/// step.
		/// </summary>
		public bool AutoSelectFlashSectors
		{
			get
			{
				return(_auto_select_flash_sectors);
			}
			set
			{
				_auto_select_flash_sectors = value;
				autoSelect.Checked = _auto_select_flash_sectors;
			}
		}

		/// <summary>
		/// Image bootloaded by CallBootLoad; changeFlashApiB_Click can replace it for this
		/// instance.
		/// </summary>
		private string DEFAULT_FLASH_API =	Utils.GetProgramDirectory() + "F2812SerialFlash.out";


		
		private bool _reset_after_close = true;
		private bool _auto_select_flash_sectors = true;


		/// <summary>
		/// Bit values match operationsListBox rows 0 to 3 (Erase, Program, Verify, Read), because
		/// GetCheckedValues maps row i to bit 1&lt;&lt;i.
		/// </summary>
		public enum OperationOptions : int
		{
			ERASE	= 1,
			PROGRAM	= 2,
			VERIFY	= 4,
			READ	= 8,
		};

		/// <summary>
		/// ExecuteOperations turns INIT into BOOTLOAD and IDLE into PING, so the flash API is
		/// bootloaded only when the state is INIT.
		/// </summary>
		public enum OperationState : int
		{
			INIT		= 0,
			PING		= 1,
			BOOTLOAD	= 5,
			AUTOBAUD	= 6,
			ERASE		= 10,
			PROGRAM		= 11,
			VERIFY		= 12,
			READ		= 13,
			IDLE		= 100,
			FINISHED	= 101,
			FAILED		= 102,
		};

		
		/// <summary>
		/// Filled once by the static constructor; the position of a sector in this list is its
		/// erase-mask bit.
		/// </summary>
		public static ArrayList flash_sectors ;


		/// <summary>
		/// Each sector gets a name and two addresses; listing order, with A first, fixes both its
		/// bit and its row in the list box.
		/// </summary>
		static FlashProgrammer()
		{
			FlashSector[] sectors = new FlashSector[]
			{
				new FlashSector("A", 0x3F8000, 0x3F9FFF),
				new FlashSector("B", 0x3F6000, 0x3F7FFF),
				new FlashSector("C", 0x3F2000, 0x3F5FFF),
                new FlashSector("D", 0x3EE000, 0x3F1FFF),
                new FlashSector("E", 0x3EA000, 0x3EDFFF),
                new FlashSector("F", 0x3E6000, 0x3E9FFF),
                new FlashSector("G", 0x3E2000, 0x3E5FFF),
                new FlashSector("H", 0x3DE000, 0x3E1FFF),
                new FlashSector("I", 0x3DC000, 0x3DDFFF),
                new FlashSector("J", 0x3DA000, 0x3DBFFF)
			};
			flash_sectors = new ArrayList(sectors);
		}

		/// <summary>
		/// The list box is filled before SetEraseSectors runs, because SetCheckedValues only walks
		/// items that already exist.
		/// </summary>
		public FlashProgrammer()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();


			foreach(FlashSector sector in flash_sectors)
			{
				eraseSectorListBox.Items.Add(sector.ToString());
			}

			// All 10 sectors are checked; 7 checks Erase, Program and Verify but not Read.
			SetEraseSectors((UInt16)PrgExtraOptions.EraseOption1.ALL_10_SECTORS);
			SetOperationSetting(7);
			AutoSelectFlashSectors = true;
			pkt = new PacketController();
			pkt.pkt_response_handler = new PacketController.PKT_ResponseHandler_Ptr(this.ResponseHandler);
			// Creates read_data, so the read buffer is non-null from here on.
			ReadBuffer_Clear();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.load = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.eraseSectorGB = new System.Windows.Forms.GroupBox();
			this.eraseSectorListBox = new System.Windows.Forms.CheckedListBox();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.autoSelect = new System.Windows.Forms.MenuItem();
			this.button1 = new System.Windows.Forms.Button();
			this.operationsGroupBox = new System.Windows.Forms.GroupBox();
			this.changeFlashApiB = new System.Windows.Forms.Button();
			this.ReadPanel = new System.Windows.Forms.Panel();
			this.button5 = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.rd_size_t = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.rd_address_t = new System.Windows.Forms.TextBox();
			this.button4 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.filenameT = new System.Windows.Forms.Label();
			this.operationsListBox = new System.Windows.Forms.CheckedListBox();
			this.SettingPanel = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.resetAfter = new System.Windows.Forms.CheckBox();
			this.progressStatus1 = new Utilities.ProgressStatus();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.eraseSectorGB.SuspendLayout();
			this.operationsGroupBox.SuspendLayout();
			this.ReadPanel.SuspendLayout();
			this.SettingPanel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// load
			// 
			this.load.Location = new System.Drawing.Point(8, 40);
			this.load.Name = "load";
			this.load.Size = new System.Drawing.Size(104, 24);
			this.load.TabIndex = 3;
			this.load.Text = "Select &HEX file";
			this.load.Click += new System.EventHandler(this.load_Click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "COFF Files (*.out)|*.out|All Files|*.*";
			this.openFileDialog1.Title = "Flash Data File";
			// 
			// eraseSectorGB
			// 
			this.eraseSectorGB.Controls.Add (this.eraseSectorListBox);
			this.eraseSectorGB.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eraseSectorGB.Location = new System.Drawing.Point(312, 0);
			this.eraseSectorGB.Name = "eraseSectorGB";
			this.eraseSectorGB.Size = new System.Drawing.Size(264, 296);
			this.eraseSectorGB.TabIndex = 5;
			this.eraseSectorGB.TabStop = false;
			this.eraseSectorGB.Text = "Erase Sector Selection";
			this.eraseSectorGB.Enter += new System.EventHandler(this.eraseSectorGB_Enter);
			// 
			// eraseSectorListBox
			// 
			this.eraseSectorListBox.BackColor = System.Drawing.SystemColors.Control;
			this.eraseSectorListBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.eraseSectorListBox.CheckOnClick = true;
			this.eraseSectorListBox.ColumnWidth = 200;
			this.eraseSectorListBox.ContextMenu = this.contextMenu1;
			this.eraseSectorListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eraseSectorListBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.eraseSectorListBox.Location = new System.Drawing.Point(3, 18);
			this.eraseSectorListBox.MultiColumn = true;
			this.eraseSectorListBox.Name = "eraseSectorListBox";
			this.eraseSectorListBox.Size = new System.Drawing.Size(258, 266);
			this.eraseSectorListBox.TabIndex = 0;
			this.toolTip1.SetToolTip(this.eraseSectorListBox, "Select the Sectors to be Erased\\r\\nRight Click for Options");
			this.eraseSectorListBox.SelectedIndexChanged += new System.EventHandler(this.eraseSectorListBox_SelectedIndexChanged);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItem1,
																						  this.menuItem2,
																						  this.autoSelect});
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "&Check All";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "&Uncheck All";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// autoSelect
			// 
			this.autoSelect.Index = 2;
			this.autoSelect.Text = "&Autoselect Sectors";
			this.autoSelect.Click += new System.EventHandler(this.autoSelect_Click);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(72, 24);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(152, 23);
			this.button1.TabIndex = 6;
			this.button1.Text = "E&xecute Operations";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// operationsGroupBox
			// 
			this.operationsGroupBox.Controls.Add (this.changeFlashApiB);
			this.operationsGroupBox.Controls.Add (this.ReadPanel);
			this.operationsGroupBox.Controls.Add (this.button2);
			this.operationsGroupBox.Controls.Add (this.filenameT);
			this.operationsGroupBox.Controls.Add (this.operationsListBox);
			this.operationsGroupBox.Controls.Add (this.load);
			this.operationsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.operationsGroupBox.Location = new System.Drawing.Point(0, 0);
			this.operationsGroupBox.Name = "operationsGroupBox";
			this.operationsGroupBox.Size = new System.Drawing.Size(312, 248);
			this.operationsGroupBox.TabIndex = 7;
			this.operationsGroupBox.TabStop = false;
			this.operationsGroupBox.Text = "Operation";
			// 
			// changeFlashApiB
			// 
			this.changeFlashApiB.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.changeFlashApiB.Location = new System.Drawing.Point(152, 96);
			this.changeFlashApiB.Name = "changeFlashApiB";
			this.changeFlashApiB.Size = new System.Drawing.Size(136, 24);
			this.changeFlashApiB.TabIndex = 8;
			this.changeFlashApiB.Text = "Change FLASH API";
			this.changeFlashApiB.Click += new System.EventHandler(this.changeFlashApiB_Click);
			// 
			// ReadPanel
			// 
			this.ReadPanel.Controls.Add (this.button5);
			this.ReadPanel.Controls.Add (this.label2);
			this.ReadPanel.Controls.Add (this.rd_size_t);
			this.ReadPanel.Controls.Add (this.label1);
			this.ReadPanel.Controls.Add (this.rd_address_t);
			this.ReadPanel.Controls.Add (this.button4);
			this.ReadPanel.Controls.Add (this.button3);
			this.ReadPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ReadPanel.Enabled = false;
			this.ReadPanel.Location = new System.Drawing.Point(3, 157);
			this.ReadPanel.Name = "ReadPanel";
			this.ReadPanel.Size = new System.Drawing.Size(306, 88);
			this.ReadPanel.TabIndex = 7;
			// 
			// button5
			// 
			this.button5.Location = new System.Drawing.Point(184, 8);
			this.button5.Name = "button5";
			this.button5.Size = new System.Drawing.Size(112, 23);
			this.button5.TabIndex = 6;
			this.button5.Text = "Reset Read Buf.";
			this.button5.Click += new System.EventHandler(this.button5_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 23);
			this.label2.TabIndex = 5;
			this.label2.Text = "Size:";
			// 
			// rd_size_t
			// 
			this.rd_size_t.Location = new System.Drawing.Point(64, 32);
			this.rd_size_t.Name = "rd_size_t";
			this.rd_size_t.Size = new System.Drawing.Size(88, 22);
			this.rd_size_t.TabIndex = 4;
			this.rd_size_t.Text = "32";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 23);
			this.label1.TabIndex = 3;
			this.label1.Text = "Address:";
			// 
			// rd_address_t
			// 
			this.rd_address_t.Location = new System.Drawing.Point(64, 8);
			this.rd_address_t.Name = "rd_address_t";
			this.rd_address_t.Size = new System.Drawing.Size(88, 22);
			this.rd_address_t.TabIndex = 2;
			this.rd_address_t.Text = "0x00000000";
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(184, 32);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(112, 23);
			this.button4.TabIndex = 1;
			this.button4.Text = "Add &Address";
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(184, 56);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(112, 24);
			this.button3.TabIndex = 0;
			this.button3.Text = "View &Read Buffer";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(184, 40);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(88, 23);
			this.button2.TabIndex = 5;
			this.button2.Text = "&View HEX";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// filenameT
			// 
			this.filenameT.Dock = System.Windows.Forms.DockStyle.Top;
			this.filenameT.Location = new System.Drawing.Point(3, 18);
			this.filenameT.Name = "filenameT";
			this.filenameT.Size = new System.Drawing.Size(306, 23);
			this.filenameT.TabIndex = 4;
			this.filenameT.Text = "[filename]";
			// 
			// operationsListBox
			// 
			this.operationsListBox.BackColor = System.Drawing.SystemColors.Control;
			this.operationsListBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.operationsListBox.CheckOnClick = true;
			this.operationsListBox.ColumnWidth = 200;
			this.operationsListBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.operationsListBox.Items.AddRange(new object[] {
																   "Erase",
																   "Program",
																   "Verify",
																   "Read"});
			this.operationsListBox.Location = new System.Drawing.Point(8, 72);
			this.operationsListBox.MultiColumn = true;
			this.operationsListBox.Name = "operationsListBox";
			this.operationsListBox.Size = new System.Drawing.Size(128, 95);
			this.operationsListBox.TabIndex = 0;
			this.operationsListBox.TabStop = false;
			this.operationsListBox.UseTabStops = false;
			this.operationsListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.operationsListBox_ItemCheck);
			// 
			// SettingPanel
			// 
			this.SettingPanel.AutoScroll = true;
			this.SettingPanel.Controls.Add (this.eraseSectorGB);
			this.SettingPanel.Controls.Add (this.panel1);
			this.SettingPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SettingPanel.Location = new System.Drawing.Point(0, 0);
			this.SettingPanel.Name = "SettingPanel";
			this.SettingPanel.Size = new System.Drawing.Size(576, 296);
			this.SettingPanel.TabIndex = 9;
			// 
			// panel1
			// 
			this.panel1.Controls.Add (this.operationsGroupBox);
			this.panel1.Controls.Add (this.panel2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(312, 296);
			this.panel1.TabIndex = 8;
			// 
			// panel2
			// 
			this.panel2.Controls.Add (this.resetAfter);
			this.panel2.Controls.Add (this.button1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 248);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(312, 48);
			this.panel2.TabIndex = 8;
			// 
			// resetAfter
			// 
			this.resetAfter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.resetAfter.Location = new System.Drawing.Point(16, 0);
			this.resetAfter.Name = "resetAfter";
			this.resetAfter.Size = new System.Drawing.Size(230, 24);
			this.resetAfter.TabIndex = 7;
			this.resetAfter.Text = "Reset after Operation";
			// 
			// progressStatus1
			// 
			this.progressStatus1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressStatus1.Location = new System.Drawing.Point(0, 296);
			this.progressStatus1.Name = "progressStatus1";
			this.progressStatus1.progress = 0;
			this.progressStatus1.Size = new System.Drawing.Size(576, 24);
			this.progressStatus1.status = null;
			this.progressStatus1.status_string = "";
			this.progressStatus1.status_string_visible = true;
			this.progressStatus1.TabIndex = 10;
			this.progressStatus1.Load += new System.EventHandler(this.progressStatus1_Load);
			// 
			// timer1
			// 
			this.timer1.Interval = 500;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// FlashProgrammer
			// 
			this.Controls.Add (this.SettingPanel);
			this.Controls.Add (this.progressStatus1);
			this.Name = "FlashProgrammer";
			this.Size = new System.Drawing.Size(576, 320);
			this.eraseSectorGB.ResumeLayout(false);
			this.operationsGroupBox.ResumeLayout(false);
			this.ReadPanel.ResumeLayout(false);
			this.SettingPanel.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		
		public CommInterface port
		{
			get
			{
				return __port;
			}
			set
			{
				__port = value;
			}
		}

		#region FLASH PROGRAM MACROS AND CONSTANTS
		//-----------------------------------------------------------
		// DSP2802x_Flash_API_TypeDefs.h
		//-----------------------------------------------------------
		enum FLASH_STATUS_MSG : ushort
		{
			/// <summary>
			/// ResponseHandler only compares reply word 0 with SUCCESS; every other value counts as
			/// a failure.
			/// </summary>
			SUCCESS                 = 0x0000, //!< Command succeeded

			FAIL_CSM_LOCKED         = 0x000A,  //!< Registers are CSM protected
			FAIL_REVID_INVALID      = 0x000B, //!< Invalid REVID
			FAIL_ADDR_INVALID       = 0x000C, //!< Invalid address
			FAIL_INCORRECT_PARTID   = 0x000D, //!< Incorrect PART ID
			FAIL_API_SILICON_MISMATCH = 0x000E, //!< API build not compatible with Silicon revision.

			FAIL_NO_SECTOR_SPECIFIED = 0x0014, //!< Flash bank sector to erase is 0xFFFFFFFF ie
											  //!< no sectors are enabled for erase
			FAIL_PRECONDITION       = 0x0015, //!< Flash Erase precondition failed.
			FAIL_ERASE              = 0x0016, //!< Flash API erase operation failed.
			FAIL_COMPACT            = 0x0017, //!< Flash API erase operation failed because some sectors
											  //!< did not pass erase margin check.
			FAIL_PRECOMPACT         = 0x0018, //!< Flash API erase operation failed because some sectors
											  //!< did not pass 0's program margin check.

			FAIL_PROGRAM            = 0x001E, //!< Flash API program operation failed.
			FAIL_ZERO_BIT_ERROR     = 0x001F, //!< Flash program failed because the location was not zero.

			FAIL_VERIFY             = 0x0028, //!< Flash API verify operation failed.

			BUSY                    = 0x03E7  //!< Flash cannot be accessed. Peripheral is busy continuous response until ready ~
		};


		/// <summary>
		/// First word of every command header built by CommandHeader.
		/// </summary>
		enum FlashCommand : ushort
		{ 
			LOOPBACK = 0x0001,
			MEM_WRITE = 0x0002,
			MEM_READ = 0x0003,

			FLASH_ERASE = 0x000A,
			FLASH_PROGRAM = 0x000B,
			FLASH_VERIFY = 0x000C,
			FLASH_READ = 0x000D,
		};

	/// <summary>
	/// Block index seen on the last PROGRAM, VERIFY or READ tick; any change counts as progress and
	/// skips the timeout count.
	/// </summary>
	private int old_index = -1;
	/// <summary>
	/// State seen on the previous timer tick; a change restarts the timeout count.
	/// </summary>
	private OperationState old_status = OperationState.INIT;
	private OperationState _status = OperationState.INIT;
	/// <summary>
	/// Number of 500 ms timer ticks spent without progress; ResetTimer clears it on every reply and
	/// every OperationTick.
	/// </summary>
	private int timout_counter  = 0;
	

	/// <summary>
	/// Header layout: command U16, address U32, page U16, length U16, the four option words, then a
	/// final U16 that is always the constant 0xFFFF.
	/// </summary>
	private static string CommandHeader(FlashCommand cmd, uint address, ushort page, ushort length, PrgExtraOptions options)
	{
		ushort crc = 0xFFFF;
		string msg = "";

		msg += PacketController.ConvertToTransmitU16((ushort)cmd);
		msg += PacketController.ConvertToTransmitU32(address);
		msg += PacketController.ConvertToTransmitU16(page);
		msg += PacketController.ConvertToTransmitU16(length);
		msg += options.ToTransmitString();
		msg += PacketController.ConvertToTransmitU16(crc);

		return msg;
	}

	/// <summary>
	/// Header with address, page and length set to zero; used by Erase.
	/// </summary>
	private static string CommandHeader(FlashCommand cmd, PrgExtraOptions options)
	{
		return CommandHeader(cmd, 0, 0, 0, options);
	}

	/// <summary>
	/// Header whose four option words are all zero.
	/// </summary>
	private static string CommandHeader(FlashCommand cmd, uint address, ushort page, ushort length)
	{
		PrgExtraOptions options = new PrgExtraOptions();
		return CommandHeader(cmd, address, page, length, options);
	}

	private static string CommandHeader(FlashCommand cmd)
	{
		return CommandHeader(cmd, 0, 0, 0);
	}

	/// <summary>
	/// Sets bit i for each checked row i; with rows 0 and 2 checked the result is 1|4 = 5.
	/// </summary>
	public static UInt32 GetCheckedValues(ref CheckedListBox chk_box)
	{
		UInt32 value = 0;

		foreach (int index in chk_box.CheckedIndices)
		{
			value |= (UInt32)(1 << index);
		}
		return value;

	}

	/// <summary>
	/// Checks row i exactly when bit i of value is set; 0 unchecks every row.
	/// </summary>
	public static void SetCheckedValues(ref CheckedListBox chk_box, UInt32 value)
	{
		for (int i = 0; i < chk_box.Items.Count; i++)
		{
			chk_box.SetItemChecked(i, !((value & (1 << i)) == 0));
		}
	}

	/// <summary>
	/// Truncation to 16 bits keeps all ten sector bits.
	/// </summary>
	private UInt16 GetEraseSectors()
	{
		return (UInt16)GetCheckedValues(ref eraseSectorListBox);
	}

	
	public void SetEraseSectors(UInt16 value)
	{
		SetCheckedValues(ref eraseSectorListBox, value);
	}

	private UInt16 GetOperationSetting()
	{
		return (UInt16)GetCheckedValues(ref operationsListBox);
	}

	public void SetOperationSetting(UInt16 value)
	{
		SetCheckedValues(ref operationsListBox, value);
	}
	#endregion



	/// <summary>
	/// Encodes the whole data array of the block; senders then use half the string length as the
	/// header's length field.
	/// </summary>
	private string ConvertToFlashApiData(HexDataBlock block)
	{
		return PacketController.ConvertToTransmitU16(block.data);
	}

	private void VerboseLog(string msg)
	{
		DeviceParamManager.log.verbose(msg);
	}

	/// <summary>
	/// The sector mask is read from the list box when this step starts, so changes made during a
	/// run apply to the next erase.
	/// </summary>
	private void Erase()
	{
		PrgExtraOptions options = new PrgExtraOptions();
		options.option1 = GetEraseSectors();
		options.option2 = 0;
		options.option3 = 1;
		options.option4 = DEFAULT_ERASE_RETRIES;


		string msg = "";

		msg = CommandHeader(FlashCommand.FLASH_ERASE, options);
		pkt.PKT_SendMsg(msg);
	}

	/// <summary>
	/// Sends the header with page 0 and length equal to half the data string length, followed by
	/// the data; a 64-character string gives a length of 32.
	/// </summary>
	private void ProgramFlash(uint address, string data)
	{
		string msg = "";
		int count = data.Length / 2;

		msg = CommandHeader(FlashCommand.FLASH_PROGRAM, address, 0, (ushort)count);
		msg += data;
		this.pkt.PKT_SendMsg(msg);
	}
	/// <summary>
	/// Same layout as ProgramFlash but with the MEM_WRITE command.
	/// </summary>
	private void ProgramMem(uint address, string data)
	{
		string msg = "";
		int count = data.Length / 2;

		msg = CommandHeader(FlashCommand.MEM_WRITE, address, 0, (ushort)count);
		msg += data;
		this.pkt.PKT_SendMsg(msg);
	}

	/// <summary>
	/// Sends only a header whose length field holds size; the words arrive in the reply handled by
	/// the READ case.
	/// </summary>
	private void ReadFlash(uint address, ushort size)
	{
		string msg = "";

		msg = CommandHeader(FlashCommand.MEM_READ, address, 0, size);
		this.pkt.PKT_SendMsg(msg);
	}

	/// <summary>
	/// Builds the same MEM_READ header as ReadFlash.
	/// </summary>
	private void ReadMem(uint address, ushort size)
	{
		string msg = "";

		msg = CommandHeader(FlashCommand.MEM_READ, address, 0, size);
		this.pkt.PKT_SendMsg(msg);
	}
	
	/// <summary>
	/// Sends the header and data with option4 holding a 16-bit sum over the data string. The sum is
	/// built from character pairs, taking the low byte of each character, and wraps modulo 65536.
	/// </summary>
	private void VerifyFlash(uint address, string data)
	{
		string msg = "";
		int count = data.Length / 2;
		ushort sum = 0;
		// Each pair (high, low) gives (high<<8)|low; for example, characters 0x12 and 0x34 add
		// 0x1234.
		for (int i = 0; i < data.Length; i += 2)
		{
			sum += (ushort)(((data[i] << 8) & 0xFF00) | (data[i + 1] & 0xFF));
		}

		PrgExtraOptions options = new PrgExtraOptions();
		options.option1 = 0;
		options.option2 = 0;
		options.option3 = 0;
		options.option4 = sum;

		msg = CommandHeader(FlashCommand.FLASH_VERIFY, address, 0, (ushort)count, options);
		msg += data;
		this.pkt.PKT_SendMsg(msg);
	}




	/// <summary>
	/// Cleared by ExecuteOperations and raised by each Ping; ResponseHandler uses it to allow
	/// exactly one failed ping before re-bootloading.
	/// </summary>
	private int ping_retries = 0;
	private void Ping()
	{

		// The packet layer is initialised on the port only the first time, while it still reports
		// INIT.
		if (this.pkt.PKT_Status() == PacketController.PKT_STATUS.INIT)
		{
			pkt.PKT_Init(port);
		}
		// A failed init leaves the port closed, as does a port that could not be opened.
		if (!port.port_open)
		{
			FailedOperations("Can not open the port:" + this.port.PortName() + "\r\nPort might be in use by another program");
			return;
		}

		// Counted only when a loopback is actually sent.
		ping_retries ++;
		string msg = "";

		msg = CommandHeader(FlashCommand.LOOPBACK);
		this.pkt.PKT_SendMsg(msg);
	}

	/// <summary>
	/// True only when the dialog is confirmed and the chosen file yields at least one block.
	/// </summary>
	private bool SelectFile()
	{
		return (this.openFileDialog1.ShowDialog()== DialogResult.OK && SelectFile(openFileDialog1.FileName));
	}

	private void ResetTimer()
	{
		this.timout_counter = 0;
	}

	/// <summary>
	/// Stops the watchdog first so it cannot fire again. It keeps the final state in a local and
	/// sets _status to IDLE, so the next run starts at PING. The control is re-enabled, the packet
	/// layer is closed, and the optional reset runs. The final state is published to
	/// progressStatus1 last.
	/// </summary>
	private void FinishOperations()
	{
		this.timer1.Enabled = false;
		if (_status != OperationState.FAILED)
		{
			this.progressStatus1.status_string = "Operations Completed";
			_status = FlashProgrammer.OperationState.FINISHED;
		}
		FlashProgrammer.OperationState status = _status; 
		_status = OperationState.IDLE;

		base.Enabled = true;
		this.pkt.PKT_Close();

		// ResetDeviceToFlash sets _status back to INIT, so a run that ends with a reset bootloads
		// again next time.
		if(this.resetAfter.Checked)
			this.ResetDeviceToFlash();

		//update status
		this.progressStatus1.status = status;
	}

	/// <summary>
	/// Setting FAILED before FinishOperations stops that method from overwriting err_msg with
	/// "Operations Completed".
	/// </summary>
	private void FailedOperations(string err_msg)
	{
		_status = OperationState.FAILED;
		DeviceParamManager.log.warn(err_msg);
		progressStatus1.status_string = err_msg;
		FinishOperations();
	}

	/// <summary>
	/// Backed directly by the Reset-after-Operation checkbox, which FinishOperations checks at the
	/// end of every run.
	/// </summary>
	public bool ResetAfterOperation
	{
		get
		{
			return(resetAfter.Checked);
		}
		set
		{
			resetAfter.Checked = value;
		}
	}

	/// <summary>
	/// First sorts the transport status: NAK, FAILED and TIME_OUT end the step, and ACK only asks
	/// for the reply. Any other status falls through to the reply data, read according to _status.
	/// Reply word 0 is the device status, and for READ the words after it are data.
	/// </summary>
	private void ResponseHandler(PacketController.PKT_RESPONSE_STATUS pk_status, UInt16[] response)
	{
		// A time out comes from the packet timer's thread; it is handled on the control's thread.
		if (this.InvokeRequired)
		{
			this.BeginInvoke(new PacketController.PKT_ResponseHandler_Ptr(this.ResponseHandler), new object[] {pk_status, response});
			return;
		}
		string err_msg = "";
		ResetTimer();

		switch (pk_status)
		{
			case PacketController.PKT_RESPONSE_STATUS.NAK:
			case PacketController.PKT_RESPONSE_STATUS.FAILED:
			case PacketController.PKT_RESPONSE_STATUS.TIME_OUT:
				// The first ping of a run that starts at PING has ping_retries 1, so one failure
				// re-bootloads, runs auto-baud and pings again. That later ping has ping_retries
				// 2, so a failure there ends the run.
				if (this._status == OperationState.PING && ping_retries <= 1)
				{
					// The packet layer is closed so that the bootloader can use the port.
					this.pkt.PKT_Close();
					this._status = OperationState.BOOTLOAD;
					OperationTick();
				}
				else
				{
					err_msg = pk_status.ToString() + " during " + _status.ToString();
					FailedOperations(err_msg);
				}
				return;
			case PacketController.PKT_RESPONSE_STATUS.ACK:
				// State is unchanged; the reply that follows comes back through this handler.
				this.pkt.PKT_RequestReceiveMsg();
				return ;
		}
		
		switch(_status)
		{
			case FlashProgrammer.OperationState.PING:
				// NextOperation picks the first checked step, or FINISHED if none is checked.
				_status = this.NextOperation();
				VerboseLog("Flash API detected");
				break;
			case FlashProgrammer.OperationState.ERASE:
				if(response[0] != (UInt16)FLASH_STATUS_MSG.SUCCESS)
				{
					err_msg = "Device reporte Erase Fail";
					FailedOperations(err_msg);
					MessageBox.Show(err_msg);
					return;
				}
				VerboseLog("Flash Erase Completed Successfully");
				_status = this.NextOperation();
				break;
			case FlashProgrammer.OperationState.PROGRAM:
				if(response[0] != (UInt16)FLASH_STATUS_MSG.SUCCESS)
				{
					err_msg = "Failed in programming block starting address " + String.Format("0x{0:X8}", write_data.CurBlock().address);
					FailedOperations(err_msg);
					MessageBox.Show(err_msg);
					return;
				}
				
				// Progress is the fraction of blocks taken so far; with read_index 3 of 12 blocks
				// it shows 0.25.
				progressStatus1.progress = (double)write_data.read_index / (double)write_data.blocks.Count;
				HexDataBlock next_block = write_data.NextBlock();
				
				// A null block or a block of size 0 ends this pass and moves on to the next
				// checked step.
				if(next_block != null && next_block.size > 0)
				{
					ProgramFlash(next_block.address, ConvertToFlashApiData(next_block));
					return;
				}
				else
				{
					VerboseLog("Flash Program Completed Successfully");
					_status = this.NextOperation();
				}
				break;
			case FlashProgrammer.OperationState.VERIFY:
				if(response[0] != (UInt16)FLASH_STATUS_MSG.SUCCESS)
				{
					err_msg = "Failed in verifying block starting address 0x" + write_data.CurBlock().address.ToString("X8");
					FailedOperations(err_msg);
					MessageBox.Show(err_msg);
					return;
				}
				
				progressStatus1.progress = (double)write_data.read_index / (double)write_data.blocks.Count;
				next_block = write_data.NextBlock();
				if(next_block != null && next_block.size > 0)
				{
					VerifyFlash(next_block.address, ConvertToFlashApiData(next_block));
					return;
				}
				else
				{
					VerboseLog("Flash Verify Completed Successfully");
					_status =this.NextOperation();
				}
				break;
			case FlashProgrammer.OperationState.READ:
				if(response[0] != (UInt16)FLASH_STATUS_MSG.SUCCESS)
				{
					err_msg = "Failed in reading block starting address 0x" + read_data.CurBlock().address.ToString("X8");
					FailedOperations(err_msg);
					MessageBox.Show(err_msg);
					return;
				}
			
				// Words after the status word are data; if a 32-word block gets a 17-word reply,
				// the block is resized to 16 words.
				int size = response.Length - 1;
				if(size != read_data.CurBlock().size)
				{
					read_data.CurBlock().size = (ushort)size;
					read_data.CurBlock().data = new ushort[size];
				}
				
				for(int i = 0; i < size; i++)
				{
					read_data.CurBlock().data[i] = response[i + 1] ;
				}

				progressStatus1.progress = (double)read_data.read_index / (double)read_data.blocks.Count;
				next_block = read_data.NextBlock();
				if(next_block != null && next_block.size > 0)
				{
					ReadFlash(next_block.address, next_block.size);
					return;
				}
				else
				{
					VerboseLog("Flash Read Completed Successfully");
					_status = this.NextOperation();
				}
				break;
			// States without a reply step end the run.
			default:
				_status = OperationState.FINISHED;
				break;
		}
		
		// FinishOperations leaves the display at "Operations Completed" and _status at IDLE;
		// any other state starts its step.
		if(_status == OperationState.FINISHED)
			FinishOperations();
		else
			OperationTick();
	}

	/// <summary>
	/// BootLoader reports through progressStatus1 triggers, and both FINISHED and FAILED lead to
	/// BootLoadFinished. The port name is the text of port.Settings before its first comma.
	/// </summary>
	private void CallBootLoad()
	{
		BootLoader bootload = new BootLoader();
		bootload.SelectFile(DEFAULT_FLASH_API);
		bootload.progressStatus1 = this.progressStatus1;
		this.progressStatus1.AddTriggerStatus(BootLoader.BL_STATE.FINISHED, new ProgressStatusChange_Ptr(this.BootLoadFinished));
		this.progressStatus1.AddTriggerStatus(BootLoader.BL_STATE.FAILED, new ProgressStatusChange_Ptr(this.BootLoadFinished));
		bootload.usb = new USBControlPanel();

		// A settings string such as "COM3,9600" gives "COM3".
		string port_name = port.Settings;
		port_name = port_name.Substring(0, port_name.IndexOf(','));

		bootload.usb.Port = port_name;
		//if comm port is already open, close it now , release the port
		if (port.port_open)
			port.port_open = false;

		bootload.BootLoadStart();
	}

	/// <summary>
	/// The triggers are cleared first so that a later bootload registers fresh ones and does not
	/// call this method twice.
	/// </summary>
	private void BootLoadFinished(object state)
	{
		this.progressStatus1.ClearTriggerList(BootLoader.BL_STATE.FINISHED);
		this.progressStatus1.ClearTriggerList(BootLoader.BL_STATE.FAILED);
		BootLoader.BL_STATE status = (BootLoader.BL_STATE)state;
		if (status == BootLoader.BL_STATE.FAILED)
		{
			_status = FlashProgrammer.OperationState.FAILED;
			this.FailedOperations("Bootload failed");

		}
		else
		{
			// The run continues to AUTOBAUD unless _status is already FAILED.
			if (_status != OperationState.FAILED)
			{
				this._status = OperationState.AUTOBAUD;
				VerboseLog("Bootload Completed Successfully");
				OperationTick();
			}
		}
	}

	
	/// <summary>
	/// LOCKED moves on to PING, and the two failure statuses end the run; any other status is
	/// ignored.
	/// </summary>
	private void AutobaudResponse(AutoBaud.Status status)
	{
		// A failure comes from AutoBaud's timer thread; it is handled on the control's thread.
		if (this.InvokeRequired)
		{
			this.BeginInvoke(new AutoBaud.AutobaudResponse_Ptr(this.AutobaudResponse), new object[] {status});
			return;
		}
		string err_msg = null;
		switch (status)
		{
			case AutoBaud.Status.PORT_CAN_NOT_BE_OPENED:
				err_msg = "Can not open the port:" + this.port.PortName() + "\r\nPort might be in use by another program";
				this.FailedOperations(err_msg);
				break;
			case AutoBaud.Status.FAILED:
				err_msg = "No baudrate succeeded auto baudrate.";
				FailedOperations(err_msg);
				break;
			// The baud rate just found is kept for the ping that follows.
			case AutoBaud.Status.LOCKED:
				//this is the right baudrate to be used now, status should be continued.
				_status = OperationState.PING;
				OperationTick();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Shows a shortened name, loads the file, and returns whether it has any blocks; an empty file
	/// leaves write_data null.
	/// </summary>
	public bool SelectFile(string filename)
	{
		this.openFileDialog1.FileName = filename;

		string txt_filename = filename;
		// Names longer than 27 characters show the first 3, then "...", then the last 27, so a
		// 40-character path shows 33 characters.
		int max_chars = 10 + 10;
		if(txt_filename.Length > max_chars + 7)
			txt_filename =  txt_filename.Substring(0, 3) + "..." + txt_filename.Substring(txt_filename.Length - max_chars - 7);
		filenameT.Text = txt_filename ;

		// Auto-select runs before the empty check, so with auto-select on, a file with no blocks
		// unchecks every sector.
		this.write_data = new HexDataFile(filename);
		if(AutoSelectFlashSectors) AutoSelectSectors();
		bool b =  (this.write_data.blocks.Count > 0);

		if( !b )
			this.write_data = null;
		return b;
	}

	/// <summary>
	/// Calls ResetDevice(true), switches the boot mode to FLASH, then calls ResetDevice(); setting
	/// INIT makes the next ExecuteOperations bootload again.
	/// </summary>
	public void ResetDeviceToFlash()
	{

		USBControlPanel usb = new USBControlPanel();

		string port_name = port.Settings;
		port_name = port_name.Substring(0, port_name.IndexOf(','));
		usb.Port = port_name;

		usb.ResetDevice(true);
		usb.ChangeMode(USBControlPanel.BootMode.FLASH);
		usb.ResetDevice();
		this._status = OperationState.INIT;
	}




	/// <summary>
	/// Resets only if ResetDeviceAfterClose is set, then stops the watchdog and closes the packet
	/// layer.
	/// </summary>
	public void Close()
	{
		if(this._reset_after_close)
			this.ResetDeviceToFlash();

		this.timer1.Enabled = false;
		this.pkt.PKT_Close();
		base.Enabled = true;
	}

	/// <summary>
	/// Asks for a file when none is loaded and returns if none is chosen.
	/// </summary>
	public void ExecuteOperations()
	{
		if(this.write_data == null && !SelectFile())
			return;

		this.ping_retries = 0;
		// Any state other than INIT or IDLE is left as it is.
		if (this._status == FlashProgrammer.OperationState.INIT)
		{
			this._status = FlashProgrammer.OperationState.BOOTLOAD;
		}
		else if (_status == OperationState.IDLE)
		{
			this._status = OperationState.PING;
		}
		// The control stays disabled until FinishOperations enables it again.
		base.Enabled = false;
		this.timer1.Enabled = true;

		OperationTick();

	}

	/// <summary>
	/// Sets a sector bit when any write block's words [address, address+size-1] overlap that sector
	/// (the zero-size terminator block holds none).
	/// It stops early once all 10 bits (1023) are set.
	/// </summary>
	public void AutoSelectSectors()
	{
		if (this.write_data != null)
		{
			UInt16 value = 0;
			UInt16 mask = 1;
			foreach (FlashSector sector in flash_sectors)
			{
				foreach(HexDataBlock block in write_data.blocks)
				{
					if(block.size > 0 && sector.Overlap(block.address, block.address + block.size - 1))
					{
						value |= mask;
						break;
					}
				}
				if(value == (UInt16)PrgExtraOptions.EraseOption1.ALL_10_SECTORS)
					break;
				// The mask moves to the next sector's bit whether or not this sector matched.
				mask <<= 1;
			}
			SetEraseSectors(value);
		}
	}

	/// <summary>
	/// Walks the fixed order PING, ERASE, PROGRAM, VERIFY, READ, skipping unchecked steps, and ends
	/// in FINISHED after READ or from any other state. With only Verify checked (value 4), starting
	/// from PING it skips ERASE and PROGRAM and returns VERIFY.
	/// </summary>
	private OperationState NextOperation()
	{
		OperationState state = this._status;
		bool break_now = false;
		do
		{
			switch (state)
			{   
				case FlashProgrammer.OperationState.PING:
					state = OperationState.ERASE;
					break_now = (GetOperationSetting() & (int)OperationOptions.ERASE) != 0;

					break;
				case FlashProgrammer.OperationState.ERASE:
					state = OperationState.PROGRAM;
					break_now = (GetOperationSetting() & (int)OperationOptions.PROGRAM) != 0;
					break;
				case FlashProgrammer.OperationState.PROGRAM:
					state = OperationState.VERIFY;
					break_now = (GetOperationSetting() & (int)OperationOptions.VERIFY) != 0;
					break;
				case FlashProgrammer.OperationState.VERIFY:
					state = OperationState.READ;
					break_now = (GetOperationSetting() & (int)OperationOptions.READ) != 0;
					break;

				default:
					state = FlashProgrammer.OperationState.FINISHED;
					break_now = true;
					break;
			}
		} while (!break_now);

		return state;
	}


	/// <summary>
	/// Starts the step held in _status by sending its first message; later blocks are sent from
	/// ResponseHandler.
	/// </summary>
	private void OperationTick()
	{
		ResetTimer();
		switch(_status)
		{
			case FlashProgrammer.OperationState.INIT:
			case FlashProgrammer.OperationState.IDLE:
				progressStatus1.SetStatus(_status, "", 0);
				_status = OperationState.IDLE;
				break;
			case FlashProgrammer.OperationState.FINISHED:
			case FlashProgrammer.OperationState.FAILED:
				_status = OperationState.IDLE;
				break;

			// The flash API is bootloaded, and the run continues from BootLoadFinished.
			case FlashProgrammer.OperationState.BOOTLOAD:
				progressStatus1.SetStatus(_status, "Boot Loading ...", 0);
				CallBootLoad();
				break;
			case FlashProgrammer.OperationState.AUTOBAUD:
				progressStatus1.SetStatus(_status, "Auto baud ...", 0);
				AutoBaud.Autobaud(port, new AutoBaud.AutobaudResponse_Ptr(AutobaudResponse));
				break;
			case FlashProgrammer.OperationState.PING:
				progressStatus1.SetStatus(_status, "Pinging ...", 0);
				Ping();
				break;
			case FlashProgrammer.OperationState.ERASE:
				progressStatus1.SetStatus(_status, "Erasing ...", 0);
				Erase();
				break;
			case FlashProgrammer.OperationState.PROGRAM:
				progressStatus1.SetStatus(_status, "Programming ...", 0);
				// StartRead rewinds the buffer so that every pass starts at its first block; if
				// NextBlock returns null, no message is sent.
				write_data.StartRead();
				HexDataBlock next_block = write_data.NextBlock();
				if(next_block != null)
				{
					ProgramFlash(next_block.address, ConvertToFlashApiData(next_block));
				}
				break;
			case FlashProgrammer.OperationState.VERIFY:
				progressStatus1.SetStatus(_status, "Verifying ...", 0);
				write_data.StartRead();
				next_block = write_data.NextBlock();
				if(next_block != null)
				{
					VerifyFlash(next_block.address, ConvertToFlashApiData(next_block));
				}
				break;
			case FlashProgrammer.OperationState.READ:
				{
					progressStatus1.SetStatus(_status, "Reading ...", 0);
					read_data.StartRead();
					next_block = read_data.NextBlock();
					if(next_block != null)
					{
						ReadFlash(next_block.address, next_block.size);
					}
					break;
				}
				
		}
	}



	private void load_Click(object sender, System.EventArgs e)
	{
		this.SelectFile();
	}

	private void button1_Click(object sender, System.EventArgs e)
	{
		ExecuteOperations();

	}

	/// <summary>
	/// NewValue is the state about to be applied: row 0 (Erase) enables the sector group, and row 3
	/// (Read) enables the read panel.
	/// </summary>
	private void operationsListBox_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
	{
		if(e.Index == 0)
			 eraseSectorGB.Enabled = (e.NewValue ==  CheckState.Checked); 
		else if(e.Index == 3)
			this.ReadPanel.Enabled = ( e.NewValue ==  CheckState.Checked);
	}

	private void button2_Click(object sender, System.EventArgs e)
	{
		PreviewHexBlocks();
	}

	public void PreviewHexBlocks()
	{
		if (write_data != null)
		{
			write_data.ViewHexData("Write Buffer");
		}
	}

	/// <summary>
	/// Keeps the current path when the dialog is cancelled.
	/// </summary>
	private void changeFlashApiB_Click(object sender, System.EventArgs e)
	{
		OpenFileDialog openCOFF = new OpenFileDialog();
		openCOFF.FileName = DEFAULT_FLASH_API;
		openCOFF.Filter = this.openFileDialog1.Filter;
		if( openCOFF.ShowDialog() == DialogResult.OK )
		{
			DEFAULT_FLASH_API = openCOFF.FileName;
		}
	}

	/// <summary>
	/// Runs every 500 ms while enabled. A state change restarts the count; otherwise each tick
	/// without progress adds one, and the run fails once the elapsed seconds exceed the limit for
	/// the state.
	/// </summary>
	private void timer1_Tick(object sender, System.EventArgs e)
	{
		if (old_status != this._status)
		{
			this.timout_counter = 0;
			old_status = this._status;
		}
		else
		{
			// The limit is compared after integer division: for PING, 5 ticks give 2 (not over the
			// limit) and 6 ticks give 3, which fails at about 3 s.
			int timeout_sec = Int32.MaxValue;
			switch (this._status)
			{
				case OperationState.INIT:
				case OperationState.IDLE:
				case OperationState.FINISHED:
				case OperationState.FAILED:
					return;
				case OperationState.BOOTLOAD:
					timeout_sec = 10;
					break;
				case OperationState.AUTOBAUD:
				case OperationState.PING:
					timeout_sec = 2;
					break;
				case OperationState.ERASE:
					// The erase progress bar shows ticks/100 and drops back to 0 above 1; the 60 s
					// limit fails at tick 122.
					double prog_val = timout_counter / 100.0;
					if (prog_val > 1)
						prog_val = 0;
					progressStatus1.progress = prog_val;
					timeout_sec = 60;
					break;
				case OperationState.PROGRAM:
				case OperationState.VERIFY:
				case OperationState.READ:
					// Block progress is judged from write_data.read_index in all three states.
					if (old_index != write_data.read_index)
					{
						old_index = write_data.read_index;
						return;
					}
					else
					{
						timeout_sec = 2;
					}
					break;
			}
			this.timout_counter++;
			// Because replies reset the counter, the limit measures time since the last reply or
			// step start.
			if ((this.timout_counter * timer1.Interval / 1000) > timeout_sec)
			{
				FailedOperations(progressStatus1.status_string + " TIME OUT");
			}
		}
	}

	private void menuItem1_Click(object sender, System.EventArgs e)
	{
		SetEraseSectors((UInt16)PrgExtraOptions.EraseOption1.ALL_10_SECTORS);
	}

	private void menuItem2_Click(object sender, System.EventArgs e)
	{
		SetEraseSectors(0);
	}

	/// <summary>
	/// Auto-select is offered only while a write file is loaded.
	/// </summary>
	private void contextMenu1_Popup(object sender, System.EventArgs e)
	{
		bool enabled = true;
		if(write_data == null)
		{
			enabled = false;
		}
		autoSelect.Enabled = enabled; 
	}

	private void autoSelect_Click(object sender, System.EventArgs e)
	{
		AutoSelectFlashSectors = !AutoSelectFlashSectors;
		if (AutoSelectFlashSectors) AutoSelectSectors();
	}

	private void button5_Click(object sender, System.EventArgs e)
	{
		ReadBuffer_Clear();
	}

	/// <summary>
	/// The address is parsed as hex (a 0x prefix is accepted) and the size as decimal, for example
	/// "0x00000000" and "32". Text that is not a number throws FormatException.
	/// </summary>
	private void button4_Click(object sender, System.EventArgs e)
	{
		uint a = System.Convert.ToUInt32(this.rd_address_t.Text, 16);
		ushort s = System.Convert.ToUInt16(this.rd_size_t.Text);
		this.ReadBuffer_AddRAddress(a, s);
	}

	private void button3_Click(object sender, System.EventArgs e)
	{
		read_data.ViewHexData("Read Buffer");
	}

	/// <summary>
	/// After the first call, the same HexDataFile is kept and emptied, so objects returned by
	/// ReadBuffer_Get stay in use.
	/// </summary>
	public void ReadBuffer_Clear()
	{
		if(read_data == null)
			read_data = new HexDataFile();
		else
			read_data.blocks.Clear();
	}

	/// <summary>
	/// Writes format_value into every word of every read block.
	/// </summary>
	public void ReadBuffer_Format(ushort format_value)
	{
		foreach(HexDataBlock block in read_data.blocks)
		{
			for (int i = 0; i < block.size; i++)
			{
				block.data[i] = format_value;
			}
		}
	}

	public HexDataFile ReadBuffer_Get()
	{
		return (read_data);
	}
	/// <summary>
	/// Blocks are read in the order they are added.
	/// </summary>
	public HexDataBlock ReadBuffer_AddRAddress(uint address, ushort size)
	{
		HexDataBlock block = new HexDataBlock(size, address);
		read_data.blocks.Add(block);
		return block;
	}

	/// <summary>
	/// Stores the string as one word per character followed by a 0 word; "AB" becomes 0x41, 0x42,
	/// 0. Requires write_data to be loaded.
	/// </summary>
	public void UpdateData(uint address, string data)
	{
		HexDataBlock block = write_data.AtAddress(address);
		
		// The data array is replaced only when the size changes; otherwise it is overwritten in
		// place.
		ushort size = (ushort)(data.Length + 1);
		if(block == null)
		{
			block = new HexDataBlock(size, address); 
			// A new block is placed first in write_data.blocks, so it is programmed before the
			// file's blocks.
			write_data.blocks.Insert(0, block);
		}
		if(block.size != size)
		{
			block.size = size;
			block.data = new ushort[size];
		}
			

		for (int i = 0; i < data.Length; i++)
		{
			block.data[i] = (ushort)data[i];
		}
		block.data[size - 1] = 0;
		if (AutoSelectFlashSectors) AutoSelectSectors();
	}


	private void eraseSectorListBox_SelectedIndexChanged(object sender, EventArgs e)
	{

	}

	private void progressStatus1_Load(object sender, EventArgs e)
	{

	}

	private void eraseSectorGB_Enter(object sender, EventArgs e)
	{

	}


	}
}

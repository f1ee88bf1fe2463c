/*
 * Main window of a serial-link device tool. At startup it picks a port and creates one
 * Communication.RS232 object, comm. Connecting opens that port and builds a
 * ServoTools.DeviceParamManager, sv_dpm, which simulation mode can also create without a port.
 * updateTimer fires every 10 ms and drains sv_dpm's pending responses into the page list, status
 * bar and message boxes. It also decides when the session counts as connected and when the current
 * page refreshes. The DeviceConnected and WorkOffline properties switch menus and panels, and the
 * enabled state of disconnectB doubles as the connection flag. Page loading runs through indexCB,
 * current_page and two timing counters that this form keeps.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

using Communication;
using Utilities;
using System.Threading;
using System.IO;
using ObjectUserControl;
using AxMSCommLib;


namespace ZalneTro
{
	/// <summary>
	/// Holds one comm link for the whole run and at most one device manager at a time. The device
	/// manager is dropped whenever DeviceConnected is set false.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
		{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem connectB;
		private System.Windows.Forms.MenuItem disconnectB;
		private System.Windows.Forms.MenuItem driveB;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem viewCommStatistics;
		private System.Windows.Forms.MenuItem testConnectionB;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem simulateB;
		private System.Windows.Forms.MenuItem connectionSetupB;
		private System.Windows.Forms.MenuItem viewCommLog;
		private System.Windows.Forms.Label saveChangesPleaseWaitT;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel LogPanel;
		private System.Windows.Forms.Panel controlButtonPanel;
		private System.Windows.Forms.Panel objectControlPanel2;
		private System.Windows.Forms.Panel objectOnlineOnlyControlPanel;
		private System.Windows.Forms.Panel deviceParamPanel;
		private System.Windows.Forms.Panel objectPanel;
		private System.Windows.Forms.Panel objectControlPanel;
		private System.Windows.Forms.Button ReloadB;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button cancelSaveChangesB;
		private System.Windows.Forms.Timer updateTimer;
		private System.Windows.Forms.Timer updateTestPointsTimer;
		private System.Windows.Forms.StatusBarPanel drive_status_BP;
		private System.Windows.Forms.StatusBarPanel comm_status_BP;
		private System.Windows.Forms.ComboBox indexCB;
		private System.Windows.Forms.ComboBox updateTimerCB;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.TabControl tabControl;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Created by DefaultConnection or menuItem11_Click and never set back to null here. The
		/// port is opened and closed only through its port_open property, and each of those writes
		/// is guarded by a read of the same flag.
		/// </summary>
		private Communication.CommInterface comm = null;
		private System.Windows.Forms.StatusBarPanel drive_info_BP;

		/// <summary>
		/// Milliseconds of tick time since the object list was last hidden. The value -1 is a
		/// marker meaning the page fetch has finished.
		/// </summary>
		private int object_visibility_counter = 0;
		/// <summary>
		/// Null while disconnected. connectB_Click replaces it for each session, and the
		/// WorkOffline setter creates one for simulation. The error log view gets a reference too,
		/// but only when a live connection is made.
		/// </summary>
		private ServoTools.DeviceParamManager sv_dpm = null;
		private System.Windows.Forms.ContextMenu testPointContextMenu;
		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// Auto-refresh period in milliseconds, where 0 turns refresh off.
		/// update_page_timer_counter gathers tick time toward it.
		/// </summary>
		private int update_page_timer_interval = 0;
		private int update_page_timer_counter = 0;
		private System.Windows.Forms.Splitter splitter1;
		private Utilities.LogUserControl logUC;
		private System.Windows.Forms.TabPage tabPage1_ControlPanel;
		private ObjectUserControl.ObjectListUC objectListControl;
		/// <summary>
		/// Name of the page on show. Setting it to null makes the next indexCB selection count as a
		/// change and reload the page.
		/// </summary>
		private string current_page = null;
		/// <summary>
		/// Comma-separated port string with the port name as its first field. AutoDetectPort
		/// replaces only that field, and DefaultConnection copies the whole string into
		/// comm.Settings.
		/// </summary>
		private string default_rs232_setting = "COM4,115200,n,8,1";
		private System.Drawing.Printing.PrintDocument printDocument1;
		private System.Windows.Forms.PrintDialog printDialog1;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.TabPage tabPage3_ErrorLog;
		private ServoTools.ErrorLogView errorLogView1;
		private System.Windows.Forms.MenuItem driveInfoB;
		private System.Windows.Forms.MenuItem deviceProgrammerB;
		private System.Windows.Forms.MenuItem menuItem7;
		private AxMSCommLib.AxMSComm axMSComm1;

        public MainForm()
        {
            InitializeComponent();

            // The log must exist before AutoDetectPort runs, because DefaultConnection sets
            // DeviceConnected to false, and that writes to this log.
            ServoTools.DeviceParamManager.log = new SimpleLog(LogPriority.VERBOSE, logUC, true, true, true);

            // Setting index 3 raises updateTimerCB_SelectedIndexChanged, which gives a 500 ms
            // auto-reload while the Device Manager tab is selected.
            updateTimerCB.SelectedIndex = 3;
            // InitializeComponent sets this to null, so it must be assigned afterwards.
            objectListControl.test_point_context_menu = this.testPointContextMenu;
            // Passing false makes detection non-verbose at startup. AutoDetectPort always ends in
            // DefaultConnection, so comm exists, Connect is enabled and updateTimer is running
            // before the form is shown.
            AutoDetectPort(false);
        }
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
			{
			if( disposing )
				{
				// The two timers and the tooltip were created with this container, so disposing it
				// also stops the timers.
				if (components != null) 
					{
					components.Dispose();
					}
				}
			base.Dispose( disposing );
			}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.simulateB = new System.Windows.Forms.MenuItem();
			this.connectionSetupB = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.connectB = new System.Windows.Forms.MenuItem();
			this.testConnectionB = new System.Windows.Forms.MenuItem();
			this.disconnectB = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.viewCommStatistics = new System.Windows.Forms.MenuItem();
			this.viewCommLog = new System.Windows.Forms.MenuItem();
			this.driveB = new System.Windows.Forms.MenuItem();
			this.driveInfoB = new System.Windows.Forms.MenuItem();
			this.deviceProgrammerB = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.updateTimer = new System.Windows.Forms.Timer(this.components);
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.drive_info_BP = new System.Windows.Forms.StatusBarPanel();
			this.drive_status_BP = new System.Windows.Forms.StatusBarPanel();
			this.comm_status_BP = new System.Windows.Forms.StatusBarPanel();
			this.deviceParamPanel = new System.Windows.Forms.Panel();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPage1_ControlPanel = new System.Windows.Forms.TabPage();
			this.objectControlPanel = new System.Windows.Forms.Panel();
			this.objectPanel = new System.Windows.Forms.Panel();
			this.objectListControl = new ObjectUserControl.ObjectListUC();
			this.controlButtonPanel = new System.Windows.Forms.Panel();
			this.objectControlPanel2 = new System.Windows.Forms.Panel();
			this.indexCB = new System.Windows.Forms.ComboBox();
			this.objectOnlineOnlyControlPanel = new System.Windows.Forms.Panel();
			this.updateTimerCB = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.ReloadB = new System.Windows.Forms.Button();
			this.saveChangesPleaseWaitT = new System.Windows.Forms.Label();
			this.button2 = new System.Windows.Forms.Button();
			this.cancelSaveChangesB = new System.Windows.Forms.Button();
			this.tabPage3_ErrorLog = new System.Windows.Forms.TabPage();
			this.errorLogView1 = new ServoTools.ErrorLogView();
			this.axMSComm1 = new AxMSCommLib.AxMSComm();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.testPointContextMenu = new System.Windows.Forms.ContextMenu();
			this.updateTestPointsTimer = new System.Windows.Forms.Timer(this.components);
			this.LogPanel = new System.Windows.Forms.Panel();
			this.logUC = new Utilities.LogUserControl();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.printDocument1 = new System.Drawing.Printing.PrintDocument();
			this.printDialog1 = new System.Windows.Forms.PrintDialog();
			((System.ComponentModel.ISupportInitialize)(this.drive_info_BP)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.drive_status_BP)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.comm_status_BP)).BeginInit();
			this.deviceParamPanel.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.tabPage1_ControlPanel.SuspendLayout();
			this.objectControlPanel.SuspendLayout();
			this.objectPanel.SuspendLayout();
			this.objectControlPanel2.SuspendLayout();
			this.objectOnlineOnlyControlPanel.SuspendLayout();
			this.tabPage3_ErrorLog.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.axMSComm1)).BeginInit();
			this.LogPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
					this.menuItem1,
					this.menuItem3,
					this.driveB});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
					this.menuItem10,
					this.menuItem8,
					this.menuItem5,
					this.menuItem2});
			this.menuItem1.Text = "&File";
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 0;
			this.menuItem10.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuItem10.Text = "&Open from File";
			this.menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 1;
			this.menuItem8.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuItem8.Text = "&Save to File";
			this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 2;
			this.menuItem5.Text = "-";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 3;
			this.menuItem2.Shortcut = System.Windows.Forms.Shortcut.AltF4;
			this.menuItem2.Text = "E&xit";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
					this.simulateB,
					this.connectionSetupB,
					this.menuItem9,
					this.connectB,
					this.testConnectionB,
					this.disconnectB,
					this.menuItem4,
					this.viewCommStatistics,
					this.viewCommLog});
			this.menuItem3.Text = "&Communication";
			// 
			// simulateB
			// 
			this.simulateB.Index = 0;
			this.simulateB.Text = "Simulate (OFFLINE)";
			this.simulateB.Click += new System.EventHandler(this.simulateB_Click);
			// 
			// connectionSetupB
			// 
			this.connectionSetupB.Index = 1;
			this.connectionSetupB.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.menuItem11});
			this.connectionSetupB.Text = "Connection &Setup";
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 0;
			this.menuItem11.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem14,
																					   this.menuItem15});
			this.menuItem11.Text = "USB/RS232";
			this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
			// 
			// menuItem14
			// 
			this.menuItem14.Index = 0;
			this.menuItem14.Text = "&Auto Detect";
			this.menuItem14.Click += new System.EventHandler(this.menuItem14_Click);
			// 
			// menuItem15
			// 
			this.menuItem15.Index = 1;
			this.menuItem15.Text = "&Manual Set";
			this.menuItem15.Click += new System.EventHandler(this.menuItem11_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 2;
			this.menuItem9.Text = "-";
			// 
			// connectB
			// 
			this.connectB.Enabled = false;
			this.connectB.Index = 3;
			this.connectB.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.connectB.Text = "&Connect to Device";
			this.connectB.Click += new System.EventHandler(this.connectB_Click);
			// 
			// testConnectionB
			// 
			this.testConnectionB.Enabled = false;
			this.testConnectionB.Index = 4;
			this.testConnectionB.Text = "&Test Connection";
			this.testConnectionB.Click += new System.EventHandler(this.testConnectionB_Click);
			// 
			// disconnectB
			// 
			this.disconnectB.Enabled = false;
			this.disconnectB.Index = 5;
			this.disconnectB.Shortcut = System.Windows.Forms.Shortcut.F6;
			this.disconnectB.Text = "&Disconnect";
			this.disconnectB.Click += new System.EventHandler(this.disconnectB_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 6;
			this.menuItem4.Text = "-";
			// 
			// viewCommStatistics
			// 
			this.viewCommStatistics.Enabled = false;
			this.viewCommStatistics.Index = 7;
			this.viewCommStatistics.Shortcut = System.Windows.Forms.Shortcut.F10;
			this.viewCommStatistics.Text = "&View Communication Statistics";
			this.viewCommStatistics.Click += new System.EventHandler(this.viewCommStatistics_Click);
			// 
			// viewCommLog
			// 
			this.viewCommLog.Index = 8;
			this.viewCommLog.Shortcut = System.Windows.Forms.Shortcut.F11;
			this.viewCommLog.Text = "View Communication &Log";
			this.viewCommLog.Click += new System.EventHandler(this.viewCommLog_Click);
			// 
			// driveB
			// 
			this.driveB.Index = 2;
			this.driveB.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.driveInfoB,
																				   this.deviceProgrammerB,
																				   this.menuItem7});
			this.driveB.Text = "&Drive";
			// 
			// driveInfoB
			// 
			this.driveInfoB.Index = 0;
			this.driveInfoB.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
			this.driveInfoB.Text = "Drive &Info";
			this.driveInfoB.Click += new System.EventHandler(this.driveInfoB_Click);
			// 
			// deviceProgrammerB
			// 
			this.deviceProgrammerB.Index = 1;
			this.deviceProgrammerB.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftF5;
			this.deviceProgrammerB.Text = "Device &Programmer";
			this.deviceProgrammerB.Click += new System.EventHandler(this.deviceProgrammerB_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 2;
			this.menuItem7.Shortcut = System.Windows.Forms.Shortcut.CtrlF1;
			this.menuItem7.Text = "&About";
			this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
			// 
			// updateTimer
			// 
			this.updateTimer.Interval = 10;
			this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 704);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.drive_info_BP,
																						 this.drive_status_BP,
																						 this.comm_status_BP});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(1082, 23);
			this.statusBar.TabIndex = 0;
			// 
			// drive_info_BP
			// 
			this.drive_info_BP.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.drive_info_BP.Text = "No Device Connected";
			this.drive_info_BP.Width = 866;
			// 
			// drive_status_BP
			// 
			this.drive_status_BP.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
			this.drive_status_BP.Text = "READY";
			// 
			// comm_status_BP
			// 
			this.comm_status_BP.Text = "Disconnected";
			// 
			// deviceParamPanel
			// 
			this.deviceParamPanel.Controls.Add(this.tabControl);
			this.deviceParamPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.deviceParamPanel.Location = new System.Drawing.Point(0, 0);
			this.deviceParamPanel.Name = "deviceParamPanel";
			this.deviceParamPanel.Size = new System.Drawing.Size(1082, 649);
			this.deviceParamPanel.TabIndex = 1;
			this.deviceParamPanel.Visible = false;
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabPage1_ControlPanel);
			this.tabControl.Controls.Add(this.tabPage3_ErrorLog);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(1082, 649);
			this.tabControl.TabIndex = 6;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_TabIndexChanged);
			// 
			// tabPage1_ControlPanel
			// 
			this.tabPage1_ControlPanel.Controls.Add(this.objectControlPanel);
			this.tabPage1_ControlPanel.Location = new System.Drawing.Point(4, 25);
			this.tabPage1_ControlPanel.Name = "tabPage1_ControlPanel";
			this.tabPage1_ControlPanel.Size = new System.Drawing.Size(1074, 620);
			this.tabPage1_ControlPanel.TabIndex = 0;
			this.tabPage1_ControlPanel.Text = "Device Manager";
			// 
			// objectControlPanel
			// 
			this.objectControlPanel.Controls.Add(this.objectPanel);
			this.objectControlPanel.Controls.Add(this.objectControlPanel2);
			this.objectControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.objectControlPanel.Location = new System.Drawing.Point(0, 0);
			this.objectControlPanel.Name = "objectControlPanel";
			this.objectControlPanel.Size = new System.Drawing.Size(1074, 620);
			this.objectControlPanel.TabIndex = 5;
			// 
			// objectPanel
			// 
			this.objectPanel.Controls.Add(this.objectListControl);
			this.objectPanel.Controls.Add(this.controlButtonPanel);
			this.objectPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.objectPanel.Location = new System.Drawing.Point(0, 96);
			this.objectPanel.Name = "objectPanel";
			this.objectPanel.Size = new System.Drawing.Size(1074, 524);
			this.objectPanel.TabIndex = 5;
			// 
			// objectListControl
			// 
			this.objectListControl.AutoScroll = true;
			this.objectListControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.objectListControl.Location = new System.Drawing.Point(0, 0);
			this.objectListControl.Name = "objectListControl";
			this.objectListControl.ObjectsVisibility = false;
			this.objectListControl.PageNameText = "Page";
			this.objectListControl.Size = new System.Drawing.Size(1066, 524);
			this.objectListControl.TabIndex = 1;
			this.objectListControl.test_point_context_menu = null;
			this.objectListControl.Load += new System.EventHandler(this.objectListControl_Load);
			// 
			// controlButtonPanel
			// 
			this.controlButtonPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.controlButtonPanel.Location = new System.Drawing.Point(1066, 0);
			this.controlButtonPanel.Name = "controlButtonPanel";
			this.controlButtonPanel.Size = new System.Drawing.Size(8, 524);
			this.controlButtonPanel.TabIndex = 0;
			// 
			// objectControlPanel2
			// 
			this.objectControlPanel2.Controls.Add(this.indexCB);
			this.objectControlPanel2.Controls.Add(this.objectOnlineOnlyControlPanel);
			this.objectControlPanel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.objectControlPanel2.Location = new System.Drawing.Point(0, 0);
			this.objectControlPanel2.Name = "objectControlPanel2";
			this.objectControlPanel2.Size = new System.Drawing.Size(1074, 96);
			this.objectControlPanel2.TabIndex = 4;
			// 
			// indexCB
			// 
			this.indexCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.indexCB.Location = new System.Drawing.Point(144, 18);
			this.indexCB.Name = "indexCB";
			this.indexCB.Size = new System.Drawing.Size(144, 24);
			this.indexCB.TabIndex = 2;
			this.indexCB.SelectedIndexChanged += new System.EventHandler(this.indexCB_SelectedIndexChanged);
			// 
			// objectOnlineOnlyControlPanel
			// 
			this.objectOnlineOnlyControlPanel.Controls.Add(this.updateTimerCB);
			this.objectOnlineOnlyControlPanel.Controls.Add(this.label2);
			this.objectOnlineOnlyControlPanel.Controls.Add(this.label1);
			this.objectOnlineOnlyControlPanel.Controls.Add(this.button1);
			this.objectOnlineOnlyControlPanel.Controls.Add(this.ReloadB);
			this.objectOnlineOnlyControlPanel.Controls.Add(this.saveChangesPleaseWaitT);
			this.objectOnlineOnlyControlPanel.Controls.Add(this.button2);
			this.objectOnlineOnlyControlPanel.Controls.Add(this.cancelSaveChangesB);
			this.objectOnlineOnlyControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.objectOnlineOnlyControlPanel.Location = new System.Drawing.Point(0, 0);
			this.objectOnlineOnlyControlPanel.Name = "objectOnlineOnlyControlPanel";
			this.objectOnlineOnlyControlPanel.Size = new System.Drawing.Size(1074, 96);
			this.objectOnlineOnlyControlPanel.TabIndex = 13;
			// 
			// updateTimerCB
			// 
			this.updateTimerCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.updateTimerCB.Items.AddRange(new object[] {
															   "Only Once",
															   "100 milliSeconds",
															   "200 milliSeconds",
															   "500 milliSeconds",
															   "1 Seconds"});
			this.updateTimerCB.Location = new System.Drawing.Point(144, 63);
			this.updateTimerCB.Name = "updateTimerCB";
			this.updateTimerCB.Size = new System.Drawing.Size(144, 24);
			this.updateTimerCB.TabIndex = 6;
			this.updateTimerCB.SelectedIndexChanged += new System.EventHandler(this.updateTimerCB_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(38, 63);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 24);
			this.label2.TabIndex = 7;
			this.label2.Text = "Update time:";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(77, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 24);
			this.label1.TabIndex = 1;
			this.label1.Text = "Page:";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(326, 46);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(120, 26);
			this.button1.TabIndex = 0;
			this.button1.Text = "&Update Changes";
			this.toolTip1.SetToolTip(this.button1, "Update the changes on the device");
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// ReloadB
			// 
			this.ReloadB.Location = new System.Drawing.Point(470, 46);
			this.ReloadB.Name = "ReloadB";
			this.ReloadB.Size = new System.Drawing.Size(120, 26);
			this.ReloadB.TabIndex = 2;
			this.ReloadB.Text = "R&eload";
			this.toolTip1.SetToolTip(this.ReloadB, "Ignore Changes and Reload from the device");
			this.ReloadB.Click += new System.EventHandler(this.ReloadB_Click);
			// 
			// saveChangesPleaseWaitT
			// 
			this.saveChangesPleaseWaitT.ForeColor = System.Drawing.Color.Red;
			this.saveChangesPleaseWaitT.Location = new System.Drawing.Point(634, 28);
			this.saveChangesPleaseWaitT.Name = "saveChangesPleaseWaitT";
			this.saveChangesPleaseWaitT.Size = new System.Drawing.Size(87, 48);
			this.saveChangesPleaseWaitT.TabIndex = 5;
			this.saveChangesPleaseWaitT.Text = "Please WAIT for changes to be saved";
			this.saveChangesPleaseWaitT.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.saveChangesPleaseWaitT.Visible = false;
			this.saveChangesPleaseWaitT.Click += new System.EventHandler(this.saveChangesPleaseWaitT_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(614, 46);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(120, 26);
			this.button2.TabIndex = 1;
			this.button2.Text = "&Save Changes";
			this.toolTip1.SetToolTip(this.button2, "Save changes on the device flash");
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// cancelSaveChangesB
			// 
			this.cancelSaveChangesB.Location = new System.Drawing.Point(758, 46);
			this.cancelSaveChangesB.Name = "cancelSaveChangesB";
			this.cancelSaveChangesB.Size = new System.Drawing.Size(120, 34);
			this.cancelSaveChangesB.TabIndex = 4;
			this.cancelSaveChangesB.Text = "Assume &Save Complete";
			this.toolTip1.SetToolTip(this.cancelSaveChangesB, "Assume Save changes on the device flash is over");
			this.cancelSaveChangesB.Visible = false;
			this.cancelSaveChangesB.Click += new System.EventHandler(this.CancelSaveChanges_Click);
			// 
			// tabPage3_ErrorLog
			// 
			this.tabPage3_ErrorLog.Controls.Add(this.errorLogView1);
			this.tabPage3_ErrorLog.Location = new System.Drawing.Point(4, 25);
			this.tabPage3_ErrorLog.Name = "tabPage3_ErrorLog";
			this.tabPage3_ErrorLog.Size = new System.Drawing.Size(1074, 620);
			this.tabPage3_ErrorLog.TabIndex = 2;
			this.tabPage3_ErrorLog.Text = "Error Log View";
			// 
			// errorLogView1
			// 
			this.errorLogView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.errorLogView1.Downloading = false;
			this.errorLogView1.Location = new System.Drawing.Point(0, 0);
			this.errorLogView1.Name = "errorLogView1";
			this.errorLogView1.Size = new System.Drawing.Size(1074, 620);
			this.errorLogView1.TabIndex = 0;
			// 
			// axMSComm1
			// 
			this.axMSComm1.ContainingControl = this;
			this.axMSComm1.Enabled = true;
			this.axMSComm1.Location = new System.Drawing.Point(0, 0);
			this.axMSComm1.Name = "axMSComm1";
			this.axMSComm1.TabIndex = 0;
			// 
			// LogPanel
			// 
			this.LogPanel.Controls.Add(this.logUC);
			this.LogPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.LogPanel.Location = new System.Drawing.Point(0, 654);
			this.LogPanel.Name = "LogPanel";
			this.LogPanel.Size = new System.Drawing.Size(1082, 50);
			this.LogPanel.TabIndex = 7;
			// 
			// logUC
			// 
			this.logUC.Dock = System.Windows.Forms.DockStyle.Fill;
			this.logUC.Location = new System.Drawing.Point(0, 0);
			this.logUC.max_length = 3000;
			this.logUC.Name = "logUC";
			this.logUC.Size = new System.Drawing.Size(1082, 50);
			this.logUC.TabIndex = 0;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(0, 649);
			this.splitter1.Name = "splitter1";
			this.splitter1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.splitter1.Size = new System.Drawing.Size(1082, 5);
			this.splitter1.TabIndex = 8;
			this.splitter1.TabStop = false;
			// 
			// printDocument1
			// 
			this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
			// 
			// printDialog1
			// 
			this.printDialog1.Document = this.printDocument1;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(1082, 727);
			this.Controls.Add(this.deviceParamPanel);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.LogPanel);
			this.Controls.Add(this.statusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.MinimumSize = new System.Drawing.Size(800, 600);
			this.Name = "MainForm";
			this.Text = "DSP Tool";
			this.Load += new System.EventHandler(this.MainForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.drive_info_BP)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.drive_status_BP)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.comm_status_BP)).EndInit();
			this.deviceParamPanel.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.tabPage1_ControlPanel.ResumeLayout(false);
			this.objectControlPanel.ResumeLayout(false);
			this.objectPanel.ResumeLayout(false);
			this.objectControlPanel2.ResumeLayout(false);
			this.objectOnlineOnlyControlPanel.ResumeLayout(false);
			this.tabPage3_ErrorLog.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.axMSComm1)).EndInit();
			this.LogPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// MSComm is an ActiveX control and needs a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Application.Run blocks until the form closes, and menuItem2_Click ends it through
			// Close.
			Application.Run(new MainForm());
		}

		
		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			// Shown modally, so the form and its timer ticks wait until the about box is closed.
			AboutSV	dlg = new AboutSV();
			dlg.ShowDialog();
		}

		/// <summary>
		/// Also handles Manual Set. An existing comm keeps its settings. Any current session is
		/// closed before the user can connect again.
		/// </summary>
		private void menuItem11_Click(object sender, System.EventArgs e)
		{
			// Reached from both the USB/RS232 item and Manual Set. Only the first call builds comm
			// with the default string.
			if (comm == null)
			{
				comm = new Communication.RS232();
				comm.Settings = this.default_rs232_setting;
			}
			comm.PropertyConfigDialog(false);

			connectB.Enabled = true;			
			// Clears any live or simulated session before the new settings can be used. It also
			// re-enables Connect and Connection Setup.
			DeviceConnected = false;
			updateTimer.Enabled = true;
		}

		private void disconnectB_Click(object sender, System.EventArgs e)
		{
			// The DeviceConnected setter does all the work: it disconnects and drops the manager,
			// closes the port, clears the list and resets the menus.
			DeviceConnected = false;
		}

		private void updateTimer_Tick(object sender, System.EventArgs e)
		{
			// The timer stays off while this tick runs, because the message boxes below pump
			// messages and would otherwise let further ticks re-enter. The catch never rethrows,
			// so the timer is always switched back on at the end.
			updateTimer.Enabled = false;
            try
            {
                if (sv_dpm != null)
                {
                    // Set inside the loop but acted on after it. This way the page combo is
                    // selected once per tick, however many SEND_INDEX responses came in.
                    bool page_list_changed = false;
                    ServoTools.ResponseUpdateFlag response;
                    // Keeps taking pending responses until the manager returns null. Everything
                    // queued since the last tick is handled in this one tick, in the order the
                    // manager gives it.
                    while ((response = sv_dpm.GetFirst_NonUpdatedResponse()) != null)
                    {
                        switch (response.command)
                        {
                            case CommandType.PING:
                                // For PING responses, the index carries the outcome. -10 means the
                                // link was lost, -1 means no connection, -2 means objects are
                                // missing, -3 means pages are missing, and any other value is a
                                // normal reply.
                                if (response.index == -10)
                                {
                                    MessageBox.Show("The communication is lost! \r\nDevice is going to be disconnected!", "WARNING!");
                                }
                                else if (response.index == -1)
                                {
                                    MessageBox.Show("No Connection Can be Established!", "WARNING!");
                                }
                                else if (response.index == -2)
                                {
                                    string unhandled_objs = "";
                                    // Each missing object appears on its own indented line as
                                    // page/name.
                                    foreach (PredefinedObject po in sv_dpm.predefined_configuration_objects.UnhandledObjects())
                                    {
                                        unhandled_objs += "\r\n   " + po.object_page + "/" + po.object_name;
                                    }
                                    MessageBox.Show("Some of the objects could not be retrived as expected!\r\nExpetced Objects which do not exist:" + unhandled_objs, "WARNING!");
                                }
                                else if (response.index == -3)
                                {
                                    string unhandled_pages = "";
                                    // The message lists every key of ExpectedPages, which is all
                                    // the page names the predefined objects expect.
                                    foreach (string page in sv_dpm.predefined_configuration_objects.ExpectedPages().Keys)
                                    {
                                        unhandled_pages += "\r\n   " + page;
                                    }
                                    MessageBox.Show("Some of the pages for predefined objects could not be retrived as expected!\r\nExpetced Pages:" + unhandled_pages, "WARNING!");
                                }
                                else
                                {
                                    // A normal ping reply puts the manager's ping_msg_body text
                                    // into the wide status panel.
                                    drive_info_BP.Text = sv_dpm.ping_msg_body;
                                }
                                break;
                            case CommandType.SEND_INDEX:
                                // The combo is rebuilt in the order Sorted_SV_Pages returns.
                                // Selecting a page happens after the loop, through
                                // page_list_changed.
                                indexCB.Items.Clear();
                                foreach (SV_Page page in sv_dpm.Sorted_SV_Pages())
                                {
                                    indexCB.Items.Add(page.page_name);
                                }
                                page_list_changed = true;
                                break;

                            case CommandType.SERIAL_TEST:
                                string serial_status;
                                // The index carries the test result. 0 means passed, 1 means the
                                // frame came back with different text, and any other value means
                                // no answer.
                                if (response.index == 0)
                                {
                                    serial_status = "The SerialTest passed.";
                                }
                                else if (response.index == 1)
                                {
                                    serial_status = "The SerialTest failed!\r\nThe frame was detected but the string was not the same.";
                                }
                                else
                                {
                                    serial_status = "The SerialTest was not answered back!\r\nCheck the connection";
                                }
                                MessageBox.Show(serial_status, "Serial Test Status");
                                break;

                            case CommandType.SEND_OBJECT:
                                // Objects arriving for a page other than the one shown are
                                // consumed and not displayed.
                                if (sv_dpm.ObjectInPage((ushort)response.index, this.current_page))
                                {
                                    // The response index is the key into sv_objects. The object is
                                    // passed by reference to the list control.
                                    SV_Object obj = (SV_Object)sv_dpm.sv_objects[(ushort)response.index];
                                    objectListControl.AddObject(ref obj);
                                }
                                break;

                            case CommandType.UPDATE_OBJECT:
                                // Value updates that arrive while another tab is selected are
                                // consumed and dropped.
                                if (tabControl.SelectedTab == tabPage1_ControlPanel)
                                {
                                    ObjectUserControl.SV_Object obj = (ObjectUserControl.SV_Object)sv_dpm.sv_objects[(ushort)response.index];
                                    // A flag of -1 means the device returned a wrong value, and 2
                                    // means the value changed. Anything else counts as a plain
                                    // read.
                                    if (response.flag == -1)
                                    {
                                        MessageBox.Show("The device did not return the correct updated value for " + obj.object_name + "!", "Warning!");
                                        objectListControl.UpdateObject(ref obj, ObjectUserControl.SV_ObjectStatus.ERROR);
                                    }
                                    else if (response.flag == 2)
                                    {
                                        objectListControl.UpdateObject(ref obj, ObjectUserControl.SV_ObjectStatus.CHANGED);
                                    }
                                    else
                                    {
                                        objectListControl.UpdateObject(ref obj, ObjectUserControl.SV_ObjectStatus.READ);
                                    }
                                }
                                break;

                            case CommandType.SAVE_CHANGES:
                                // A finished save restores the buttons the same way as the manual
                                // "Assume Save Complete" button.
                                CancelSaveChanges_Click(null, null);
                                // Only this branch puts the status back to READY after
                                // button2_Click set it to BUSY.
                                drive_status_BP.Text = "READY";
                                break;

                            case CommandType.ERASE_EEPROM:
                                // Tells the error log view that the erase it asked for has
                                // finished.
                                errorLogView1.FormatComplete();
                                break;

                        }

                    }

                    if (page_list_changed)
                    {
                        // Clearing current_page first makes indexCB_SelectedIndexChanged see a
                        // change, so the page reloads even when the first name is the same as
                        // before.
                        current_page = null;
                        indexCB.SelectedIndex = 0;
                    }

                    //device is sensed to be offline
                    if (sv_dpm.LostConnection())
                    {
                        // The setter runs before the message box, so the manager is already
                        // dropped and the menus reset while the warning is on screen.
                        this.DeviceConnected = false;
                        MessageBox.Show("Device is disconnected!", "WARNING!");
                    }
                    //the drive has established link with us
                    else if (sv_dpm.IsConnected())
                    {
                        // driveInfoB is enabled while connected, and also in offline mode. So this
                        // switches to connected only once per session and never while offline.
                        if (!driveInfoB.Enabled)
                        {
                            this.DeviceConnected = true;
                        }
                        if (update_page_timer_interval > 0)
                        {
                            // The counter grows by updateTimer.Interval on each tick. With 500 and
                            // the 10 ms interval, it must reach 510, so the reload runs on every
                            // 52nd tick.
                            if (update_page_timer_counter > update_page_timer_interval)
                            {
                                update_page_timer_counter = 0;
                                // Requests the current page again without clearing or hiding the
                                // list. The counter was reset just before, so the next period
                                // starts from zero.
                                ReloadChangesInPage();
                            }
                            else
                            {
                                update_page_timer_counter += updateTimer.Interval;
                            }
                        }
                    }
                    if (objectListControl.ObjectsVisibility == false)
                    {
                        // A value of -1 comes from _ReloadTheWholepage_Phase2 once the page fetch
                        // is done, and it shows the list on the next tick. Otherwise the list
                        // appears after about 2000 ms of tick time.
                        if (object_visibility_counter > 2000 || object_visibility_counter < 0)
                        {
                            EnableObjectsVisibility();
                        }
                        object_visibility_counter += updateTimer.Interval;
                    }

                }
                else
                {
                    // With no manager, the two status panels are reset on every tick.
                    comm_status_BP.Text = "Disconnected";
                    drive_info_BP.Text = "No Drive Connected";

                }
            }
            catch (Exception ex)
            {
                // Errors from any branch are only written to the log as warnings and never shown
                // to the user.
                ServoTools.DeviceParamManager.log.warn(ex.ToString());
            }
			updateTimer.Enabled = true;
		}

		/// <summary>
		/// The getter reads the Simulate check mark, and the setter does not change it. Callers
		/// such as simulateB_Click and menuItem10_Click set the check first.
		/// </summary>
		bool WorkOffline
		{
			get
			{
				return simulateB.Checked;
			}
			set
			{
				tabPage3_ErrorLog.Visible = !value;
				objectOnlineOnlyControlPanel.Visible = !value;

				connectionSetupB.Enabled = !value;
				connectB.Enabled = !value;
				controlButtonPanel.Enabled = !value;
				disconnectB.Enabled = !value;
				// Drive Info is the only item switched the other way round. It stays usable in
				// simulation so the offline data can be viewed.
				driveInfoB.Enabled = value;
				viewCommStatistics.Enabled = !value;
				viewCommLog.Enabled = !value;
				testConnectionB.Enabled = !value;

				// Test point menus are removed in simulation and restored when going back online.
				objectListControl.test_point_context_menu =	(value)?null:this.testPointContextMenu;
				// When going online, DeviceConnected below hides the panel again until a link is
				// made.
				deviceParamPanel.Visible = value;

				if (value)
				{
					comm_status_BP.Text = "Offline";
					// comm must be non-null here. The constructor always creates it.
					if (comm.port_open)
					{
						comm.port_open = false;
					}

					// A manager that already exists, even one from a live session, is kept and
					// switched to offline rather than replaced.
					if (sv_dpm == null)
					{
						sv_dpm = new ServoTools.DeviceParamManager();
					}

					sv_dpm.WorkOffline = true;


				}
				else
				{
					comm_status_BP.Text = "Online";
					// Going back online drops the offline manager through the DeviceConnected
					// setter and re-enables Connect.
					this.DeviceConnected = false;
				}

			}
		}

		private bool DeviceConnected
		{
			get
			{
				// The menu state is the connection flag. Anything that enables disconnectB makes
				// this report true. The WorkOffline setter disables it, so offline mode reports
				// false.
				return disconnectB.Enabled;
			}
			set
			{
				// The true branch only changes the display. The port and the manager must already
				// have been set up by connectB_Click before the tick sets this.
				if (value)
				{
					comm_status_BP.Text = "Connected";

					ServoTools.DeviceParamManager.log.verbose("Device Connected");

				}
				else
				{
					// Dropping sv_dpm here ends the offline manager too, so leaving simulation
					// discards its pages. comm must be non-null. The constructor makes sure of
					// this through AutoDetectPort and DefaultConnection.
					if (sv_dpm != null)
					{
                        sv_dpm.Disconnect();
					}
					sv_dpm = null;
                    
					if (comm.port_open)
					{
						comm.port_open = false;
					}

					objectListControl.ClearAll();
					comm_status_BP.Text = "Disconnected";

					ServoTools.DeviceParamManager.log.verbose("Device Disonnected");
				}
				// Connected enables test, statistics, log, disconnect and drive info, and shows
				// the parameter panel. Disconnected enables only Connection Setup and Connect.
				testConnectionB.Enabled = value;
				connectionSetupB.Enabled = (value == false);
				connectB.Enabled = (value == false);
				viewCommStatistics.Enabled = value;
				viewCommLog.Enabled = value;
				disconnectB.Enabled = value;
				driveInfoB.Enabled = value;
				deviceParamPanel.Visible = value;

			}
		}

		/// <summary>
		/// Opens the port, builds a fresh manager and starts its connect sequence. The form only
		/// counts as connected later, when updateTimer_Tick sees sv_dpm.IsConnected while
		/// driveInfoB is still disabled.
		/// </summary>
		private void connectB_Click(object sender, System.EventArgs e)
		{
			try
			{
                // The comm object logs to the same log the form writes to.
                comm.error_log = ServoTools.DeviceParamManager.log;
				comm.port_open = true;
				// The flag is read back because opening may fail without an exception. Both a
				// failure and an exception end at the error message below.
				if (comm.port_open)
				{
					sv_dpm = new ServoTools.DeviceParamManager(comm);
                    // The error log view shares this manager, so its downloads use the same link.
                    errorLogView1.sv_dpm = sv_dpm;
					sv_dpm.Connect();
					return;
				}
			}
			catch
			{
			}
			

			// The message includes comm's current port name, so a wrong auto-detected port shows
			// up here.
			MessageBox.Show("Can not open serial port:" + comm.PortName(),"ERROR 001");
		}

		/// <summary>
		/// Callback for when the statistics dialog closes. It re-enables the menu item only if the
		/// session is still connected.
		/// </summary>
		private void CloseCommStatistics(object sender, System.EventArgs e)
		{
			viewCommStatistics.Enabled = DeviceConnected;
		}
		private void viewCommStatistics_Click(object sender, System.EventArgs e)
		{
			sv_dpm.ShowCommunicationStatisticDialog(new System.EventHandler(this.CloseCommStatistics));
			// The item stays disabled while the dialog is open, so only one statistics dialog can
			// be opened from the menu at a time.
			viewCommStatistics.Enabled = false;			
		}
		private void CloseCommLog(object sender, System.EventArgs e)
		{
			// Same rule as CloseCommStatistics, for the log window.
			viewCommLog.Enabled = DeviceConnected;
		}

		private void viewCommLog_Click(object sender, System.EventArgs e)
		{
			sv_dpm.ShowCommunicationLogDialog(new System.EventHandler(this.CloseCommLog));
			viewCommLog.Enabled = false;
		}

		private void testConnectionB_Click(object sender, System.EventArgs e)
		{
			// The result is not returned here. updateTimer_Tick reports it when a SERIAL_TEST
			// response is queued.
			sv_dpm.RequestSerialTest();
		}

		private void indexCB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// A reload happens only when the page name actually changes.
			if (current_page != indexCB.Text)
			{
				current_page = indexCB.Text;
				// Reached both when the user picks a page and when the tick selects the first page
				// after a new page list.
				ReloadTheWholePage();
			}
		}

		private void ReloadB_Click(object sender, System.EventArgs e)
		{
			// Cached objects are removed, so the page is fetched from the device instead of being
			// reused.
			sv_dpm.RemoveAllObjectsInPage(current_page);
			ReloadTheWholePage();
		}

	

		private void EnableObjectsVisibility()
		{
			objectListControl.ObjectsVisibility = true;
		}

		/// <summary>
		/// Registered with GetPage_SetHandler in ReloadTheWholePage. The -1 marker makes the next
		/// tick show the list at once instead of waiting for the 2000 ms fallback.
		/// </summary>
		private void _ReloadTheWholepage_Phase2()
		{
			object_visibility_counter = -1;
		}

		/// <summary>
		/// Starts a full page load. It resets the visibility timing, clears the list and requests
		/// the page, and SEND_OBJECT responses in updateTimer_Tick then fill the list one object at
		/// a time.
		/// </summary>
		private void ReloadTheWholePage()
		{
			object_visibility_counter = 0;
			// The list stays hidden until the fetch completes or the 2000 ms fallback in
			// updateTimer_Tick shows it. A null page only hides it until that fallback.
			objectListControl.ObjectsVisibility = false;
			if (current_page != null)
			{
					// The completion handler is registered before the request, so Phase2 runs when
					// the page arrives.
					sv_dpm.GetPage_SetHandler(new ServoTools.DeviceParamManager.GetPageHandler(this._ReloadTheWholepage_Phase2));
					objectListControl.ClearAll();
					objectListControl.PageNameText = current_page;
					// In simulation the page comes from the manager's offline data instead of a
					// device request.
					if (WorkOffline)
					{
						sv_dpm.GetOfflinePages(current_page);
					}
					else
					{
						sv_dpm.GetPage(current_page);
					}
			}
		}

		/// <summary>
		/// Used only by the auto-refresh in updateTimer_Tick. Unlike ReloadTheWholePage, it does
		/// not clear or hide the list or register the completion handler.
		/// </summary>
		private void ReloadChangesInPage()
		{
			sv_dpm.GetPage(current_page);
		}

		/// <summary>
		/// The page buttons sit inside deviceParamPanel, which DeviceConnected shows only once a
		/// session is up. That is why they use sv_dpm without a null check.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			sv_dpm.UpdateChangesInThePage(this.current_page);
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			// The status stays BUSY until a SAVE_CHANGES response reaches updateTimer_Tick.
			drive_status_BP.Text = "BUSY";
			saveChangesPleaseWaitT.Visible = true;
			cancelSaveChangesB.Visible = true;
			// The save button stays hidden until a SAVE response or the manual button calls
			// CancelSaveChanges_Click.
			button2.Visible = false;
			sv_dpm.RequestSaveChanges();
		}

		/// <summary>
		/// Called by the Assume Save Complete button and with null arguments by the SAVE_CHANGES
		/// branch. drive_status_BP is set back to READY only in that branch, not here.
		/// </summary>
		private void CancelSaveChanges_Click(object sender, System.EventArgs e)
		{
			saveChangesPleaseWaitT.Visible = false;
			cancelSaveChangesB.Visible = false;
			button2.Visible = true;
			sv_dpm.CancelSaveChanges();
		}



		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			// Closing the main form ends Application.Run in Main.
			this.Close();
		}

		private void updateTimerCB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Auto-reload only runs on the Device Manager tab. Any other tab sets the interval to
			// 0.
			if (tabControl.SelectedTab != tabPage1_ControlPanel)
			{
				this.update_page_timer_interval = 0;
			}
			else
			{
				// The cases follow the order of the combo items. "Only Once" gives 0, so the page
				// loads only when selected, and the other items give 100, 200, 500 and 1000 ms.
				switch (updateTimerCB.SelectedIndex)
				{
					case 0:
						this.update_page_timer_interval = 0;
						break;
					case 1:
						this.update_page_timer_interval=100;
						break;
					case 2:
						this.update_page_timer_interval=200;
						break;
					case 3:
						this.update_page_timer_interval=500;
						break;
					case 4:
						this.update_page_timer_interval=1000;
						break;
				}
			}
			// Each change of rate or tab clears the manager's message handler buffer while a
			// manager exists.
			if (sv_dpm != null)
				sv_dpm.ClearMsgHandlerBuffer();
			// Resetting the counter makes the new interval start a full period from now.
			this.update_page_timer_counter = 0;

		}

		private void simulateB_Click(object sender, System.EventArgs e)
		{
			// WorkOffline is derived from this check mark, so it must be toggled before the setter
			// runs.
			simulateB.Checked = !simulateB.Checked;
			WorkOffline = simulateB.Checked;
		}

		private void menuItem8_Click(object sender, System.EventArgs e)
		{
			// Without a manager, Save to File does nothing and shows no message.
			if(sv_dpm != null)
				sv_dpm.SaveToFile();
		}

		private void menuItem10_Click(object sender, System.EventArgs e)
		{
			// Loading needs a manager. Accepting simulation mode creates one through the
			// WorkOffline setter.
			if (sv_dpm == null)
			{
				// If the user declines, sv_dpm stays null and nothing is loaded.
				if (DialogResult.Yes == MessageBox.Show("To open the file you should be connected to a device or work in simulation mode.\r\nDo you want to run in simulation mode?","Open Not Avaialable",MessageBoxButtons.YesNo))
				{
					simulateB.Checked = true;
					WorkOffline= true;
				}

			}

			if(sv_dpm != null)
				sv_dpm.LoadFromFile();
		}

		private void driveInfoB_Click(object sender, System.EventArgs e)
		{
			// Drive Info is enabled only while connected or in simulation, and both states set
			// sv_dpm.
			ServoTools.DriveInfoDialog dlg = new ServoTools.DriveInfoDialog(sv_dpm);
			dlg.ShowDialog();
		}

		private void tabControl_TabIndexChanged(object sender, System.EventArgs e)
		{
			// In offline mode only the Device Manager tab is allowed. Forcing it back raises this
			// event again, and that second call sets the refresh interval.
			if (WorkOffline && tabControl.SelectedTab != tabPage1_ControlPanel)
			{
				tabControl.SelectedTab = tabPage1_ControlPanel;
			}
			// The refresh interval depends on the selected tab, so it is worked out again on every
			// tab change.
			this.updateTimerCB_SelectedIndexChanged(sender, e);
		}

		private void menuItem12_Click(object sender, System.EventArgs e)
		{
			printDocument1.DocumentName = "ServoVista Configuration";       
			if(printDialog1.ShowDialog() == DialogResult.OK)
			{    
				printDocument1.Print();    
			}
		}
		private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			
		}

		private void menuItem14_Click(object sender, System.EventArgs e)
		{

			// The menu passes true, where startup passes false. Either way the port string is
			// rebuilt and any session is ended.
			AutoDetectPort(true);
		}
		private void DefaultConnection()
		{
			// comm is created only once. Later calls only reset its settings to the default
			// string.
			if (comm == null)
			{
				comm = new Communication.RS232();
			}
			// Even with an existing comm, its settings are overwritten. This wipes any choice made
			// with Manual Set.
			comm.Settings = this.default_rs232_setting;
			this.connectB.Enabled = true;			
			// Ends any session and resets the menus, then makes sure the tick loop is running.
			DeviceConnected = false;
			updateTimer.Enabled = true;
		}

		private bool AutoDetectPort(bool verbose)
		{
			
			//AutoDetection Code
			string settings = ServoTools.USBControlPanel.AutoDetectPorts(verbose,true);
			// When detection returns null, the port string stays as it was and the default
			// connection still runs.
			if (settings != null)
			{
				// Only the port name before the first comma is replaced. For example, "COM7" gives
				// "COM7,115200,n,8,1". A null result keeps the previous port.
				default_rs232_setting = settings + default_rs232_setting.Remove(0, default_rs232_setting.IndexOf(',',0));

			}
			DefaultConnection();
			
			// This always returns true, whatever detection found.
			return true;
		}

		private void menuItem17_Click(object sender, System.EventArgs e)
		{
			ServoTools.ErrorDefinitions dlg = new ServoTools.ErrorDefinitions();
			dlg.ShowDialog();
		}

		private void deviceProgrammerB_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The session is closed and the port released so the programmer dialog can use
				// comm. The previous settings are restored afterwards, and any exception is
				// swallowed.
				DeviceConnected = false;
				// Stays null when comm is null. Both restore steps below are skipped in that case.
				string prev_settings = null;
				if (comm != null)
				{
					if (comm.port_open)
					{
						comm.port_open = false;
					}
					prev_settings = comm.Settings;
				}

				// The programmer dialog uses the same comm object the sessions use.
				DeviceControlPanel dlg = new DeviceControlPanel(comm);
				string build_file = "C:\\ZirconII\\Production Firmware\\Debug\\Zircon_II_product.out";
				// The fixed path is tried first, then the program directory. If neither file
				// exists, the dialog opens with no file selected.
				if (System.IO.File.Exists(build_file) == true)
				{
					dlg.flashProgrammer1.SelectFile(build_file);
				}
				else
				{
					string program_dir_file = Utilities.Utils.GetProgramDirectory() + "Zircon_II_product.out";
					if (System.IO.File.Exists(program_dir_file) == true)
						dlg.flashProgrammer1.SelectFile(program_dir_file);
				}
				dlg.ShowDialog();

				// The port is closed again after the dialog, whatever state the dialog left it in,
				// and the saved settings are put back. The user must then reconnect with Connect,
				// which DeviceConnected = false re-enabled.
				if (comm != null)
				{
					if (comm.port_open)
					{
						comm.port_open = false;
					}
					comm.Settings = prev_settings;
				}



			}
			catch
			{
			}
		}

		private void objectListControl_Load(object sender, System.EventArgs e)
		{
		
		}

		private void saveNumberText_Click(object sender, System.EventArgs e)
		{
		
		}

		private void saveChangesPleaseWaitT_Click(object sender, System.EventArgs e)
		{
		
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
		
		}
	}
}

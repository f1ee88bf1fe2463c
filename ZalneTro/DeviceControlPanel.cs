/*
 * Hosts a USB control panel, a boot loader and a flash programmer, stacked in a scrolling panel
 * under a one-button bar. The constructor builds the controls, then passes the given communication
 * interface to them through UpdatePort. The button reopens the interface's settings dialog and
 * repeats UpdatePort when it returns true. Closing the form closes the boot loader and programmer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Communication;
using ServoTools;
namespace ZalneTro
{
	public class DeviceControlPanel : System.Windows.Forms.Form
	{
		public ServoTools.USBControlPanel usbControlPanel1;
		public ServoTools.FlashProgrammer flashProgrammer1;
		public ServoTools.BootLoader bootLoader1;
		private System.Windows.Forms.GroupBox usbControllerBox;
		private System.Windows.Forms.GroupBox bootLoaderBOX;
		private System.Windows.Forms.GroupBox programmerBox;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private CommInterface comm=null; 

		public DeviceControlPanel(CommInterface comm)
		{
			this.comm=comm;
			InitializeComponent();
			// Must follow InitializeComponent, because UpdatePort writes into controls created
			// there.
			UpdatePort(comm);
			bootLoader1.usb=usbControlPanel1;
			usbControllerBox.Visible=true;
			bootLoaderBOX.Visible=true;
			programmerBox.Visible=true;
		}

		void UpdatePort(CommInterface comm)
		{
			this.comm=comm;
			if(comm!=null)
			{
				string mport=comm.Settings;
				// The port name is the text before the first comma of Settings, so "COM3,9600"
				// gives "COM3"; Settings must contain a comma.
				mport=mport.Substring(0,mport.IndexOf(','));
				usbControlPanel1.Port=mport;
				flashProgrammer1.port=comm;
				// Leaves the interface marked as not open after handing it to the controls.
				if(comm.port_open==true)comm.port_open=false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DeviceControlPanel));
			this.usbControlPanel1 = new ServoTools.USBControlPanel();
			this.button1 = new System.Windows.Forms.Button();
			this.bootLoader1 = new ServoTools.BootLoader();
			this.usbControllerBox = new System.Windows.Forms.GroupBox();
			this.bootLoaderBOX = new System.Windows.Forms.GroupBox();
			this.programmerBox = new System.Windows.Forms.GroupBox();
			this.flashProgrammer1 = new ServoTools.FlashProgrammer();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.usbControllerBox.SuspendLayout();
			this.bootLoaderBOX.SuspendLayout();
			this.programmerBox.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// usbControlPanel1
			// 
			this.usbControlPanel1.Location = new System.Drawing.Point(8, 8);
			this.usbControlPanel1.Name = "usbControlPanel1";
			this.usbControlPanel1.Port = "COM1";
			this.usbControlPanel1.Size = new System.Drawing.Size(614, 56);
			this.usbControlPanel1.TabIndex = 0;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(19, 9);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(163, 27);
			this.button1.TabIndex = 1;
			this.button1.Text = "Change COM PORT";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// bootLoader1
			// 
			this.bootLoader1.Location = new System.Drawing.Point(0, 8);
			this.bootLoader1.Name = "bootLoader1";
			this.bootLoader1.Size = new System.Drawing.Size(643, 96);
			this.bootLoader1.TabIndex = 2;
			this.bootLoader1.TabStop = false;
			this.bootLoader1.Load += new System.EventHandler(this.bootLoader1_Load);
			// 
			// usbControllerBox
			// 
			this.usbControllerBox.Controls.Add(this.usbControlPanel1);
			this.usbControllerBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.usbControllerBox.Location = new System.Drawing.Point(0, 0);
			this.usbControllerBox.Name = "usbControllerBox";
			this.usbControllerBox.Size = new System.Drawing.Size(654, 64);
			this.usbControllerBox.TabIndex = 3;
			this.usbControllerBox.TabStop = false;
			// 
			// bootLoaderBOX
			// 
			this.bootLoaderBOX.Controls.Add(this.bootLoader1);
			this.bootLoaderBOX.Dock = System.Windows.Forms.DockStyle.Top;
			this.bootLoaderBOX.Location = new System.Drawing.Point(0, 64);
			this.bootLoaderBOX.Name = "bootLoaderBOX";
			this.bootLoaderBOX.Size = new System.Drawing.Size(654, 129);
			this.bootLoaderBOX.TabIndex = 4;
			this.bootLoaderBOX.TabStop = false;
			// 
			// programmerBox
			// 
			this.programmerBox.Controls.Add(this.flashProgrammer1);
			this.programmerBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.programmerBox.Location = new System.Drawing.Point(0, 193);
			this.programmerBox.Name = "programmerBox";
			this.programmerBox.Size = new System.Drawing.Size(654, 375);
			this.programmerBox.TabIndex = 5;
			this.programmerBox.TabStop = false;
			// 
			// flashProgrammer1
			// 
			this.flashProgrammer1.AutoSelectFlashSectors = true;
			this.flashProgrammer1.Location = new System.Drawing.Point(16, 24);
			this.flashProgrammer1.Name = "flashProgrammer1";
			this.flashProgrammer1.port = null;
			this.flashProgrammer1.ResetAfterOperation = false;
			this.flashProgrammer1.ResetDeviceAfterClose = true;
			this.flashProgrammer1.Size = new System.Drawing.Size(624, 336);
			this.flashProgrammer1.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.AutoScroll = true;
			this.panel1.Controls.Add(this.programmerBox);
			this.panel1.Controls.Add(this.bootLoaderBOX);
			this.panel1.Controls.Add(this.usbControllerBox);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 40);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(654, 569);
			this.panel1.TabIndex = 10;
			this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.button1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(654, 40);
			this.panel2.TabIndex = 11;
			// 
			// DeviceControlPanel
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(654, 609);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel2);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DeviceControlPanel";
			this.Text = "Device Control Panel";
			this.Closed += new System.EventHandler(this.DeviceControlPanel_Closed);
			this.usbControllerBox.ResumeLayout(false);
			this.bootLoaderBOX.ResumeLayout(false);
			this.programmerBox.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		private void button1_Click(object sender, System.EventArgs e)
		{
			// A null interface makes the button do nothing.
			if(comm!=null&&comm.PropertyConfigDialog(false))UpdatePort(comm);
		}

		private void DeviceControlPanel_Closed(object sender, System.EventArgs e)
		{
			bootLoader1.Close();
			flashProgrammer1.Close();
		}

		private void bootLoader1_Load(object sender, System.EventArgs e)
		{
		
		}

		private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

	}

}

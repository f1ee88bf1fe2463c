/*
 * Shows firmware details that a drive reported, in a fixed-size dialog with one OK button. The
 * constructor that takes a DeviceParamManager builds the controls first and then fills the four
 * value labels from its ping_msg_body text. A dialog built with no arguments keeps every value at
 * "-".
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ServoTools
{
	/// <summary>
	/// Shows the firmware information reported by the drive.
	/// </summary>
	public class DriveInfoDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label modelNumT;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label timeOfCompileT;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label dateOfCompileT;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label versionT;
		private System.Windows.Forms.Label label9;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// SetAllStrings is never called here, so all four value labels keep their "-" placeholder.
		/// </summary>
		public DriveInfoDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		public DriveInfoDialog( DeviceParamManager dpm)
		{
			// Must run before SetAllStrings, because the labels are created here.
			InitializeComponent();
			SetAllStrings(dpm);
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

		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.modelNumT = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.timeOfCompileT = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.dateOfCompileT = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.versionT = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(200, 184);
			this.button1.Name = "button1";
			this.button1.TabIndex = 0;
			this.button1.Text = "&OK";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// modelNumT
			// 
			this.modelNumT.AutoSize = true;
			this.modelNumT.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.modelNumT.Location = new System.Drawing.Point(160, 32);
			this.modelNumT.Name = "modelNumT";
			this.modelNumT.Size = new System.Drawing.Size(10, 18);
			this.modelNumT.TabIndex = 4;
			this.modelNumT.Text = "-";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 32);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(120, 23);
			this.label3.TabIndex = 3;
			this.label3.Text = "Model Number:";
			// 
			// timeOfCompileT
			// 
			this.timeOfCompileT.AutoSize = true;
			this.timeOfCompileT.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.timeOfCompileT.Location = new System.Drawing.Point(160, 128);
			this.timeOfCompileT.Name = "timeOfCompileT";
			this.timeOfCompileT.Size = new System.Drawing.Size(10, 18);
			this.timeOfCompileT.TabIndex = 12;
			this.timeOfCompileT.Text = "-";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 128);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(120, 23);
			this.label4.TabIndex = 11;
			this.label4.Text = "Compilation time:";
			// 
			// dateOfCompileT
			// 
			this.dateOfCompileT.AutoSize = true;
			this.dateOfCompileT.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.dateOfCompileT.Location = new System.Drawing.Point(160, 104);
			this.dateOfCompileT.Name = "dateOfCompileT";
			this.dateOfCompileT.Size = new System.Drawing.Size(10, 18);
			this.dateOfCompileT.TabIndex = 10;
			this.dateOfCompileT.Text = "-";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 104);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(120, 23);
			this.label7.TabIndex = 9;
			this.label7.Text = "Compilation Date:";
			// 
			// versionT
			// 
			this.versionT.AutoSize = true;
			this.versionT.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.versionT.Location = new System.Drawing.Point(160, 80);
			this.versionT.Name = "versionT";
			this.versionT.Size = new System.Drawing.Size(10, 18);
			this.versionT.TabIndex = 8;
			this.versionT.Text = "-";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 80);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(120, 23);
			this.label9.TabIndex = 7;
			this.label9.Text = "Firmware Version:";
			// 
			// DriveInfoDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(496, 215);
			this.Controls.Add(this.timeOfCompileT);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.dateOfCompileT);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.versionT);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.modelNumT);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "DriveInfoDialog";
			this.Text = "Device Information...";
			this.Load += new System.EventHandler(this.DriveInfoDialog_Load);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Only closes the dialog; nothing is read back from it.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Splits the drive's ping reply on commas into version, build date, build time and model,
		/// in that order. A label whose field is absent keeps its "-" placeholder, so "A,B" fills
		/// only version and date.
		/// </summary>
		public void SetAllStrings(DeviceParamManager dpm)
		{
			// With no reply body, all four labels stay "-".
			if(dpm.ping_msg_body != null)
			{
				string msg = dpm.ping_msg_body;
				// Split keeps empty fields, so "A,,C" gives three items and the date label shows
				// empty text instead of "-".
				string[] tmp = msg.Split(new Char [] {','});
			
				if(tmp.Length>0)
				{
					versionT.Text = tmp[0];	
				}
				if(tmp.Length>1)
				{
					dateOfCompileT.Text = tmp[1];	
				}
				if(tmp.Length>2)
				{
					timeOfCompileT.Text = tmp[2];	
				}
				// Fields past the fourth are ignored; "A,B,C,D,E" shows D as the model and drops
				// E.
				if(tmp.Length>3)
				{
					modelNumT.Text = tmp[3];	
				}
			}
		}

		private void DriveInfoDialog_Load(object sender, System.EventArgs e)
		{
		}

	}
}

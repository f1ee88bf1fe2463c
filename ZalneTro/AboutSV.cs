/*
 * Shows a fixed-size about dialog with the tool's name, the running assembly's version and an OK
 * button, which is both the AcceptButton and gives DialogResult.OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalneTro
{
	/// <summary>
	/// About box: the program's name and version.
	/// </summary>
	public class AboutSV : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label nameT;
		private System.Windows.Forms.Label versionT;
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AboutSV()
		{
			InitializeComponent();
			versionT.Text = "Version " + typeof(AboutSV).Assembly.GetName().Version;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.nameT = new System.Windows.Forms.Label();
			this.versionT = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// nameT
			// 
			this.nameT.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nameT.Location = new System.Drawing.Point(16, 16);
			this.nameT.Name = "nameT";
			this.nameT.Size = new System.Drawing.Size(264, 24);
			this.nameT.TabIndex = 0;
			this.nameT.Text = "DSP Tool";
			// 
			// versionT
			// 
			this.versionT.Location = new System.Drawing.Point(16, 48);
			this.versionT.Name = "versionT";
			this.versionT.Size = new System.Drawing.Size(264, 24);
			this.versionT.TabIndex = 1;
			this.versionT.Text = "Version";
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(104, 88);
			this.button1.Name = "button1";
			this.button1.TabIndex = 2;
			this.button1.Text = "&OK";
			// 
			// AboutSV
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(296, 128);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.versionT);
			this.Controls.Add(this.nameT);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutSV";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About DSP Tool";
			this.ResumeLayout(false);
		}
		#endregion
	}
}

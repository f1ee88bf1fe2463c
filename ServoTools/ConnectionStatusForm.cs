/*
 * Shows a connection-progress dialog that the caller moves forward stage by stage. The caller
 * constructs it with the number of expected parts, then calls SetStatus as each stage is reached.
 * statusPB steps through fixed values 1, 2 and 3, then 3 plus each received part. Meanwhile a 200
 * ms timer cycles timePassingPB to show activity, until CONNECTION_INITIALZED stops it. Each stage
 * appends a line to the hidden details box, which the link reveals.
 */
namespace ServoTools
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	public class ConnectionStatusForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label statusT;
		private System.Windows.Forms.ProgressBar timePassingPB;
		private System.Windows.Forms.ProgressBar statusPB;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RichTextBox detailsTB;
		private System.Windows.Forms.LinkLabel detailsB;

		int total_expected_parts;

		public ConnectionStatusForm(int total_expected_parts)
		{
			// Required designer support.
			InitializeComponent();
			
			this.total_expected_parts = total_expected_parts;
			// Three fixed stages (basic connection, login, index) plus one step per part: with 5
			// parts the maximum is 8.
			statusPB.Maximum = total_expected_parts+3;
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

		#region Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.statusT = new System.Windows.Forms.Label();
			this.timePassingPB = new System.Windows.Forms.ProgressBar();
			this.statusPB = new System.Windows.Forms.ProgressBar();
			this.detailsTB = new System.Windows.Forms.RichTextBox();
			this.detailsB = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 200;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(288, 23);
			this.label1.TabIndex = 2;
			this.label1.Text = "Please wait for connect establishment";
			// 
			// statusT
			// 
			this.statusT.AutoSize = true;
			this.statusT.BackColor = System.Drawing.Color.Transparent;
			this.statusT.Location = new System.Drawing.Point(16, 40);
			this.statusT.Name = "statusT";
			this.statusT.Size = new System.Drawing.Size(12, 18);
			this.statusT.TabIndex = 3;
			this.statusT.Text = "?";
			// 
			// timePassingPB
			// 
			this.timePassingPB.Location = new System.Drawing.Point(16, 104);
			this.timePassingPB.Name = "timePassingPB";
			this.timePassingPB.Size = new System.Drawing.Size(320, 23);
			this.timePassingPB.Step = 1;
			this.timePassingPB.TabIndex = 4;
			// 
			// statusPB
			// 
			this.statusPB.Location = new System.Drawing.Point(16, 64);
			this.statusPB.Name = "statusPB";
			this.statusPB.Size = new System.Drawing.Size(320, 23);
			this.statusPB.Step = 1;
			this.statusPB.TabIndex = 5;
			// 
			// detailsTB
			// 
			this.detailsTB.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.detailsTB.Location = new System.Drawing.Point(16, 144);
			this.detailsTB.Name = "detailsTB";
			this.detailsTB.ReadOnly = true;
			this.detailsTB.Size = new System.Drawing.Size(320, 80);
			this.detailsTB.TabIndex = 6;
			this.detailsTB.Text = "";
			this.detailsTB.Visible = false;
			// 
			// detailsB
			// 
			this.detailsB.Location = new System.Drawing.Point(264, 40);
			this.detailsB.Name = "detailsB";
			this.detailsB.Size = new System.Drawing.Size(72, 24);
			this.detailsB.TabIndex = 7;
			this.detailsB.TabStop = true;
			this.detailsB.Text = "details ...";
			this.detailsB.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.detailsB_LinkClicked);
			// 
			// ConnectionStatusForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(346, 225);
			this.ControlBox = false;
			this.Controls.Add(this.detailsTB);
			this.Controls.Add(this.timePassingPB);
			this.Controls.Add(this.statusT);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.statusPB);
			this.Controls.Add(this.detailsB);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "ConnectionStatusForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Connecting ....";
			this.Load += new System.EventHandler(this.ConnectionStatusForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// The modulo wraps the value to 0 just before Maximum (100 by default), so at 200 ms
			// per tick the bar sweeps every 20 seconds.
			timePassingPB.Value = (timePassingPB.Value+1)%timePassingPB.Maximum;
		}

		#region AND CONNECTION STATUS PART
		public void SetStatus(ConnectionStatus connection_status)
		{
			// The -1 means "no count"; for INDEX_TABLE_COMPLETE it is read as zero parts received.
			SetStatus(connection_status,-1,null);

		}
		public void SetStatus(ConnectionStatus connection_status,int remained_parts,string new_received_parts)
		{
			int received_parts;
			switch(connection_status)
			{
				case ConnectionStatus.JUST_CREATED:
					this.detailsTB.Text+="\r\nBasic connection established";
					statusPB.Value = 1;
					statusT.Text = "Trying to Login...";
					break;
				case ConnectionStatus.LOGIN_COMPLETE:
					this.detailsTB.Text+="\r\nLogin Complete...";
					statusPB.Value = 2;
					statusT.Text = "Getting Index...";
					break;
				case ConnectionStatus.INDEX_TABLE_COMPLETE:
					received_parts = 0;
					if(remained_parts == -1)
					{
						statusT.Text = "Index table Received...";
						this.detailsTB.Text+="\r\nIndex table Received...";
					}
					else
					{
						// Example: 5 expected, 2 remaining gives 3 received and bar value 6 of 8;
						// remained_parts must stay within 0..total_expected_parts to keep Value in
						// range.
						received_parts = total_expected_parts-remained_parts;
						this.detailsTB.Text+="\r\nReceived Predef: "+new_received_parts;
					}
					statusPB.Value = 3+received_parts;
					// This overwrites the label set above, so "Index table Received..." remains
					// only in the details log.
					statusT.Text = "Downlowding Predefines ("+received_parts+"/"+total_expected_parts+")...";


					break;
				case ConnectionStatus.INITIALIZING_OBECJTS:
					break;
				case ConnectionStatus.CONNECTION_INITIALZED:
					this.detailsTB.Text+="\r\nConnection Complete.";
					statusT.Text = "Connection Complete";
					// Freezes the activity bar; the form has no control box and does not close
					// itself here.
					timer1.Enabled = false;

					break;
			}
		}
		#endregion

		private void detailsB_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Nothing hides the box again once shown.
			this.detailsTB.Visible = true;

		}

		private void ConnectionStatusForm_Load(object sender, System.EventArgs e)
		{
			
		}
	}
}

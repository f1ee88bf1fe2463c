/*
 * Shows log text in a rich text box: WriteLog only appends to a locked string buffer, and a 500 ms
 * UI timer moves that buffer into the box, so WriteLog callers on other threads never touch the
 * control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utilities
{
	public class LogUserControl : UserControl, LogOutput
	{
		private System.Windows.Forms.RichTextBox textBox;
		private System.Windows.Forms.Timer timer1;
		private System.ComponentModel.IContainer components;
		private string buffer = "";
		private object buffer_lock = new object();

		public LogUserControl()
			{
			InitializeComponent();
			}

		protected override void Dispose(bool disposing)
			{
			if (disposing && (this.components != null))
				this.components.Dispose();

			base.Dispose(disposing);
			}

		#region Component Designer generated code
		private void InitializeComponent()
			{
			this.components = new System.ComponentModel.Container();
			this.textBox = new System.Windows.Forms.RichTextBox();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// textBox
			// 
			this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox.Location = new System.Drawing.Point(0, 0);
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size(150, 150);
			this.textBox.TabIndex = 0;
			this.textBox.Text = "";
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 500;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// LogUserControl
			// 
			this.Controls.Add(this.textBox);
			this.Name = "LogUserControl";
			this.ResumeLayout(false);
			}
		#endregion

		public void	WriteLog(LogPriority p, string s)
			{ lock (buffer_lock) buffer += s; }

		public void CloseLog()
			{}

		public void	Clear()
			{
			textBox.Clear();
			}

		private int _max_length = 3000;
		public int max_length
			{
			get {
				return _max_length;
				}
			set
				{
				_max_length = value;
				}
			}

		private void timer1_Tick(object sender, System.EventArgs e)
			{
			lock (buffer_lock)
				{
				if (buffer.Length>0) {
					textBox.Text += buffer;
					int l = textBox.Text.Length;

					if (l > _max_length)
						{
						// Trims from the front so the kept text plus the five-character "...\r\n"
						// marker ends at max_length; with 3005 characters and the default 3000, 10
						// are removed, leaving 2995 plus the marker.
						int offset = l - _max_length + 5;
						if (offset < 0)
							offset = 0;
						textBox.Text = "...\r\n" + textBox.Text.Remove(0, offset);
						}
					buffer = "";
					textBox.SelectionStart = textBox.Text.Length;
					textBox.ScrollToCaret();
					}
				}
			}
		}
		}

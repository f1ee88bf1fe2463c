/*
 * Shows a dialog for choosing a serial port and its speed, starting from the port number and
 * settings text of a passed-in RS232 object. The constructor fills the port and speed lists from
 * that object and selects its current values. The other settings sit on a hidden advanced panel
 * with fixed, disabled choices. OK sets the public changed flag and closes only when the chosen
 * port is not marked in use, leaving the selections in the internal combo boxes. Escape in any
 * combo box closes the form without setting the flag.
 */
namespace Communication
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class RS232Setting : Form
    {
        private Button button1;
        private Button button2;
        internal ComboBox comCB;
        private Label label1;
        private Label label3;
        private Label label2;
        private Label label4;
        private Label label5;
        private Label label6;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
        private Button button3;
        internal ComboBox handshakeCB;
        internal ComboBox speedCB;
        private System.ComponentModel.Container components = null;
        internal ComboBox stopBitCB;
        internal ComboBox parityCB;
        internal ComboBox databitCB;
        /// <summary>
        /// Set only by button1_Click, after a port not marked "[in use]" is accepted.
        /// </summary>
        public bool changed = false;

        public RS232Setting(RS232 rs232)
        {
            this.InitializeComponent();
            // The advanced panel starts hidden, so the form is shrunk by its height; button3_Click
            // adds the same height back.
            base.Size = new Size(base.Size.Width, base.Size.Height - this.panel2.Size.Height);
            this.comCB.Items.Clear();
            int index = 0;
            // Each listed entry must have a digit at index 3, since that character is read without
            // a length check.
            foreach (string port in RS232.GetCOMPortList(16))
            {
                this.comCB.Items.Add(port);
                // Port number comes from the digits after the three-letter prefix, one or two of
                // them: "COM3" gives 3, "COM12 [in use]" gives 12.
                short port_number = (short) (port[3] - '0');
                if ((port.Length > 4) && char.IsDigit(port[4]))
                {
                    port_number = (short) ((port_number * 10) + (port[4] - '0'));
                }
                // If two entries give the same number, the later one's index overwrites the
                // earlier selection.
                if (port_number == rs232._rs232.CommPort)
                {
                    this.comCB.SelectedIndex = index;
                }
                index++;
            }
            // If no port matches the current one, the first listed port is used, so the list must
            // not be empty.
            if (this.comCB.SelectedIndex < 0)
            {
                this.comCB.SelectedIndex = 0;
            }
            string settings = rs232._rs232.Settings;
            // Speed is the text before the first comma, e.g. "9600,n,8,1" gives "9600"; Settings
            // must contain a comma.
            int length = settings.IndexOf(",");
            string current_speed = settings.Substring(0, length);
            index = 0;
            // When no speed equals the current one, speedCB is left with no selection (-1).
            foreach (string speed in RS232.BPS_SPEEDS)
            {
                this.speedCB.Items.Add(speed);
                // Only the first matching speed is selected.
                if ((this.speedCB.SelectedIndex == -1) && (speed == current_speed))
                {
                    this.speedCB.SelectedIndex = index;
                }
                index++;
            }
            // These fixed indexes show 8 data bits, no parity, one stop bit and no flow control.
            this.databitCB.SelectedIndex = 2;
            this.parityCB.SelectedIndex = 0;
            this.stopBitCB.SelectedIndex = 0;
            this.handshakeCB.SelectedIndex = 2;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The three panels dock to the top in the order panel1, panel2, panel3. The hidden panel2
        /// is 192 pixels high, which the constructor subtracts from the form. Only speedCB is
        /// enabled on that panel, so the other four settings keep the values the constructor picks.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.button2 = new Button();
            this.comCB = new ComboBox();
            this.label1 = new Label();
            this.handshakeCB = new ComboBox();
            this.label3 = new Label();
            this.speedCB = new ComboBox();
            this.label2 = new Label();
            this.databitCB = new ComboBox();
            this.label4 = new Label();
            this.stopBitCB = new ComboBox();
            this.label5 = new Label();
            this.parityCB = new ComboBox();
            this.label6 = new Label();
            this.panel1 = new Panel();
            this.panel2 = new Panel();
            this.panel3 = new Panel();
            this.button3 = new Button();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            base.SuspendLayout();
            this.button1.Location = new Point(192, 8);
            this.button1.Name = "button1";
            this.button1.TabIndex = 0;
            this.button1.Text = "&OK";
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button2.Location = new Point(280, 8);
            this.button2.Name = "button2";
            this.button2.TabIndex = 1;
            this.button2.Text = "&Cancel";
            this.button2.Click += new EventHandler(this.button2_Click);
            this.comCB.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comCB.Location = new Point(128, 16);
            this.comCB.Name = "comCB";
            this.comCB.Size = new Size(121, 24);
            this.comCB.TabIndex = 21;
            this.comCB.KeyPress += new KeyPressEventHandler(this.databitCB_KeyPress);
            this.label1.Location = new Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new Size(120, 23);
            this.label1.TabIndex = 20;
            this.label1.Text = "Select COM Port:";
            this.handshakeCB.DropDownStyle = ComboBoxStyle.DropDownList;
            this.handshakeCB.Enabled = false;
            this.handshakeCB.Items.AddRange(new object[] { "Xon/Xoff", "hardware", "none" });
            this.handshakeCB.Location = new Point(160, 136);
            this.handshakeCB.Name = "handshakeCB";
            this.handshakeCB.Size = new Size(121, 24);
            this.handshakeCB.TabIndex = 32;
            this.handshakeCB.KeyPress += new KeyPressEventHandler(this.databitCB_KeyPress);
            this.label3.Enabled = false;
            this.label3.Location = new Point(32, 136);
            this.label3.Name = "label3";
            this.label3.Size = new Size(120, 23);
            this.label3.TabIndex = 31;
            this.label3.Text = "Flow Control:";
            this.speedCB.DropDownStyle = ComboBoxStyle.DropDownList;
            this.speedCB.Location = new Point(160, 8);
            this.speedCB.Name = "speedCB";
            this.speedCB.Size = new Size(121, 24);
            this.speedCB.TabIndex = 30;
            this.speedCB.KeyPress += new KeyPressEventHandler(this.databitCB_KeyPress);
            this.label2.Location = new Point(32, 8);
            this.label2.Name = "label2";
            this.label2.Size = new Size(120, 23);
            this.label2.TabIndex = 29;
            this.label2.Text = "Bits per seconds:";
            this.databitCB.DropDownStyle = ComboBoxStyle.DropDownList;
            this.databitCB.Enabled = false;
            this.databitCB.Items.AddRange(new object[] { "6", "7", "8" });
            this.databitCB.Location = new Point(160, 40);
            this.databitCB.Name = "databitCB";
            this.databitCB.Size = new Size(121, 24);
            this.databitCB.TabIndex = 28;
            this.databitCB.KeyPress += new KeyPressEventHandler(this.databitCB_KeyPress);
            this.label4.Enabled = false;
            this.label4.Location = new Point(32, 40);
            this.label4.Name = "label4";
            this.label4.Size = new Size(120, 23);
            this.label4.TabIndex = 27;
            this.label4.Text = "Databits";
            this.stopBitCB.DropDownStyle = ComboBoxStyle.DropDownList;
            this.stopBitCB.Enabled = false;
            this.stopBitCB.Items.AddRange(new object[] { "1", "1.5", "2" });
            this.stopBitCB.Location = new Point(160, 104);
            this.stopBitCB.Name = "stopBitCB";
            this.stopBitCB.Size = new Size(121, 24);
            this.stopBitCB.TabIndex = 36;
            this.stopBitCB.KeyPress += new KeyPressEventHandler(this.databitCB_KeyPress);
            this.label5.Enabled = false;
            this.label5.Location = new Point(32, 104);
            this.label5.Name = "label5";
            this.label5.Size = new Size(120, 23);
            this.label5.TabIndex = 35;
            this.label5.Text = "Stop Bits:";
            this.parityCB.DropDownStyle = ComboBoxStyle.DropDownList;
            this.parityCB.Enabled = false;
            this.parityCB.Items.AddRange(new object[] { "none", "even", "odd", "space", "mark" });
            this.parityCB.Location = new Point(160, 72);
            this.parityCB.Name = "parityCB";
            this.parityCB.Size = new Size(121, 24);
            this.parityCB.TabIndex = 34;
            this.parityCB.KeyPress += new KeyPressEventHandler(this.databitCB_KeyPress);
            this.label6.Enabled = false;
            this.label6.Location = new Point(32, 72);
            this.label6.Name = "label6";
            this.label6.Size = new Size(120, 23);
            this.label6.TabIndex = 33;
            this.label6.Text = "Parity:";
            this.panel1.Controls.Add(this.comCB);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(368, 48);
            this.panel1.TabIndex = 37;
            this.panel2.Controls.Add(this.stopBitCB);
            this.panel2.Controls.Add(this.handshakeCB);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.speedCB);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.databitCB);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.parityCB);
            this.panel2.Controls.Add(this.label6);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new Point(0, 48);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(368, 192);
            this.panel2.TabIndex = 38;
            this.panel2.Visible = false;
            this.panel3.Controls.Add(this.button1);
            this.panel3.Controls.Add(this.button2);
            this.panel3.Controls.Add(this.button3);
            this.panel3.Dock = DockStyle.Top;
            this.panel3.Location = new Point(0, 240);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(368, 48);
            this.panel3.TabIndex = 39;
            this.button3.Location = new Point(8, 8);
            this.button3.Name = "button3";
            this.button3.Size = new Size(112, 23);
            this.button3.TabIndex = 37;
            this.button3.Text = "Advanced ...";
            this.button3.Click += new EventHandler(this.button3_Click);
            base.AutoScaleBaseSize = new Size(6, 15);
            this.ClientSize = new Size(368, 287);
            base.Controls.Add(this.panel3);
            base.Controls.Add(this.panel2);
            base.Controls.Add(this.panel1);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.Name = "RS232Setting";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "COM Port Setting";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Cancel, or an OK that is refused, leaves changed false.
            if (this.comCB.SelectedIndex < -1)
            {
                MessageBox.Show("No Port selected", "Try again");
            }
            else if (((string) this.comCB.SelectedItem).IndexOf("[in use]") > 0)
            {
                MessageBox.Show("Selected port is in use by another program, please select another port", "Try again");
            }
            else
            {
                this.changed = true;
                base.Close();
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // Adds panel2's height, 192 pixels, back to the form's height.
            base.Size = new Size(base.Size.Width, base.Size.Height + this.panel2.Size.Height);
            // Hiding button3 keeps the form from growing a second time.
            this.panel2.Visible = true;
            this.button3.Visible = false;
        }

        /// <summary>
        /// All six combo boxes share this handler. '\x1b' is Escape, which closes the form without
        /// setting changed.
        /// </summary>
        private void databitCB_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\x1b')
            {
                base.Close();
                return;
            }
            // Enter in any combo box opens the advanced settings.
            if (((e.KeyChar == '\r') || (e.KeyChar == '\n')) && this.button3.Visible)
            {
                // Passing null is harmless because button3_Click does not read its arguments.
                this.button3_Click(sender, null);
            }
        }
    }
}

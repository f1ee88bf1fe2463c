namespace Communication {
  /// <summary>
  ///  Displays a log of transmitted and received characters for the purpose of debugging communications.
  ///  <para>
  ///  The log contains two parts. The upper part is fed characters transmitted to the device.
  ///  The lower part is fed characters receieved from the device.
  ///  </para>
  /// </summary>
  public class CommLogForm : System.Windows.Forms.Form {

    /// <summary>
    /// Whether to also log all communication into the files log_received.txt and log_send.txt
    /// </summary>
    public bool EnableLogToFile {
      get { return checkBox1.Checked; }
      set {
        if (value) {
          if (receive_log_file == null) {
            receive_log_file = new System.IO.StreamWriter("log_received.txt", true);
            receive_log_stream = new Utilities.LogStream(receive_log_file);
            receive_log_file.Write($"\r\n[Receive Buffer Logging Started at {System.DateTime.Now}]\r\n");
            comm_ptr.input_log.AddLogOutput(receive_log_stream);
          }
          if (send_log_file == null) {
            send_log_file = new System.IO.StreamWriter("log_send.txt", true);
            send_log_stream = new Utilities.LogStream(send_log_file);
            send_log_file.Write($"\r\n[Send Buffer Logging Started at {System.DateTime.Now}]\r\n");
            comm_ptr.output_log.AddLogOutput(send_log_stream);
          }
        } else {
          if (receive_log_file != null) {
            comm_ptr.input_log.RemoveLogOutput(receive_log_stream);
            receive_log_file.Close();
            receive_log_file = null;
          }
          if (send_log_file != null) {
            comm_ptr.output_log.RemoveLogOutput(send_log_stream);
            send_log_file.Close();
            send_log_file = null;
          }
        }
      }
    }

    System.IO.TextWriter receive_log_file = null;
    System.IO.TextWriter send_log_file = null;


    #region Designer-coded
    public CommLogForm(ref CommInterface comm, System.EventHandler close_event_handler) {
      InitializeComponent();

      comm.input_log = new Utilities.SimpleLog(Utilities.LogPriority.DEBUG, this.receivedLogT, false, false, false);
      comm.output_log = new Utilities.SimpleLog(Utilities.LogPriority.DEBUG, this.sentLogT, false, false, false);

      this.Closed += close_event_handler;
      this.comm_ptr = comm;
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if( disposing ) {
        if (components != null) {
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
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.sentPanel = new System.Windows.Forms.GroupBox();
      this.sentLogT = new Utilities.LogUserControl();
      this.receivedPanel = new System.Windows.Forms.GroupBox();
      this.receivedLogT = new Utilities.LogUserControl();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.checkBox1 = new System.Windows.Forms.CheckBox();
      this.panel1 = new System.Windows.Forms.Panel();
      this.button1 = new System.Windows.Forms.Button();
      this.sentPanel.SuspendLayout();
      this.receivedPanel.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // sentPanel
      // 
      this.sentPanel.Controls.Add(this.sentLogT);
      this.sentPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.sentPanel.Location = new System.Drawing.Point(0, 0);
      this.sentPanel.Name = "sentPanel";
      this.sentPanel.Size = new System.Drawing.Size(522, 87);
      this.sentPanel.TabIndex = 0;
      this.sentPanel.TabStop = false;
      this.sentPanel.Text = "Sent to device";
      // 
      // sentLogT
      // 
      this.sentLogT.Dock = System.Windows.Forms.DockStyle.Fill;
      this.sentLogT.Location = new System.Drawing.Point(3, 16);
      this.sentLogT.max_length = 3000;
      this.sentLogT.Name = "sentLogT";
      this.sentLogT.Size = new System.Drawing.Size(516, 68);
      this.sentLogT.TabIndex = 0;
      // 
      // receivedPanel
      // 
      this.receivedPanel.Controls.Add(this.receivedLogT);
      this.receivedPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.receivedPanel.Location = new System.Drawing.Point(0, 89);
      this.receivedPanel.Name = "receivedPanel";
      this.receivedPanel.Size = new System.Drawing.Size(522, 300);
      this.receivedPanel.TabIndex = 1;
      this.receivedPanel.TabStop = false;
      this.receivedPanel.Text = "Received from device";
      // 
      // receivedLogT
      // 
      this.receivedLogT.Dock = System.Windows.Forms.DockStyle.Fill;
      this.receivedLogT.Location = new System.Drawing.Point(3, 16);
      this.receivedLogT.max_length = 3000;
      this.receivedLogT.Name = "receivedLogT";
      this.receivedLogT.Size = new System.Drawing.Size(516, 281);
      this.receivedLogT.TabIndex = 0;
      // 
      // splitter1
      // 
      this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
      this.splitter1.Location = new System.Drawing.Point(0, 87);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(522, 2);
      this.splitter1.TabIndex = 3;
      this.splitter1.TabStop = false;
      // 
      // checkBox1
      // 
      this.checkBox1.Location = new System.Drawing.Point(327, 7);
      this.checkBox1.Name = "checkBox1";
      this.checkBox1.Size = new System.Drawing.Size(126, 21);
      this.checkBox1.TabIndex = 1;
      this.checkBox1.Text = "Also Log into file";
      this.toolTip1.SetToolTip(this.checkBox1, "Send Buffer would be appended to  log_sent.txt  and\\r\\n Received Buffer would be appended to  log_received.txt  and\\");
      this.checkBox1.Click += new System.EventHandler(this.checkBox1_CheckedChanged);
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.checkBox1);
      this.panel1.Controls.Add(this.button1);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel1.Location = new System.Drawing.Point(0, 389);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(522, 34);
      this.panel1.TabIndex = 4;
      // 
      // button1
      // 
      this.button1.Location = new System.Drawing.Point(220, 7);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(62, 20);
      this.button1.TabIndex = 0;
      this.button1.Text = "&Clear All";
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // CommLogForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(522, 423);
      this.Controls.Add(this.receivedPanel);
      this.Controls.Add(this.splitter1);
      this.Controls.Add(this.sentPanel);
      this.Controls.Add(this.panel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "CommLogForm";
      this.Text = "CommLogForm";
      this.Closed += new System.EventHandler(this.CommLogForm_Closed);
      this.sentPanel.ResumeLayout(false);
      this.receivedPanel.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    #region Variables
    private System.Windows.Forms.GroupBox sentPanel;
    private System.Windows.Forms.GroupBox receivedPanel;
    private System.Windows.Forms.Splitter splitter1;
    private Utilities.LogUserControl sentLogT;
    private System.Windows.Forms.ToolTip toolTip1;
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    private CommInterface comm_ptr;
    private Utilities.LogStream receive_log_stream;
    private Utilities.LogUserControl receivedLogT;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.CheckBox checkBox1;
    private System.Windows.Forms.Button button1;
    Utilities.LogStream send_log_stream;

    #endregion


    void button1_Click(object sender, System.EventArgs e) {
      sentLogT.Clear();
      receivedLogT.Clear();
    }

    private void checkBox1_CheckedChanged(object sender, System.EventArgs e) => EnableLogToFile = checkBox1.Checked;

    private void CommLogForm_Closed(object sender, System.EventArgs e) => EnableLogToFile = false;



    #endregion

  }
}

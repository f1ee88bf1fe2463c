namespace SSCP {
  using Communication;

  /// <summary>
  ///  Shows the message handler's counts of sent, unique sent, received and responded messages and the
  ///  bytes its port has written and read since it was opened, refreshed every second.
  /// </summary>
  public class CommunicationStatistics : System.Windows.Forms.Form {

    #region Designer-coded
    public CommunicationStatistics(MessageHandler msg_handler, System.EventHandler close_event_handler) {
      InitializeComponent();

      this.msg_handler = msg_handler;
      this.Closed += close_event_handler;
      UpdateStatistics();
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
      this.statisticsT = new System.Windows.Forms.Label();
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      // 
      // statisticsT
      // 
      this.statisticsT.Dock = System.Windows.Forms.DockStyle.Fill;
      this.statisticsT.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.statisticsT.Location = new System.Drawing.Point(0, 0);
      this.statisticsT.Name = "statisticsT";
      this.statisticsT.Size = new System.Drawing.Size(360, 150);
      this.statisticsT.TabIndex = 0;
      // 
      // timer1
      // 
      this.timer1.Enabled = true;
      this.timer1.Interval = 1000;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // CommunicationStatistics
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(360, 150);
      this.Controls.Add(this.statisticsT);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "CommunicationStatistics";
      this.Text = "Communication Statistics";
      this.ResumeLayout(false);

    }
    #endregion

    #region Variables
    private System.Windows.Forms.Label statisticsT;
    private System.Windows.Forms.Timer timer1;
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    private MessageHandler msg_handler;
    #endregion

    void UpdateStatistics() {
      CommInterface comm = msg_handler.comm;
      statisticsT.Text =
          $"Messages sent:         {msg_handler.sent_messages}\r\n" +
          $"Unique messages sent:  {msg_handler.unique_sent_messages}\r\n" +
          $"Messages received:     {msg_handler.received_messages}\r\n" +
          $"Messages responded:    {msg_handler.responsed_messages}\r\n" +
          $"Bytes written:         {comm.BytesWritten()}\r\n" +
          $"Bytes read:            {comm.BytesRead()}\r\n" +
          $"Port opened at:        {comm.InitOpenTime()}";
    }

    private void timer1_Tick(object sender, System.EventArgs e) => UpdateStatistics();

    #endregion

  }
}

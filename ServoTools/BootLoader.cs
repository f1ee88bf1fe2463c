/*
 * Drives a serial boot download into a device as a state machine that advances one step per echoed
 * reply. A start can reset the device through the USB panel into SCI boot mode, then runs AutoBaud
 * on the same comm object. Once AutoBaud locks, each step writes a request and waits for the
 * device to echo it byte for byte: first the two key characters, then sixteen zero characters,
 * then the start address, then each block of the loaded HexDataFile. ListeningThread collects the
 * echo and passes the result to BootLoadTick, while a 2500 ms timer fails the load if no full echo
 * arrives. BootLoadFinished ends every path; it closes the port and detaches the listener.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Utilities;
using Communication;

namespace ServoTools
{
	/// <summary>
	/// Loads DSP boot program on to DSPs.
	/// </summary>
	public class BootLoader : System.Windows.Forms.UserControl
	{ 
		private System.Windows.Forms.Button load;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox startAddress;

		const char KEY_VALUE_LSB = (char)170;
		const char KEY_VALUE_MSB = (char)8;

		/// <summary>
		/// States advance in declaration order from INIT to BLOCK_SEND; FINISHED and FAILED are
		/// final and make late events be ignored.
		/// </summary>
		public enum BL_STATE {INIT, BAUD_DETECT, KEY_VALUE, DUMMY_DATA, BLOCK_SEND, FINISHED, FAILED};
		private System.ComponentModel.Container components = null;
		public Utilities.ProgressStatus progressStatus1;
		public USBControlPanel usb = null;
		public HexDataFile data;
		private Communication.CommInterface comm = null;
		private EventHandler _listening_thread = null;
		private System.Timers.Timer timer1 = new System.Timers.Timer(300);
		private BL_STATE bl_state = BL_STATE.INIT;
		/// <summary>
		/// Holds the characters last written; input_message collects what came back since that
		/// write, and a step succeeds only when the two are equal.
		/// </summary>
		private string request = "";
		private string input_message = "";

		public BootLoader()
		{
			InitializeComponent();
			data = null;
			BootLoaderInit();
		}
		public BootLoader(USBControlPanel usb)
		{
			InitializeComponent();
			this.usb = usb;
			data = null;
			BootLoaderInit();
		}

		void BootLoaderInit()
		{
			// Each call creates a new RS232 object, so settings applied to an earlier one do not
			// carry over.
			comm = new RS232();
			timer1.Interval = 2500;
			timer1.Enabled = false;
			timer1.AutoReset = true;
			// Elapsed is raised on a thread-pool thread, not the UI thread. BootLoadStart calls this
			// again, so an earlier subscription is removed first.
			timer1.Elapsed -= new System.Timers.ElapsedEventHandler(Timer1TimeOut);
			timer1.Elapsed += new System.Timers.ElapsedEventHandler(Timer1TimeOut);
		}

		protected override void Dispose( bool disposing )
		{
			BootLoadFinished();
			if (_listening_thread!=null)
			{
				this.comm.OnCommEvent -= _listening_thread;
			}
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public void Close()
		{
			BootLoadFinished();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.load = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.button1 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.startAddress = new System.Windows.Forms.ComboBox();
			this.progressStatus1 = new Utilities.ProgressStatus();
			this.SuspendLayout();
			// 
			// load
			// 
			this.load.Location = new System.Drawing.Point(16, 8);
			this.load.Name = "load";
			this.load.Size = new System.Drawing.Size(160, 24);
			this.load.TabIndex = 0;
			this.load.Text = "Change bootloader file";
			this.load.Click += new System.EventHandler(this.load_Click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "COFF Files (*.out)|*.out|All Files|*.*";
			this.openFileDialog1.Title = "Boot Program";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(304, 56);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(144, 24);
			this.button1.TabIndex = 1;
			this.button1.Text = "Download to DSP";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(216, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 32);
			this.label1.TabIndex = 4;
			this.label1.Text = "Start Address:";
			// 
			// startAddress
			// 
			this.startAddress.Items.AddRange(new object[] {
															  "0x00008000",
															  "0x003F8000"});
			this.startAddress.Location = new System.Drawing.Point(336, 8);
			this.startAddress.Name = "startAddress";
			this.startAddress.Size = new System.Drawing.Size(88, 24);
			this.startAddress.TabIndex = 5;
			this.startAddress.Text = "0x003F8000";
			// 
			// progressStatus1
			// 
			this.progressStatus1.Location = new System.Drawing.Point(16, 56);
			this.progressStatus1.Name = "progressStatus1";
			this.progressStatus1.progress = 0;
			this.progressStatus1.Size = new System.Drawing.Size(264, 24);
			this.progressStatus1.status = null;
			this.progressStatus1.status_string = "";
			this.progressStatus1.status_string_visible = true;
			this.progressStatus1.TabIndex = 6;
			// 
			// BootLoader
			// 
			this.Controls.Add(this.progressStatus1);
			this.Controls.Add(this.startAddress);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.load);
			this.Name = "BootLoader";
			this.Size = new System.Drawing.Size(488, 104);
			this.ResumeLayout(false);

		}

		#endregion

		private void load_Click(object sender, System.EventArgs e)
		{
			SelectFile();
		}

		void SelectFile()
		{
			if (openFileDialog1.ShowDialog()==DialogResult.OK)
			{
				SelectFile(openFileDialog1.FileName);
			}
		}

		public void SelectFile(string filename)
		{
			this.openFileDialog1.FileName = filename;
			this.data = new HexDataFile(openFileDialog1.FileName);
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			if (data==null)
			{
				SelectFile();
			}
			if (data==null)
			{
				return;
			}
			// The combo text is read as hex, and Convert accepts the "0x" prefix, so "0x003F8000"
			// yields 0x3F8000.
			data.start_address = Convert.ToUInt32(this.startAddress.Text, 16);
			BootLoadStart();
		}

		public void BootLoadStart()
		{
			if (_listening_thread==null)
			{
				BootLoaderInit();
			}
			if (usb!=null)
			{
				this.comm.Settings = usb.Port + ",115200,n,8,1";
			}
			if (data==null)
			{
				SelectFile();
			}
			if (usb!=null)
			{
				// The reset, the change to SCI mode and the second reset all run before the first
				// tick, so autobaud only talks to the device after the mode change.
				usb.ResetDevice(true);
				usb.ChangeMode(USBControlPanel.BootMode.SCI);
				usb.ResetDevice();
			}

			bl_state = BL_STATE.INIT;
			BootLoadTick(false);
		}

		public void ResetDeviceToFlash()
		{
			usb.ResetDevice(true);
			usb.ChangeMode(USBControlPanel.BootMode.FLASH);
			usb.ResetDevice();
		}

		void AutobaudResponse(AutoBaud.Status status)
		{
			// A failure comes from AutoBaud's timer thread; it is handled on the control's thread.
			if (progressStatus1.InvokeRequired)
			{
				// BeginInvoke posts the same call with the same status to the control's thread and
				// returns at once.
				progressStatus1.BeginInvoke(new AutoBaud.AutobaudResponse_Ptr(AutobaudResponse), new object[] {status});
				return;
			}
			string msg = null;
			switch (status)
			{
				case AutoBaud.Status.PORT_CAN_NOT_BE_OPENED:
					msg = "Can not open the port:" + comm.PortName() + "\r\nPort might be in use by another program";
					MessageBox.Show(msg, "WARNING!");
					Failed(msg);
					break;
				case AutoBaud.Status.FAILED:
					msg = "No baudrate succeeded auto baudrate.";
					MessageBox.Show(msg, "WARNING!");
					Failed(msg);
					break;
				case AutoBaud.Status.LOCKED:
					// The listener is attached before the key is sent, so the echo cannot arrive
					// unobserved; BootLoadTick(true) then builds and writes the key from the
					// BAUD_DETECT state.
					bl_state = BL_STATE.BAUD_DETECT;
					_listening_thread = new EventHandler(ListeningThread);
					comm.OnCommEvent += _listening_thread;
					BootLoadTick(true);
					break;
				default:
					break;
			}
		}

        /// <summary>
        /// Each call stops the timer, clears request and builds the next request from the current
        /// state; unless that state returns early, it writes the request and restarts the timer.
        /// correct_response tells whether the previous request came back exactly.
        /// </summary>
        void BootLoadTick(bool correct_response)
        {
            try
            {
                timer1.Enabled = false;
                timer1.Stop();
                request = "";
                switch (bl_state)
                {
					case BL_STATE.INIT:
						this.Enabled = false;
						bl_state = BL_STATE.BAUD_DETECT;
						this.progressStatus1.status_string = "Bootloading - Autobaud...";
                        // INIT writes nothing itself: the next step comes from AutobaudResponse,
                        // and the timer stays off while AutoBaud runs.
                        AutoBaud.Autobaud(comm, AutobaudResponse);
                        return;

                    case BL_STATE.BAUD_DETECT:
						// This step does not check correct_response, so a timeout in BAUD_DETECT
						// sends the key again.
						request += KEY_VALUE_LSB; //KEY VALUE
						request += KEY_VALUE_MSB; //KEY VALUE
                        bl_state = BL_STATE.KEY_VALUE;
						this.progressStatus1.status_string = "Bootloading - KeyValue...";
                        break;

						case BL_STATE.KEY_VALUE:
						if (correct_response)
						{
							for (int i = 0; i < 16; i++) 
							{
								request += (char)(0); //DUMMY DATA 
							}
							bl_state = BL_STATE.DUMMY_DATA;
						}
						else
						{
							Failed("keyValue was not responed back");
							return;
						}
						break;

                    case BL_STATE.DUMMY_DATA:
						if (!correct_response)
						{
							Failed("dummy data was not responded back");
							return;
						}
                        bl_state = BL_STATE.BLOCK_SEND;
						this.progressStatus1.status_string = "Bootloading...";
                        data.StartRead();
                        // The address goes out as four characters, high 16 bits first, with each
                        // half sent low byte first.
                        request += HexDataBlock.ConvertToBinaryTransmitString(data.start_address); //START ADDRESS
                        break;

                    case BL_STATE.BLOCK_SEND:
						if (!correct_response)
						{
							Failed("start address or block was not responded back");
							return;
						}
			            HexDataBlock block = data.NextBlock();
                        // Progress is computed after NextBlock advances read_index; with 10 blocks
                        // it reads 0.5 after the fifth block and 1.0 once NextBlock returns null.
                        this.progressStatus1.progress = (double)data.read_index / (double)data.blocks.Count;
                        if (block == null)
                        {
							this.progressStatus1.status_string = "Bootloading Complete.";
                            this.BootLoadFinished();
                            return;
                        }
                        request += block.ToTransmitString();
                        break;

                    case BL_STATE.FINISHED:
						this.progressStatus1.status_string = "Bootloading Complete.";
                        BootLoadFinished();
                        return;
                }
                // Cleared just before the write, so only characters received after it count toward
                // the echo.
                input_message = "";
                if (comm.port_still_available)
                {
                    comm.WriteOutput(request);
					timer1.Enabled = true;
                    timer1.Start();
                }
                else
                {
                    Failed("Communication Lost");
                }
            }
            catch (Exception e)
            {
                Failed(e.Message);
            }
        }
        /// <summary>
        /// Closes the port only when it is open and port_still_available holds. FAILED is kept
        /// rather than overwritten, and the final state is passed to the progress control.
        /// </summary>
        void BootLoadFinished()
        {
            if (comm.port_open && comm.port_still_available)
            {
                comm.port_open = false;
            }
            timer1.Enabled = false;
            this.Enabled = true;
            if (_listening_thread!=null)
            {
                comm.OnCommEvent -= _listening_thread;
				_listening_thread = null;
            }
            if (bl_state != BL_STATE.FAILED)
            {
                bl_state = BL_STATE.FINISHED;
            }
			this.progressStatus1.status = bl_state;
        }

        void Failed(string str)
        {
            bl_state = BL_STATE.FAILED;
			this.progressStatus1.status_string = "Bootloading Failed.";
			DeviceParamManager.log.warn(str);
            BootLoadFinished();
        }

		void ListeningThread(object sender, EventArgs e)
		{
			bool enabled = timer1.Enabled;
			timer1.Enabled = false;
            switch (bl_state)
            {
                case BL_STATE.FINISHED:
                case BL_STATE.FAILED:
                    return;
            }
            if (bl_state != BL_STATE.INIT)
            {
                if (comm.InputBufferCount() > 0)
                {
                    input_message += comm.ReadInput();
                }
                // The echo can arrive over several events, so the comparison waits until at least
                // as many characters as were sent have come in; any extra characters make it fail.
                if (input_message.Length >= request.Length)
                {
                    BootLoadTick(input_message == request);
                }
            }
			timer1.Enabled = enabled;
		}

		void Timer1TimeOut(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Handled on the control's thread, as the comm events are.
			if (progressStatus1.InvokeRequired)
			{
				progressStatus1.BeginInvoke(new System.Timers.ElapsedEventHandler(Timer1TimeOut), new object[] {sender, e});
				return;
			}
			// A tick queued before a reply or the finish disabled the timer is dropped here.
			if (!timer1.Enabled)
				return;

			timer1.Enabled = false;
            switch (bl_state)
            {
                // A timeout in INIT or BAUD_DETECT repeats that step instead of failing; every
                // other active state fails.
                case BL_STATE.INIT:
                case BL_STATE.BAUD_DETECT:
                    BootLoadTick(false);
                    break;
                case BL_STATE.FINISHED:
                case BL_STATE.FAILED:
                    break;
                default:
                    Failed("Time out");
                    break;
            }

		}
	}
}

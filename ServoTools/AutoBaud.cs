/*
 * Finds a serial rate at which the device answers. Each rate in the table is tried in turn: the
 * port is reopened at that rate, the lock character is sent, and the code waits one timer period
 * for a reply that starts with the same character. A reply ends the search with LOCKED, running
 * out of rates ends it with FAILED, and an exception while reopening gives PORT_CAN_NOT_BE_OPENED.
 * Init subscribes both the timer and the comm handler, and Close removes them; Close runs before
 * the callback, so each instance reports one result.
 */
using System;
using Communication;

namespace ServoTools
{
    public class AutoBaud
    {
		/// <summary>
		/// Rates are tried from first to last; after the sixth rate times out, the next TryNext
		/// reports FAILED.
		/// </summary>
		static readonly int[] baud_rates = {115200, 57600, 28800, 14400, 9600, 4800};

		int baudrate_try_index = 0;
		const char AUTO_BAUD_LOCK = (char)(0x41);
		
		public enum Status {FAILED = 0, LOCKED = 1, PORT_CAN_NOT_BE_OPENED = 2};
        public delegate void AutobaudResponse_Ptr(Status status);
		public AutobaudResponse_Ptr autobaud_response = null;
		/// <summary>
		/// Read only in Init, where the timer is created, so changing it after construction does
		/// not alter the wait per rate.
		/// </summary>
		public int time_out_milliseconds = 25;

        System.Timers.Timer timer1 = null;
        Communication.CommInterface comm = null;

        EventHandler _listening_thread = null;
        System.Timers.ElapsedEventHandler _timer_thread = null;

		public AutoBaud(CommInterface comm)
		{
			Init(comm);
		}

        public void Init(CommInterface comm)
        {
			this.baudrate_try_index = 0;
			this.comm = comm;

            _listening_thread = new EventHandler(this.ListeningThread);
            this.comm.OnCommEvent += _listening_thread;

            timer1 = new System.Timers.Timer(this.time_out_milliseconds);
            timer1.Enabled = false;
            timer1.AutoReset = true;
            
            _timer_thread = new System.Timers.ElapsedEventHandler(this.Timer1TimeOut);
            timer1.Elapsed += _timer_thread;

        }

        /// <summary>
        /// Closing first detaches both handlers, so no later tick or comm event can start another
        /// attempt after the result; the port itself stays open at the last rate tried.
        /// </summary>
        public void Response(Status status)
        {
            Close();
            if (this.autobaud_response != null)
                autobaud_response(status);
        }

        public void Start()
        {
            baudrate_try_index = 0;
            TryNext();
        }

        public void Close()
        {
            if (_timer_thread != null)
            {
                timer1.Elapsed -= _timer_thread;
                _timer_thread = null;
            }
            timer1.Enabled = false;
            timer1.Dispose();
            if (_listening_thread != null)
            {
                this.comm.OnCommEvent -= _listening_thread;
                _listening_thread = null;
            }
        }

        private void TryNext()
        {
            try
            {
                timer1.Enabled = false;
                if (baudrate_try_index >= baud_rates.Length)
                {
                    Response(Status.FAILED);
                    return;
                }
                int baud = baud_rates[baudrate_try_index++];
                if (comm.port_open)
                {
                    comm.port_open = false;
                }
                // Keeps the text up to and including the first comma and replaces the rest, e.g.
                // "X,115200,n,8,1" becomes "X,57600,n,8,1" on the second try.
                string setting = comm.Settings;
                int commaind = setting.IndexOf(',') + 1;
                setting = setting.Substring(0, commaind) + baud + ",n,8,1";
                comm.Settings = setting;
                comm.port_open = true;
                Utilities.Utils.DelayUS(1);
                if (comm.port_open)
                {
                    string str = "" + AUTO_BAUD_LOCK;
                    timer1.Enabled = true;
                    comm.WriteOutput(str);
                }
                else
                {
                    Response(Status.PORT_CAN_NOT_BE_OPENED);
                }
            }
            catch
            {
                Response(Status.PORT_CAN_NOT_BE_OPENED);
            }
        }

        /// <summary>
        /// Ticks that arrive after a reply or Close has disabled the timer are ignored.
        /// </summary>
        void Timer1TimeOut(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (timer1.Enabled)
            {
                TryNext();
            }
        }

        void ListeningThread(object sender, EventArgs e)
        {
            // The timer is paused while the input is read; data that does not start with the lock
            // character is dropped and the timer resumes in its earlier state.
            bool enabled = timer1.Enabled;
            timer1.Enabled = false;
            if (comm.InputBufferCount() > 0)
            {
                string msg = (string)comm.ReadInput();
                if (msg.Length > 0 && msg[0] == AUTO_BAUD_LOCK)
                {
                    Response(Status.LOCKED);
                    return;
                }
            }
            timer1.Enabled = enabled;
        }

        /// <summary>
        /// The callback is set before Start because Start can report at once, e.g. when the port
        /// fails to open at the first rate.
        /// </summary>
        public static void Autobaud(CommInterface comm, AutobaudResponse_Ptr autobaud_response)
        {
            AutoBaud autobaud = new AutoBaud(comm);
            autobaud.autobaud_response = autobaud_response;
            autobaud.Start();
        }
    }
}

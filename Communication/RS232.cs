/*
 * Wraps an MSComm control as a CommInterface serial channel. The constructor hooks the control's
 * OnComm event and applies defaults: COM1, 115200,n,8,1, binary input read one byte at a time. The
 * Settings setter and the configuration dialog both close the port and reset its line options
 * before they apply a new port and speed. Setting port_open to true then zeroes the byte counters
 * and stamps the open time. Reads and writes convert between the control's byte arrays and
 * strings, update the counters and log when a log is set.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using Microsoft.Win32;
using MSCommLib;
using Utilities;

namespace Communication
{
    public class RS232 : CommInterface
    {
        /// <summary>
        /// Each value of the SERIALCOMM registry key holds a port name, and the digits after its
        /// first three characters become the port number. The method returns null when the key is
        /// missing or empty or when any step throws, and GetCOMPortList takes null as the signal to
        /// probe instead.
        /// </summary>
        private static short[] AvailableComPorts()
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM", false);

                if (rk == null) return null;

                String[] names = rk.GetValueNames();

                if (names == null) return null;

                if (names.Length == 0) return null;

                short[] ss = new short[names.Length];

                for (int i = 0; i < names.Length; i++)
                {
                    object o = rk.GetValue(names[i]);
                    // For example, value data COM12 becomes 12; data that is not three characters
                    // followed by digits throws, and the whole method then returns null.
                    ss[i] = Convert.ToInt16(((String)o).Remove(0, 3));
                }

                rk.Close();

                return ss;
            }
            catch { };

            return null;
        }


        public static readonly string[] BPS_SPEEDS = new string[] { "2400", "4800", "7200", "9600", "14400", "19200", "38400",
                                      "57600","115200","128000","230400", "460800", "921600" };

        /// <summary>
        /// Single control instance that every member reads from and configures.
        /// </summary>
        internal MSComm _rs232;

        public RS232()
        {
            MSCommClass control = new MSCommClass();
            control.OnComm += new DMSCommEvents_OnCommEventHandler(rs232_OnComm);
            _rs232 = control;
            ResetToDefault();
        }

        /// <summary>
        /// Probes a port by opening and closing a fresh control. Any exception counts as in use, so
        /// a port number that does not exist also returns true.
        /// </summary>
        private static bool ComPortInUse(short portNum)
        {
            try
            {
                MSComm _testrs232 = new MSCommClass();
                if (_testrs232.PortOpen)
                    _testrs232.PortOpen = false;
                _testrs232.CommPort = portNum;
                _testrs232.PortOpen = true;
                _testrs232.PortOpen = false;
                return false; // port not in use

            }
            catch {};

            return true;
        }

        /// <summary>
        /// The fallback path probes port numbers 0 to maxTestPort-1, lists only the ports that open
        /// and leaves them unsorted. The registry path lists every port, marks the busy ones with
        /// [in use] and sorts them as strings, so COM10 comes before COM2.
        /// </summary>
        public static ArrayList GetCOMPortList(short maxTestPort)
        {
            ArrayList strArray = new ArrayList();

            short[] ss = null;
            ss = RS232.AvailableComPorts();

            if (ss == null)
            {
                ss = new short[maxTestPort];

                for (short i = 0; i < maxTestPort; i++)
                {
                    if (!ComPortInUse(i))
                    {
                        string str = "COM" + i.ToString();
                        strArray.Add(str);
                    }
                }

                return strArray;
            }

            foreach (short i in ss)
            {
                string str = "COM" + i.ToString();
                if (ComPortInUse(i))
                {
                    str += " [in use]";
                }
                strArray.Add(str);

            }

            strArray.Sort();
            return strArray;
        }


        private bool _enable;
        private int _bytes_read;
        private int _bytes_written;
        private DateTime _start_open_date;
        private SimpleLog _output_log;
        private SimpleLog _input_log;
        private SimpleLog _error_log;


        public SimpleLog output_log { set { _output_log = value; } get { return _output_log; } }
        public SimpleLog input_log { set { _input_log = value; } get { return _input_log; } }
        public SimpleLog error_log { set { _error_log = value; } get { return _error_log; } }

        /// <summary>
        /// The port is closed first because changing settings while it is open causes a system
        /// fault. RThreshold 1 raises OnComm for every received byte, and binary mode with InputLen
        /// 1 makes Input a one-byte array, which ReadInputChar relies on.
        /// </summary>
        private void ResetThisPortToDefault()
        {
            if (_rs232.PortOpen)
                _rs232.PortOpen = false;
            _rs232.RThreshold = 1;
            _rs232.DTREnable = true;
            _rs232.Handshaking = HandshakeConstants.comNone;
            _rs232.InputMode = InputModeConstants.comInputModeBinary;
            _rs232.InputLen = 1;
            _rs232.NullDiscard = false;
        }

        /// <summary>
        /// The receive buffer is set to 30720 bytes.
        /// </summary>
        public void ResetToDefault()
        {
            _rs232.CommPort = 1;
            ResetThisPortToDefault();
            _rs232.Settings = "115200,n,8,1";
            _rs232.InBufferSize = 30720;
        }

        public string PortName()
        {
            return "COM" + _rs232.CommPort.ToString() + "(RS232 protocol)";
        }
        /// <summary>
        /// Reads back as COM, the port number, a comma and the control's settings string, for
        /// example COM3,9600,n,8,1.
        /// </summary>
        public string Settings
        {
            get
            {
                return "COM" + _rs232.CommPort.ToString() + "," + _rs232.Settings;
            }

            set
            {
                try
                {
                    if (_rs232.PortOpen)
                        _rs232.PortOpen = false;

                    string str = value;

                    int positionOfDelimiter = str.IndexOf(@",");

                    // The text between index 3 and the first comma is the port number:
                    // COM3,9600,n,8,1 gives 3 and leaves 9600,n,8,1 as the settings. With no comma
                    // the length becomes negative, Substring throws, and the warning is logged
                    // instead.
                    short val = (short)Convert.ToUInt16(str.Substring(3, positionOfDelimiter - 3));
                    _rs232.CommPort = val;
                    ResetThisPortToDefault();
                    str = str.Substring(positionOfDelimiter + 1);
                    _rs232.Settings = str;
                }
                catch (Exception e)
                {
                    if (_error_log != null) _error_log.warn("Port can not accept the setting\r\n" + e.ToString());
                }

            }
        }

        /// <summary>
        /// Takes one waiting byte, because InputLen is 1, and counts it as one byte read.
        /// </summary>
        public int ReadInputChar()
        {
            byte[] buf = (byte[])_rs232.Input;
            _bytes_read++;
            if (_input_log != null) _input_log.verbose(((char)buf[0]).ToString());
            return (int)buf[0];
        }

        /// <summary>
        /// InputLen 0 makes Input return the whole receive buffer. It is set back to 1 afterwards,
        /// otherwise ReadInputChar would stop getting single bytes.
        /// </summary>
        public object ReadInput()
        {
            _rs232.InputLen = 0;
            object res = _rs232.Input;
            _bytes_read = _bytes_read + ((byte[])res).Length;
            _rs232.InputLen = 1;

            string value = Utilities.Utils.ByteArrayToString((byte[])res);

            if (_input_log != null) _input_log.verbose(value);

            return value;
        }

        /// <summary>
        /// src must be a string; a failed cast or write is passed on to the caller. The counter
        /// grows by the string's character count.
        /// </summary>
        public void WriteOutput(object src)
        {
            try
            {
                byte[] buf = Utilities.Utils.StringToByteArray((string)src);
                _rs232.Output = buf;
                _bytes_written += ((string)src).Length;

                if (_output_log != null) _output_log.verbose((string)src);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void ClearOutputBuffer()
        {

        }

        /// <summary>
        /// Drains the buffer by reading and discarding it, which still counts the bytes as read and
        /// logs them.
        /// </summary>
        public void ClearInputBuffer()
        {
            if (InputBufferCount() > 0)
                ReadInput();
        }

        public int OutputBufferCount()
        {
            return _rs232.OutBufferCount;
        }

        public int InputBufferCount()
        {
            return _rs232.InBufferCount;
        }

        public bool enabled { get { return _enable; } set { _enable = value; } }
        /// <summary>
        /// Counters and the open time reset only when the port goes from closed to open, so setting
        /// true again does not reset them. A failed open is only logged, so callers should read
        /// port_open back.
        /// </summary>
        public bool port_open
        {
            get
            {
                return _rs232.PortOpen;
            }

            set
            {
                try
                {
                    if (value && !_rs232.PortOpen)
                    {
                        _bytes_read = 0;
                        _bytes_written = 0;
                        _start_open_date = DateTime.Now;
                    }

                    if (_rs232.PortOpen != value)
                        _rs232.PortOpen = value;
                }
                catch (Exception e)
                {
                    if (_error_log != null) _error_log.warn("Port can not be openned - Probably wrong setting\r\nSetting:" + this.Settings + "\r\n" + e.ToString());
                }
            }
        }

        /// <summary>
        /// Checks whether any CP210x device is attached, not this particular port. A nonzero count
        /// tries to open the port, while a zero count or an exception closes it.
        /// </summary>
        public bool port_still_available
        {
            get
            {

                try
                {
                    bool value = true;

                    uint numDevices = CP210xTools.CP210x.GetNumDevices();
                    if (numDevices == 0)
                        value = false;

                    port_open = value;
                    return value;
                }
                catch
                {
                    port_open = false;
                    return false;
                }
            }

        }

        public int BytesWritten()
        {
            return _bytes_written;
        }
        public int BytesRead()
        {
            return _bytes_read;
        }

        public DateTime InitOpenTime()
        {
            return _start_open_date;
        }

        /// <summary>
        /// Returns true only when the dialog reports a change and every value applies. On cancel or
        /// error the port stays closed and the caller must reopen it.
        /// </summary>
        public bool PropertyConfigDialog(bool read_only)
        {
            bool result = false;
            // changing the setting when port is open
            // results in heavy system trap

            try
            {
                if (_rs232.PortOpen)
                    _rs232.PortOpen = false;
                RS232Setting dialog = new RS232Setting(this);

                dialog.ShowDialog();
                if (dialog.changed) // check if is cancelled
                {
                    string value = "";

                    value = dialog.comCB.Text;

                    if (value == null) return result;

                    // Skips the leading non-digit characters, so COM4 becomes 4.
                    int i = 0;
                    while (i < value.Length && !char.IsDigit(value, i)) i++;

                    value = value.Remove(0, i);

                    ResetThisPortToDefault();

                    _rs232.CommPort = Convert.ToInt16(value);

                    // Only the first character of the parity text is used; for example 9600, None,
                    // 8 and 1 give 9600,N,8,1.
                    value = dialog.speedCB.Text + "," + dialog.parityCB.Text[0] + "," + dialog.databitCB.Text + "," + dialog.stopBitCB.Text;

                    _rs232.Settings = value;
                    _rs232.RThreshold = 1;
                    _rs232.Handshaking = HandshakeConstants.comNone;
                    _rs232.DTREnable = true;
                    _rs232.InputMode = InputModeConstants.comInputModeBinary;
                    _rs232.InputLen = 1;
                    _rs232.NullDiscard = false;

                    result = true;

                    // Cleared so the flag does not carry over to a later read.
                    dialog.changed = false;
                }
                dialog.Dispose();
            }
            catch (Exception e)
            {
                // Errors go only to the console, and result stays false.
                System.Console.Write(e.Message);
            }
            return result;
        }

        public void About()
        {
            _rs232.AboutBox();
        }

        public event EventHandler OnCommEvent = null;

        /// <summary>
        /// Forwards every control event with null EventArgs, so handlers must query the buffer
        /// counts themselves.
        /// </summary>
        void rs232_OnComm()
        {
            OnCommEvent(this, null);
        }



    }
}

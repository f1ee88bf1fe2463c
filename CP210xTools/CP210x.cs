using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace CP210xTools
{
	/// <summary>
	/// CP210x Device Class - talks to 1 CP210x device over USB,
	/// using the Win32 CP210x Runtime API.
	/// </summary>
	public class CP210x
	{

        #region CP210x Data structures

        //@since v1.0
        public struct BAUD_CONFIG
        {
            public UInt16 BaudGen;
            public UInt16 Timer0Reload;
            public Byte Prescaler;
            public UInt32 BaudRate;
        }

        //@since v1.0
        public struct PORT_CONFIG
        {
            public PORT_STATE Reset;       // SiLabs
            public PORT_STATE Suspend;     // SiLabs
            public Byte       EnhancedFxn;
        }

        //@since v1.0
        public struct PORT_STATE
        {
            public UInt16 Mode;
            public UInt16 Latch;
        }
        #endregion

        #region Definitions
        public const int CP210x_MAX_DEVICE_STRLEN = 256;
        public const int CP210x_MAX_PRODUCT_STRLEN = 126;
        public const int CP210x_MAX_SERIAL_STRLEN = 63;
        public const int CP210x_MAX_MAXPOWER = 250;
        public const int NUM_BAUD_CONFIGS = 32;
        public const int BAUD_CONFIG_SIZE = 10;
        #endregion

        #region Data
        private string port;
        #endregion

        #region Constructor & Destructor
        public CP210x(string port)
        {
            this.port = port;
        }
        #endregion

		#region CreateFile
		[DllImport("Kernel32.dll", 
			 CharSet=CharSet.Auto,
			 SetLastError=true)]

		public static extern IntPtr CreateFile (string filename,
												[MarshalAs (UnmanagedType.U4)] System.IO.FileAccess fileaccess,
												[MarshalAs (UnmanagedType.U4)] System.IO.FileShare fileshare,
												Int32 securityattributes,
												[MarshalAs (UnmanagedType.U4)] System.IO.FileMode creationdisposition,
												Int32 flags,
												IntPtr template);

		#endregion

		#region CloseHandle
		[DllImport("Kernel32.dll", 
			 CharSet=CharSet.Auto,
			 SetLastError=true)]

		public static extern void CloseHandle(IntPtr handle);
		#endregion

		#region Status
        /// <summary>
        /// Returns status when last function was used
        /// </summary>
        /// <returns></returns>
        CP210x_STATUS _status = CP210x_STATUS.DEVICE_NOT_FOUND;
        public CP210x_STATUS Status()
        {
            return _status;
        }
        #endregion

        #region Port
        /// <summary>
        /// Gets and set the com port no
        /// </summary>
        public string Port
        {
            set
            {
                this.port = value;
            }
            get
            {
                return this.port;
            }
        }
        #endregion
        #region OpenPort
        /// <summary>
        /// Opens the USB Port
        /// </summary>
        /// <returns>IntPtr containing the handle</returns>
        private IntPtr OpenPort()
        {
            // Starts as the invalid handle value (-1), so a throwing CreateFile leaves the
            // callers' handle >= 0 check false and no native call or close is made.
            IntPtr handle = ((IntPtr)(-1));
            try
            {
                // The \\.\ prefix opens the COM port as a device path, so the name is used exactly
                // as given in Port.
                string str = @"\\.\" + this.port;
                handle = CP210x.CreateFile(str, FileAccess.Read | FileAccess.Write, FileShare.Read | FileShare.Write, 0, FileMode.Open, 0, IntPtr.Zero);
            }
            catch
            {
            }
            return handle;
        }
        #endregion

		#region ClosePort
		/// <summary>
		/// Closes USB port
		/// </summary>
        /// <param name="handle">Handle from OpenPort</param>

        private void ClosePort(IntPtr handle)
        {
            try
            {
                CP210x.CloseHandle(handle);
            }
            catch
            {
            }
        }
        #endregion

        #region CP210xRT_ReadLatch, CP210xRT_WriteLatch
        [DllImport("CP210xRuntime.dll",
			 CharSet=CharSet.None,
             CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,
			 SetLastError=true)]

		// Utility functions (Section 8.7 CP210x TOOLS AN433)
        public static extern CP210x_STATUS CP210xRT_ReadLatch (IntPtr handle,
                                                               ref byte   latch);

        [DllImport("CP210xRuntime.dll",
			 CharSet=CharSet.None,
             CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,
			 SetLastError=true)]

        // Utility functions (Section 8.7 CP210x TOOLS AN433)
        public static extern CP210x_STATUS CP210xRT_WriteLatch(IntPtr handle,
                                                               byte   mask,
                                                               byte   latch);
        #endregion


        #region CP210xRT_GetPartNumber
        /// <summary>
        /// Gets the part number
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="partNum"></param>
        /// <returns></returns>
        [DllImport("CP210xRuntime.dll",
			 CharSet=CharSet.None,
             CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,
			 SetLastError=true)]
        public static extern CP210x_STATUS CP210xRT_GetPartNumber(IntPtr handle,
                                                           ref CP210x_VERSION partNum);
        #endregion


        #region Latch Members
        /// <summary>
        /// Reads latch
        /// </summary>
        /// <returns>The status of I/O pins</returns>
        public byte GetLatch()
        {
            // Each call resets the status first, so Status() always reports the outcome of the
            // most recent call, never an older one.
            _status = CP210x_STATUS.DEVICE_NOT_FOUND;
            byte latch = 0;
            IntPtr handle = OpenPort();
            // A negative handle means the port could not be opened; status then stays
            // DEVICE_NOT_FOUND and 0 is returned, which callers cannot tell from a real all-low
            // latch without checking Status().
            if ((int)handle >= 0)
            {
                // The port is opened and closed around every single read, so no handle is kept
                // between calls.
                _status = CP210xRT_ReadLatch(handle, ref latch);
                ClosePort(handle);
            }
            return latch;
        } 
        /// <summary>
        /// Sets the state based on specified latch
        /// </summary>
        /// <param name="mask">Masks the a/c latch</param>
        /// <param name="latch">Bit pattern of of the latch - effects bits set in mask only</param>
        public void SetLatch(byte mask, byte latch)
        {
            _status = CP210x_STATUS.DEVICE_NOT_FOUND;
            IntPtr handle = OpenPort();

            // When the port cannot be opened nothing is written and Status() reports
            // DEVICE_NOT_FOUND.
            if ((int)handle >= 0)
            {
                _status = CP210xRT_WriteLatch(handle, mask, latch);
                ClosePort(handle);
            }
        }
            /// <summary>
        /// Manages the Latch
        /// </summary>
        public byte latch
        {
            set
            {
                // Only the low four bits (mask 0xF) are written; for example, a value of 0x35 sets
                // pins from 0x5 and leaves the upper bits untouched.
                SetLatch(0xF, value); // HID_MANAGED_PIN_MASK == 0xF
            }
            get
            {
                return GetLatch();
            }
        }

        #endregion

        

        #region GetPartNumber
        /// <summary>
        /// Gets the part number
        /// </summary>
        /// <returns></returns>
        public CP210x_VERSION GetPartNumber()
        {
            _status = CP210x_STATUS.DEVICE_NOT_FOUND;
            // Returned unchanged as 0 when the port cannot be opened or the read fails; check
            // Status() to tell these cases apart.
            CP210x_VERSION partNum = (CP210x_VERSION) 0;
            IntPtr handle = OpenPort();

            if ((int)handle >= 0)
            {
                _status = CP210xRT_GetPartNumber(handle, ref partNum);
                ClosePort(handle);
            }
            return partNum;
        }
        #endregion

        #region ConvertToSByte, FromSByte
        /// <summary>
        /// Converts string to a sbyte array
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static sbyte[] ConvertToSByte(string str)
        {
            // ASCIIEncoding turns every non-ASCII character into '?', so every byte is at most 127
            // and Convert.ToSByte never overflows.
            System.Text.ASCIIEncoding ascii = new ASCIIEncoding();
            byte[] bytes = ascii.GetBytes(str);
            sbyte[] s = new sbyte[bytes.Length]; 
            for (int i=0; i<bytes.Length; i++)
            {
                s[i] = Convert.ToSByte(bytes[i]);
            }
            return s;
        }

        /// <summary>
        /// Converts sbytes to a string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public unsafe static string ConvertToString(sbyte[] str, Byte length)
        {
            unsafe
            {
                // Pinning str[0] throws on an empty array, so callers must pass at least one
                // element; length must not run past the array.
                fixed (sbyte* ptr = &str[0])
                {
                    // The sbyte* string constructor reads bytes as ASCII with the default code
                    // page, length characters from index 0.
                    string s = new string(ptr, 0, length); // length excludes null terminator
                    return s;
                }
            }
        }
        #endregion


    /// <summary>
    /// Returns 0 on any failure of the library call, so a failure looks the same as no devices
    /// attached.
    /// </summary>
    public static uint GetNumDevices()
		{
			uint numDevices = 0;
            CP210x_STATUS status = CP210x_STATUS.DEVICE_NOT_FOUND;
			// Calculate the number of currently attached CP210x devices

            status = CP210x_GetNumDevices(ref numDevices);
			if (status != CP210x_STATUS.SUCCESS)
			{
				numDevices = 0;
			}
			return numDevices;
		}

        #region Product String 
        /// <summary>
        /// Gets the product string (full path)
        /// </summary>
        /// <param name="device_num">The device number.</param>
        /// <returns></returns>
        public static string GetProductString(uint device_num)
        {
            return GetProductString(device_num, CP210x_PRODUCT_STRING_FLAGS.FULL_PATH);
        }

        /// <summary>
        /// Gets the product description
        /// </summary>
        /// <param name="device_num"></param>
        /// <returns></returns>
        public static string GetProductDescription(uint device_num)
        {
            return GetProductString(device_num, CP210x_PRODUCT_STRING_FLAGS.DESCRIPTION);
        }

        public static string GetProductString(uint device_num, CP210x_PRODUCT_STRING_FLAGS prod_str_flag)
        {
            // The library writes a null-terminated string into this fixed 256-byte buffer.
            sbyte[] str = new sbyte[CP210x_MAX_DEVICE_STRLEN];
            // An empty string is returned when the library call fails.
            string  s = ""; 
            CP210x_STATUS status = CP210x_STATUS.DEVICE_NOT_FOUND;

            status = CP210x_GetProductString(device_num, str, (uint) prod_str_flag);
            if (status == CP210x_STATUS.SUCCESS)
            {
                int i = 0;

                // Finds the terminator; if none is found, i ends at 256, which the byte cast turns
                // into 0 and so gives an empty string.
                for (i = 0; i < CP210x_MAX_DEVICE_STRLEN; i++)
                {
                    if (str[i] == 0)
                        break;
                }
                s = ConvertToString(str, (byte)i);
            }
            return s;
        }

        /**
         * Gets the product string
         * @param device_num
         * @param prod_str_flag
         * @return
         */
        [DllImport(@"CP210xManufacturing.dll", 
             CharSet=CharSet.None,
             CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,
             SetLastError=true)]
        public static extern CP210x_STATUS CP210x_GetProductString(uint dwDeviceNum, sbyte[] lpvDeviceString, uint dwFlags);
        #endregion

        #region CP210x_GetNumDevices
        /// <summary>
		/// Gets the number of attached CP210x devices
		/// </summary>
		/// <param name="lpdwNumDevices"></param>
		/// <returns></returns>
		[DllImport(@"CP210xManufacturing.dll",
			 CharSet=CharSet.None,
			 CallingConvention=CallingConvention.StdCall,
			 SetLastError=true)]
		public static extern CP210x_STATUS CP210x_GetNumDevices(ref uint lpdwNumDevices);
		#endregion
    }
}

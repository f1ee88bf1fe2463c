/*
 * Defines the contract for a byte-stream communication channel and the types for tying device
 * responses to commands. A caller configures the channel through Settings or PropertyConfigDialog
 * and opens it with port_open. It then reads input when OnCommEvent fires and writes with
 * WriteOutput. Byte counters and the open time are kept per open session, and the three SimpleLog
 * properties may stay null.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Utilities;



namespace Communication
{
    public interface CommInterface
    {
        void ResetToDefault();

        SimpleLog input_log
        {
            set;
            get;
        }

        SimpleLog output_log
        {
            set;
            get;
        }
        SimpleLog error_log
        {
            set;
            get;
        }



        string PortName();
        /// <summary>
        /// One string holds both the port and its line settings; RS232 formats and parses it as,
        /// for example, COM3,115200,n,8,1.
        /// </summary>
        string Settings
        {
            set;
            get;
        }
        int ReadInputChar();

        /// <summary>
        /// Declared as object; RS232 returns a string built from the received bytes.
        /// </summary>
        object ReadInput();

        void WriteOutput(object src);

        void ClearOutputBuffer(); // not impelemented with RS-232 / USB

        void ClearInputBuffer();

        int OutputBufferCount();

        int InputBufferCount();

        bool enabled { set; get; }
        bool port_open { set; get; }
        /// <summary>
        /// In RS232 this getter also opens or closes the port to match its result, so reading it
        /// has side effects.
        /// </summary>
        bool port_still_available { get; }

        int BytesWritten();
        int BytesRead();
        System.DateTime InitOpenTime();


        bool PropertyConfigDialog(bool read_only);

        void About();

        event EventHandler OnCommEvent;

    }

    public enum CommandType
    {
        PING = 0,
        SEND_INDEX = 1,
        SEND_OBJECT = 2,
        UPDATE_OBJECT = 3,
        DOWNLOAD_TEST_POINT = 4,
        SERIAL_TEST = 5,
        SAVE_CHANGES = 6,
        DOWNLOAD_ERROR_LOG = 7,
        ERASE_EEPROM = 8,
        UNKNOWN = 153
    }

    public enum ResponseHandlerStatus
    {
        INVALID = 0,
        VALID = 1,
        IGNORED = 2
    }

    /// <summary>
    /// A handler receives one response string and reports whether it was valid, invalid or ignored.
    /// </summary>
    public delegate ResponseHandlerStatus ResponseHandler_Ptr(string response_str);

    /// <summary>
    /// The input is passed by ref, so the splitter can replace the caller's string, for instance
    /// with text left after the complete responses it returned.
    /// </summary>
    public delegate ArrayList SplitResponses_Ptr(ref string input_string);

    /// <summary>
    /// MATCHED and NOT_MATCHED have opposite signs, and NOT_RELATED is zero.
    /// </summary>
    public enum TieResponseCommandStatus
    {
        NOT_RELATED = 0,
        MATCHED = 1,
        NOT_MATCHED = -1
    }

}

/*
 * Enumerations of status codes, chip versions, product-string selectors and bit masks for CP210x
 * USB-to-serial bridge calls; they only name values and hold no logic.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CP210xTools
{
    #region Enumerations
    /// <summary>
    /// SUCCESS is zero and each other member names one failure kind; no member has the value 0x07,
    /// so a raw code cast to this type can be an unnamed value.
    /// </summary>
    public enum CP210x_STATUS
    { 
        SUCCESS = 0x00,
        DEVICE_NOT_FOUND = 0xFF,
        INVALID_HANDLE = 0x01,
        INVALID_PARAMETER = 0x02,
        DEVICE_IO_FAILED = 0x03,
        FUNCTION_NOT_SUPPORTED = 0x04,
        GLOBAL_DATA_ERROR = 0x05,
        CP210x_FILE_ERROR = 0x06,
        COMMAND_FAILED = 0x08,
        INVALID_ACCESS_TYPE = 0x09
    }
    public enum CP210x_VERSION
    {
        CP2101 = 0x01,
        CP2102 = 0x02,
        CP2103 = 0x03
    }
    /// <summary>
    /// Consecutive indices rather than bits, so exactly one of them selects which product string is
    /// meant and they are not combined.
    /// </summary>
    public enum CP210x_PRODUCT_STRING_FLAGS
    {
        SERIAL_NUMBER = 0x00,
        DESCRIPTION = 0x01,
        FULL_PATH = 0x02
    }
    /// <summary>
    /// Single-bit masks (0x0008 has no name) that can be ORed into one value and tested with a
    /// bitwise AND.
    /// </summary>
    public enum CP210x_ENHANCED_FUNCTIONS_BITS
    {
        GPIO_0_TXLED = 0x0001,
        GPIO_1_RXLED = 0x0002,
        GPIO_2_RS485 = 0x0004,
        WEAKPULLUP_RESET = 0x0010,
        WEAKPULLUP_SUSPEND = 0x0020,
        SERIAL_DYNAMIC_SUSPEND = 0x0040,
        GPIO_DYNAMIC_SUSPEND = 0x0080
    }
    /// <summary>
    /// Each member is one bit of a 16-bit port word; 0x1000 and 0x2000 have no name, and SUSPEND
    /// and SUSPEND_BAR take the top two bits.
    /// </summary>
    public enum CP210x_PORT_CONFIG_BITS
    {
        RI = 0x0001,
        DCD = 0x0002,
        DTR = 0x0004,
        DSR = 0x0008,
        TXD = 0x0010,
        RXD = 0x0020,
        RTS = 0x0040,
        CTS = 0x0080,
        GPIO_0 = 0x0100,
        GPIO_1 = 0x0200,
        GPIO_2 = 0x0400,
        GPIO_3 = 0x0800,
        SUSPEND = 0x4000,
        SUSPEND_BAR = 0x8000
    }
    #endregion
}

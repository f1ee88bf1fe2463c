/*
 * Holds one device object (number, type code, name and a boxed value) and converts that value
 * between the device's hex text, display text and user input. Device text is parsed by SetValue
 * into device_object_value, whose setter copies it into object_value unless the GUI or device
 * manager status holds it back. ToTransmitString encodes object_value back to the same hex form,
 * which the XML writer also uses. Static helpers format values for display, parse typed input and
 * filter keystrokes.
 */
using System;
using System.Text;
using System.Xml;
using Utilities;

namespace ObjectUserControl
{
  /// <summary>
  /// Within this class only JUST_CREATED (the initial value) and MODIFIED_BY_DEVICE are assigned;
  /// EDIT_BY_GUI and UPDATED_BY_DEVICE_MANAGER are read by the device_object_value setter to hold
  /// device updates back.
  /// </summary>
  public enum SV_ObjectStatus
   {
    JUST_CREATED,
    EDIT_BY_GUI,
    MODIFIED_BY_DEVICE,
    UPDATED_BY_DEVICE_MANAGER,
    OBJECT_TYPE_MODIFIED,
    CHANGED_BY_UNKNOWN,
    IDLE,
    ERROR,
    CHANGED,
    READ,
  }
  public class SV_Object
  {
    public ushort          object_num;
    public string          object_type;
    public string          object_name;
    /// <summary>
    /// Set by the object_value setter to the value being replaced; CopyFrom sets it directly.
    /// </summary>
    public Object          old_object_value;  // the value after last evaluation 

    /// <summary>
    /// Checked only by SetValue, so assigning object_value or device_object_value directly ignores
    /// it.
    /// </summary>
    public bool            read_only = false;
    SV_ObjectStatus        _status   = SV_ObjectStatus.JUST_CREATED;

    public SV_ObjectStatus  status
    {
      get
      {
        return _status;
      }
      set
      {
        _status = value;
      }
    }



    Object                  _object_value     = null;    // the Internal Value (accessor                     
    /// <summary>
    /// Stored on every assignment, even while updates to object_value are held back, so
    /// CopyDeviceObjectToTheObjectValue can apply it later.
    /// </summary>
    Object                  _device_object_value;        // the value from device

    public Object          object_value
    {
      get
      {
        return _object_value;
      }
      set
      {
        // While nothing is held, the incoming value also becomes the old one, so the pair starts
        // equal instead of old being null.
        if (_object_value == null)
        {
          old_object_value = value;
        }
        else
        {
          old_object_value = _object_value;
        }
        _object_value = value;      // set the value of the Internal Value
      }
    }

 
    
    public Object           device_object_value       
    {
      get
      {
        return _device_object_value;
      }
      set
      {
        _device_object_value = value;
        // If some one is editing this value then dont update the value till 
        // he is done
        if ((status    != SV_ObjectStatus.UPDATED_BY_DEVICE_MANAGER) && 
            (status    != SV_ObjectStatus.EDIT_BY_GUI)              &&
            (object_value != _device_object_value))
        {
          // The values are boxed, so they are compared by their text: only a value that differs
          // from the one held marks the object as modified by the device.
          bool changed = (object_value == null || object_value.ToString() != _device_object_value.ToString());
          // Example: an Int16 5 is held and the device sends another boxed 5. The reference check
          // passes, so the assignment runs and old_object_value becomes 5, but changed is false
          // and the status stays as it was.
          object_value = _device_object_value; // set the value of the Internal Value
          if (changed)
            _status = SV_ObjectStatus.MODIFIED_BY_DEVICE;
        }
      }
    }

    /// <summary>
    /// Skips the status guard in the device_object_value setter and leaves the status unchanged, so
    /// it can push a held device value after editing ends.
    /// </summary>
    public void CopyDeviceObjectToTheObjectValue()
    {
      object_value = device_object_value; // set the value of the Internal Value
    }


    public SV_Object()
    {

    }


    /// <summary>
    /// object_type must be set before SetValue because it picks the parser, and read_only is
    /// cleared first so SetValue does not throw.
    /// </summary>
    public SV_Object(ushort object_num, string object_type, string object_name, 
                     string  object_value,                  bool   read_only)
    {
      this.object_num  = object_num;
      this.object_name = object_name;
      this.read_only   = false;    // make sure you can set the following
      this.object_type = object_type;
      SetValue(object_value);
      this.read_only   = read_only;
      
     
    }

    /// <summary>
    /// Expects "number,type,name,value" with the number in hex. For example "001A,U16,Speed,00FF"
    /// gives object 26 holding 255. Fewer than four tokens throws IndexOutOfRangeException, and
    /// extra tokens are ignored.
    /// </summary>
    public SV_Object(string input_str)
    {
      string[] tokens = input_str.Split(',');

      object_num = Convert.ToUInt16(tokens[0], 16);
      object_name  = tokens[2];
      read_only    = false;
      object_type  = tokens[1];
      SetValue(tokens[3]);
      read_only    = false;
    }
    
    
    /// <summary>
    /// 16-bit types are parsed straight from hex, and 32-bit types pass through Utils.HexSwap
    /// first. F32 is kept as its raw UInt32 bits, not as a float. Unknown type codes store the text
    /// unchanged. Every failure, including the read-only check, is rethrown with the Problem_01
    /// prefix.
    /// </summary>
    public void SetValue(string input_value)
    {
      // convert string to proper value acc to the object type
      try
      {
        if (read_only)
          throw new Exception("Try to set a read-only value");
        // Base-16 parsing reads the digits as two's complement, so "FFFF" becomes -1 for S16 and
        // 65535 for U16.
        if (object_type == "S16")
          device_object_value = Convert.ToInt16(input_value, 16);
        else 
          if (object_type == "U16")
            device_object_value = Convert.ToUInt16(input_value, 16);
        else 
          if (object_type == "S32")
            device_object_value = (int)Convert.ToUInt32(Utils.HexSwap(input_value), 16);
        else
          if (object_type == "U32")
            device_object_value = Convert.ToUInt32(Utils.HexSwap(input_value), 16);
        else
          if (object_type == "F32")
            device_object_value = Convert.ToUInt32(Utils.HexSwap(input_value), 16);
          
        else if (SV_ObjectType.IsIQBase(object_type)) 
        {
          device_object_value = new IQ_Base(SV_ObjectType.Base_of_IQBase(object_type), Convert.ToUInt32(Utils.HexSwap(input_value), 16));
        }
        else 
          if (object_type == "STRING")
          {
            string temp_str = "";
            
            // Each character takes four hex digits, so the text must be exactly SizeOf("STRING")
            // groups long.
            if (input_value.Length != SV_ObjectType.SizeOf(object_type) * 4)
              throw new Exception("Can not be more than 32 characters");
            for (int i = 0; i < input_value.Length;i+= 4)
            {
              // The cast to byte keeps only the low 8 bits, so "0041" gives 'A'. A zero character
              // ends the loop by pushing i past the end, and everything after it is dropped.
              char temp_ch = (char)(byte)(Convert.ToInt16(input_value.Substring(i,4), 16));
              if (temp_ch == 0)
                i = input_value.Length+1;
              else
                temp_str += temp_ch;
            }
            device_object_value = temp_str;
          }
        else
            device_object_value = input_value;
          
      }
      catch (Exception _e)
      {
        throw new Exception("Problem_01+\r\n" + _e.Message);
      }
    }

    
    /// <summary>
    /// Same as SetValue; ToTransmitString produces the form it reads.
    /// </summary>
    public void FromTransmitString(string input_transmit_string)
    {
      SetValue(input_transmit_string);
    }

    
    /// <summary>
    /// Encodes object_value, not the device value. The unboxing casts need the exact boxed type, so
    /// an S16 holding a boxed Int32 throws and is reported as Problem_00. For example, U16 holding
    /// 255 gives "00FF".
    /// </summary>
    public string ToTransmitString() 
    {
      try
      {
        if (object_type == "S16")
        {
          return string.Format("{0:X4}", (Int16)object_value);
        }
        else
          if (object_type == "U16")
          {
            return string.Format("{0:X4}", (UInt16)object_value);
          }
        else
          if (object_type == "S32")
          {
            return Utils.HexSwap(string.Format("{0:X8}", (Int32)object_value));
          }
        else
          if (object_type == "U32")
          {
            return Utils.HexSwap(string.Format("{0:X8}", (UInt32)object_value));
          }
        else
            if (object_type == "F32")
            {
              return Utils.HexSwap(string.Format("{0:X8}", (UInt32)object_value));
            }
            
        else if (SV_ObjectType.IsIQBase(object_type))
        {
          return Utils.HexSwap(string.Format("{0:X8}", (IQ_Base)object_value));
        }
        else
          if (object_type == "STRING")
          {
            string return_str = "";
            // Each character is written as its low byte in four digits, then "0000" groups pad the
            // output to SizeOf characters. The result always has the length SetValue requires; for
            // example "AB" starts "00410042".
            if (((string)object_value).Length > SV_ObjectType.SizeOf(object_type))
              throw new Exception("Can not be more than 32 characters");
            int i = 0;
            for (i = 0; i < ((string)object_value).Length; i++)
            {
              return_str += string.Format("{0:X4}", (UInt16)(byte)(((string)object_value)[i]));
            }
            for (; i < SV_ObjectType.SizeOf(object_type); i++)
            {
              return_str += string.Format("{0:X4}", (UInt16)(0));
            }
            return return_str;

          }
      }
      catch (Exception _e)
      {
        throw new Exception("Problem_00 \r\nProbably Wrong OBJECT type on PC and device side\r\n" + _e.Message);
      }
        // Reached for type codes no branch matches. The cast is outside the try, so a failure here
        // is not wrapped.
        return (string)object_value;
    }
    
    /// <summary>
    /// For FLOAT32 the value's 32 bits are reinterpreted as a float. 0x40000000 shows "2.0" and
    /// 0x3FC00000 shows "1.5000".
    /// </summary>
    public static string ToTextString(string object_type, string object_format, object object_value)
    {
      if (object_format == "FLOAT32") 
      {

        uint x = Convert.ToUInt32(object_value);
        byte[] bytes = BitConverter.GetBytes(x);
        float temp = BitConverter.ToSingle(bytes, 0);
        // Subtracting the truncated part leaves only the fraction, and a zero fraction selects the
        // one-decimal format.
        float temp1 = temp - (int)temp;
        if (temp1 == 0)
        {
          return string.Format("{0:F1}", temp);
        }
        else
        {
          return string.Format("{0:F4}", temp);
        }
      }

      // HEX only covers the four integer types; any other type with HEX falls through to the last
      // return. For example S16 -1 shows "FFFF".
      if (object_format == "HEX") 
      {
        if (object_type == "S16")
        {
          return string.Format("{0:X4}", (Int16)object_value);
        }
        else if (object_type == "U16")
        {
          return string.Format("{0:X4}", (UInt16)object_value);
        }
        else if (object_type == "S32")
        {
          return string.Format("{0:X8}", (Int32)object_value);
        }
        else if (object_type == "U32")
        {
          return string.Format("{0:X8}", (UInt32)object_value);
        }
      }
      
      else if (SV_ObjectType.IsIQBase(object_type))
      {
        if (object_format == "FLOAT")
        {
          // the engineering value is what the user sees
          // the display should always have a decimal point.
          double temp=((IQ_Base)object_value).float_val;
          string temp_str;
          // For example 2 gives "2.0" and 0.125 gives "0.125"; at most nine decimals are kept.
          temp_str = temp.ToString("0.0########");
          if (temp_str.IndexOf('.')<0) temp_str+=".0";  // always put a decimal point
          return temp_str;
        }
        if (object_format == "DEC")
        {
          // Shows hex_val cast to int rather than the scaled value.
          return ((int)((IQ_Base)object_value).hex_val).ToString();
        }
        else
        {
          return ((IQ_Base)object_value).ToString();
        }
      }
      else
        return object_value.ToString();
      return object_value.ToString();
    }
    
    
    

    
    /// <summary>
    /// _base is the parse radix; an IQ value takes its fixed-point base from the object type.
    /// </summary>
    public static Object QuickConvertToObject(string object_type, string input_value, short _base)
    {
      Object return_value = null;
      try {
        if (object_type == "S16")
          return_value = Convert.ToInt16(input_value, _base);
        else if (object_type == "U16")
          return_value = Convert.ToUInt16(input_value, _base);
        else if (object_type == "S32")
          return_value = Convert.ToInt32(input_value, _base);
        else if (object_type == "U32")
          return_value = Convert.ToUInt32(input_value, _base);
        else if (object_type == "F32")
        {
          // float.Parse uses the current culture. The float's bits are stored as UInt32, so "1.5"
          // becomes 0x3FC00000, matching the F32 form SetValue reads from the device.
          float x = float.Parse(input_value);
          byte[] bytes = BitConverter.GetBytes(x);
          
          return_value = BitConverter.ToUInt32(bytes, 0);
        }
        else if (SV_ObjectType.IsIQBase(object_type))
        {
          // Parsing as Int32 and then casting lets a negative decimal input keep its two's
          // complement bits in the IQ word.
          uint temp = (uint)Convert.ToInt32(input_value, _base);
          return_value = new IQ_Base(SV_ObjectType.Base_of_IQBase(object_type), temp);
        }
        else
          return_value = input_value;
      }
      catch (Exception e)
      {
        throw e;
      }



      return return_value;
    }

  
    
    
    /// <summary>
    /// Checks a single keystroke against the text entered so far. The minus and point checks only
    /// look at whether the text already contains one, not where.
    /// </summary>
    public static bool CheckInputKeyValidity(string object_type, string object_format, char input_char, string previous_value) 
    {
      // control characters, e.g. backspace
      if (char.IsControl(input_char)) return true;

      if (object_type == "STRING") 
      {
        // the string type is a special case type.
        // User has the ability to enter any character.
        return true;
      }
 
      if (object_format == "HEX")
      {
        if (Utils.IsHexDigit(input_char)) 
        {
          return true;
        }
        return false;
      }
      else
      {

        if (char.IsDigit(input_char)) 
        {
          return true;
        } 
        else if (input_char == '-') 
        {
          // minus sign can be entered only once.
          if (previous_value.IndexOf('-') >= 0) return false;
          // A minus sign is refused for types SV_ObjectType.IsUnsigned reports as unsigned.
          return !SV_ObjectType.IsUnsigned(object_type);
        } 
        else if (input_char == '.' && object_format == "FLOAT32") 
        {
          // a floating point, can only have one decimal point
          if (previous_value.IndexOf('.') >= 0) return false;
          return true;
        }
        else if (input_char == '.' && object_format == "FLOAT") 
        {
          // a floating point, can only have one decimal point
          if (previous_value.IndexOf('.') >= 0) return false;
          return true;
        }
        return false;
      }
    }
  

    /// <summary>
    /// The value is written with ToTransmitString, so it carries the same hex encoding the string
    /// constructor and SetValue read. An encoding exception propagates after the start element has
    /// already been written.
    /// </summary>
    public void ObjectXMLWriter(ref XmlTextWriter outf)
    {
      
      outf.WriteStartElement    ("Object");
      outf.WriteAttributeString ("ObjectNumber", object_num.ToString());
      outf.WriteAttributeString ("ObjectName", object_name);
      outf.WriteAttributeString ("ObjectValue", ToTransmitString());
      outf.WriteAttributeString ("ObjectType", object_type);
      outf.WriteAttributeString ("ReadOnly", read_only.ToString());
      outf.WriteEndElement      ();
    }

    /// <summary>
    /// Copies the backing fields directly, so no setter runs: there is no read-only check and no
    /// status change beyond the copied status.
    /// </summary>
    public void CopyFrom(SV_Object obj)
    {
      object_num        = obj.object_num;
      object_type       = obj.object_type;
      object_name       = obj.object_name;
      read_only         = obj.read_only;
      status            = obj.status;
      // Must come before the next assignment so old_object_value records this instance's value
      // that is being replaced.
      old_object_value  = _object_value;
      _device_object_value = obj._device_object_value;
      _object_value     = obj._object_value;
    }
  }
}

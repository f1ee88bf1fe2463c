/*
 * Relates object types to the display formats they allow, and converts formats between their text
 * names and FormatEnum values. AvilableFormats picks the format names for a SV_ObjectType.TypeEnum
 * value. ToFormatString and ToFormatEnum translate in each direction, falling back to UNKNOWN for
 * anything they do not match.
 */
using System;
using System.Collections;

namespace ObjectUserControl
{
	/// <summary>
	/// define const string used by object in all of the system
	/// </summary>
	public class SV_ObjectFormat
	{
		/// <summary>
		/// HEX format
		/// </summary>
		public const string HEX = "HEX";

		/// <summary>
		///  Decimal format
		/// </summary>
		public const string DECIMAL = "DEC";

		/// <summary>
		/// String format
		/// </summary>
		public const string STRING = "STRING";

		/// <summary>
		/// Unknown format 
		/// </summary>
		public const string UNKNOWN = "UNKNOWN";

		/// <summary>
		/// Float32 format
		/// </summary>
		public const string FLOAT32 = "FLOAT32";

		/// <summary>
		/// IQbase format
		/// </summary>
		public const string IQBASE = "FLOAT";


		
		/// <summary>
		///  make a list on every format applicable to specific object type
		/// </summary>
		public static ArrayList AvilableFormats(SV_ObjectType.TypeEnum type)
		{
			// A fresh list is built on each call, holding one entry for most types and two for the
			// integer types.
			ArrayList list = new ArrayList();
			switch (type)
			{
					case SV_ObjectType.TypeEnum._IQ_:
					list.Add(IQBASE); break;
					case SV_ObjectType.TypeEnum._F32_:
					list.Add(FLOAT32); break;
					case SV_ObjectType.TypeEnum._U32_:
					case SV_ObjectType.TypeEnum._S32_: 
					case SV_ObjectType.TypeEnum._U16_: 
					case SV_ObjectType.TypeEnum._S16_:
					// Integer types offer decimal first and then hex, so _U16_ yields ["DEC",
					// "HEX"].
					list.Add(DECIMAL);
					list.Add(HEX);
					break;
					case SV_ObjectType.TypeEnum._STRING_:
					list.Add(STRING); break;
					// _UNKNOWN_ and any value outside the enum get a single UNKNOWN entry.
					default:
					list.Add(UNKNOWN); break;
			}
			return list;
		}

		/// <summary>
		/// Together with ToFormatEnum this round-trips each named format, for example _HEX_ to
		/// "HEX" and back; _UNKNOWN_ and unlisted values give "UNKNOWN".
		/// </summary>
		public static string ToFormatString(SV_ObjectFormat.FormatEnum format)
		{
			switch (format)
			{
					case SV_ObjectFormat.FormatEnum._IQBASE_:
					return SV_ObjectFormat.IQBASE;
					case SV_ObjectFormat.FormatEnum._FLOAT32_:
					return SV_ObjectFormat.FLOAT32;
					case SV_ObjectFormat.FormatEnum._DECIMAL_:
					return SV_ObjectFormat.DECIMAL;
					case SV_ObjectFormat.FormatEnum._HEX_:
					return SV_ObjectFormat.HEX;
					case SV_ObjectFormat.FormatEnum._STRING_:
					return SV_ObjectFormat.STRING;
					default:
					return SV_ObjectFormat.UNKNOWN;
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so "dec" or null returns _UNKNOWN_; because
		/// IQBASE's text is "FLOAT", that string maps to _IQBASE_, while "FLOAT32" maps to
		/// _FLOAT32_.
		/// </summary>
		public static SV_ObjectFormat.FormatEnum ToFormatEnum(string format)
		{
			if (format == SV_ObjectFormat.IQBASE)
			{
				return SV_ObjectFormat.FormatEnum._IQBASE_;
			}
			else if (format == SV_ObjectFormat.FLOAT32)
			{
				return SV_ObjectFormat.FormatEnum._FLOAT32_;
			}
			else if (format == SV_ObjectFormat.DECIMAL)
			{
				return SV_ObjectFormat.FormatEnum._DECIMAL_;
			}
			else if (format == SV_ObjectFormat.HEX)
			{
				return SV_ObjectFormat.FormatEnum._HEX_;
			}
			else if (format == SV_ObjectFormat.STRING)
			{
				return SV_ObjectFormat.FormatEnum._STRING_;
			}
			else
			{
				return SV_ObjectFormat.FormatEnum._UNKNOWN_;
			}
		}

		public enum FormatEnum 
		{
			_HEX_ = 0,
			_DECIMAL_ = 1,
			_STRING_ = 2,
			_IQBASE_ = 3,
			_FLOAT32_ = 4,
			_UNKNOWN_ = 5
		}
	}
}

using System;

namespace ObjectUserControl
{
	/// <summary>
	/// define const string used by object in all of the system
	/// </summary>
	public class SV_ObjectType
	{
		/// <summary>
		/// Unsigned int32
		/// 32 bits: 0~4,294,967,295
		/// </summary>
		public const string U32 = "U32";

		/// <summary>
		/// Signed int32
		/// 32 bits: -2147483648~2147483647
		/// </summary>
		public const string S32 = "S32";

		/// <summary>
		/// Unsigned int16
		/// 16 bits: 0~65,535
		/// </summary>
		public const string U16 = "U16";

		/// <summary>
		/// Signed int16
		/// 16 bits: -32768~32767
		/// </summary>
		public const string S16 = "S16";

		/// <summary>
		/// Float32,
		/// IEEE-754 format (32 bits)
		/// 1-bit sign (s)
		/// 8-bit exponent (e)
		/// 23-bit mantissa (m)
		/// </summary>
		public const string F32 = "F32";

		/// <summary>
		/// IQBase format,
		/// integer.fraction number
		/// </summary>
		public const string IQxx = "Q";

		/// <summary>
		/// ascii char at least 1 byte,
		/// no numbers or symbols,
		/// unsigned 8 bits data
		/// </summary>
		public const string STRING = "STRING";


		/// <summary>
		/// judge object_type is aritchmetic type or not
		/// </summary>
		public static bool IsNumber(string object_type)
		{
			return (object_type == S16 || object_type == U16 ||
				object_type == S32 || object_type == U32 || object_type == F32 || IsIQBase(object_type));
		}

		/// <summary>
		/// judge object_type is unsigned type or not
		/// </summary>
		public static bool IsUnsigned(string object_type)
		{
			return (object_type == U32 || object_type == U16);
		}

		/// <summary>
		/// judge object_type is IQBase type or not
		/// </summary>
		public static bool IsIQBase(string object_type)
		{
			// A type code counts as IQBase when it starts with "Q", so "Q" alone and "Q15" both
			// match; any other code starting with "Q" matches too. Null input throws here.
			return (object_type.Length >= IQxx.Length && object_type.Substring(0, IQxx.Length) == IQxx);
		}

		/// <summary>
		/// Returns the number after the "Q" prefix, for example "Q15" gives 15. Plain "Q",
		/// non-numeric text or a value outside the Int16 range all give 0.
		/// </summary>
		public static short Base_of_IQBase(string object_type)
		{
			try
			{
				// Convert.ToInt16 on an empty string returns 0, and on bad text it throws, which
				// the catch turns into 0.
				return System.Convert.ToInt16(object_type.Substring(IQxx.Length));
			}
			catch 
			{
			}
			return 0;
		}

		/// <summary>
		/// transform object type to size (byte)
		/// </summary>
		public static int SizeOf(string object_type)
		{
			if (object_type == U16 || object_type == S16)
			{
				return 2;
			}
			else if (object_type == U32 || object_type == S32)
			{
				return 4;
			}
			else if (object_type == F32)
			{
				return 4;
			}
			else if (object_type == STRING)
			{
				// STRING objects take a fixed 32 bytes, and any unrecognised type code falls back
				// to the same 32-byte size.
				return 32;
			}
			else if (IsIQBase(object_type))
			{
				// Every IQBase code is treated as one 4-byte value, whatever its base number.
				return 4;
			}
			else
			{
				return 32;
			}
		}

		/// <summary>
		/// The position of each member is its numeric value, starting from 0, so reordering members
		/// changes any number stored or compared elsewhere.
		/// </summary>
		public enum TypeEnum
		{
			/// <summary>
			/// Unsigned int32
			/// 32 bits: 0~4,294,967,295
			/// </summary>
			_U32_ = 0,
			/// <summary>
			/// Signed int32
			/// 32 bits: -2147483648~2147483647
			/// </summary>
			_S32_,
			/// <summary>
			/// Unsiged int16;
			/// 16 bits: 0~65,535
			/// </summary>
			_U16_,
			/// <summary>
			/// Signed int16
			/// 16 bits: -32768~32767
			/// </summary>
			_S16_,
			/// <summary>
			/// Float32,
			/// IEEE-754 format (32 bits)
			/// 1-bit sign (s)
			/// 8-bit exponent (e)
			/// 23-bit mantissa (m)
			/// </summary>
			_F32_,

			/// <summary>
			/// IQBase format,
			/// integer.fraction number
			/// </summary>
			_IQ_,

			/// <summary>
			/// ascii char at least 1 byte,
			/// no numbers or symbols,
			/// unsigned 8 bits data
			/// </summary>
			_STRING_,
			_UNKNOWN_
		}

		/// <summary>
		/// S16 is tested before U16 and the rest, but since all matches are exact apart from the
		/// "Q" prefix, the order does not change the result.
		/// </summary>
		public static SV_ObjectType.TypeEnum ToTypeEnum(string object_type)
		{
			if (object_type == S16)
			{
				return SV_ObjectType.TypeEnum._S16_;
			}
			else if (object_type == U16)
			{
				return SV_ObjectType.TypeEnum._U16_;
			}
			else if (object_type == S32)
			{
				return SV_ObjectType.TypeEnum._S32_;
			}
			else if (object_type == U32)
			{
				return SV_ObjectType.TypeEnum._U32_;
			}
			else if (object_type == F32)
			{
				return SV_ObjectType.TypeEnum._F32_;
			}
			else if (object_type == STRING)
			{
				return SV_ObjectType.TypeEnum._STRING_;
			}
			else if (IsIQBase(object_type))
			{
				return SV_ObjectType.TypeEnum._IQ_;
			}
			else
			{
				return SV_ObjectType.TypeEnum._UNKNOWN_;
			}
		}

		public static string FromTypeEnumToString(SV_ObjectType.TypeEnum type)
		{
			switch (type)
			{
					case SV_ObjectType.TypeEnum._U32_:
					return SV_ObjectType.U32;
					case SV_ObjectType.TypeEnum._S32_:
					return SV_ObjectType.S32;
					case SV_ObjectType.TypeEnum._U16_:
					return SV_ObjectType.U16;
					case SV_ObjectType.TypeEnum._S16_:
					return SV_ObjectType.S16;
					case SV_ObjectType.TypeEnum._F32_:
					return SV_ObjectType.F32;
					case SV_ObjectType.TypeEnum._IQ_:
					// This maps back to the bare "Q" code, so the base number from a string such
					// as "Q15" is lost in a round trip.
					return SV_ObjectType.IQxx;
					case SV_ObjectType.TypeEnum._STRING_:
					return SV_ObjectType.STRING;
					default:
					return "UNKNOWN";
			}
		}


	}
}

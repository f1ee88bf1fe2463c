/*
 * Static helpers for text handling: byte-wise checksums, hex parsing and formatting,
 * one-character-per-byte string conversion, a busy-wait delay and the program directory.
 */
using System;

namespace Utilities
{
	public class Utils
	{
		public const string CR_LF = "\r\n";
		public Utils()
		{
		}

		public static UInt16 CheckSum( string inp )
		{
			UInt16 reVal = 0;

			// Adds the low byte of each character into a 16-bit sum that wraps on overflow; "AB"
			// gives 65+66 = 131, which CheckSumStr shows as 0083.
			for( int i = 0; i < inp.Length; i ++ )
				reVal += Convert.ToUInt16((byte)inp[i]);

			return reVal;
		}

		public static string CheckSumStr( string inp )
			{
		    return String.Format("{0:X4}", CheckSum( inp ) );
			}

		public static bool IsHexDigit(char ch)
			{
			ch = Char.ToUpper(ch);
			return ((Char.IsDigit(ch)) || ((ch>='A')&&(ch<='F')));
			}

		public static byte [] StringToByteArray( string str )
			{
			byte [] reVal = new byte [str.Length];
			for( int i = 0; i < str.Length; i ++ )
				reVal[i] = (byte)str[i];
			return reVal;
			}
		
		public static string ByteArrayToString( byte [] str )
			{
			string reVal = "";
			for( int i = 0; i < str.Length; i ++ )
				reVal = reVal + ( (char)str[i]); ;
			return reVal;
			}

		public static uint Str2Hex( string s )
		{
			uint r = 0;
			
			try
			{
			// Invalid or empty text falls back to 0, so a result of 0 can also mean a real zero.
			r = Convert.ToUInt32(s, 16);
			}
			catch
			{
			}

			return r;
	    }

		public static string ToString(uint x)
		{
			return String.Format("{0:X8}", x);
		}

		public static string HexSwap(string str)
		{
			// Swaps the two 4-character halves of an 8-digit hex string, so "12345678" becomes
			// "56781234"; shorter input throws.
			return str.Substring(4,4) + str.Substring(0,4);
		}

		public static void DelayUS( int microseconds)
		{
			DateTime start = DateTime.Now;
			long elapsed_us = 0;
					
			while (elapsed_us < microseconds)
				elapsed_us = (DateTime.Now.Ticks - start.Ticks)/10;
		}

		public static string GetProgramDirectory()
			{
			return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)+"\\";
			}
	}
}

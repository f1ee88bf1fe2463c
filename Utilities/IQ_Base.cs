/*
 * Holds a signed fixed-point number as a 32-bit integer whose low _base bits are the fraction, so
 * the real value is the raw integer divided by 2^_base; the constructors, hex_val, float_val and
 * ToString all read or write that same _hex.
 */
using System;

namespace Utilities
{
	public class IQ_Base
		{
		public const short DEFAULT_BASE = 30;

		protected int _hex;
		protected short _base;

		public IQ_Base( short _base )
			{
			this._base = _base;
			}

		public IQ_Base( short _base, uint _val )
			{
			this._base = _base;
			hex_val = _val;
			}

		public IQ_Base( short _base, string _val )
			{
			this._base = _base;
			_hex = Convert.ToInt32(_val,16);
			}

		public short Base()
			{ return _base; }

		public uint hex_val
			{
			get { return (uint)_hex; }
			set {_hex=(int)(value); }
			}

		public double float_val
			{
			// Divides the raw integer by 2^_base and rounds to 9 decimals; with base 30,
			// 0x20000000 gives 0.5.
			get { return Math.Round(Convert.ToDouble(_hex)/ Math.Pow( 2, this._base ),9); }
			set { ConvertFromDouble(value);}
			}

		public void ConvertFromDouble( double x )
			{ _hex = Convert.ToInt32(x * Math.Pow( 2, this._base )); }

		public static IQ_Base ConvertFromDouble( short _base, double x )
			{ 
			IQ_Base reVal = new IQ_Base(_base);
			reVal.ConvertFromDouble(x);
			return reVal;
			}

		public override string ToString()
		{
			return Utils.ToString((uint)_hex);
		}

		public static double MinValue(short _base)
			{ return - ( Math.Pow( 2, (31 - _base)) ); }

		public static double MaxValue( short _base)
			{ return ( Math.Pow( 2, (31 - _base)) - Math.Pow( 2, -_base) ); }
		};
}

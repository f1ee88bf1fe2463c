namespace ServoTools
{
	/// <summary>
	/// Holds an inclusive address range; end is the last address in the sector, not one past it.
	/// </summary>
	public class FlashSector
	{
		public string name = "";
		public uint start = 0;
		public uint end = 0;

		public FlashSector ( string name, uint start, uint end )
		{
			this.name = name;
			this.start = start;
			this.end = end;
		}

		public override string ToString ()
		{
			return string.Format( "Sector {0}:({1:X6}-{2:X6})", name, start, end );
		}

		/// <summary>
		/// Is an address within this sector
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public bool Includes ( uint address )
		{
			return ( address <= end && address >= start );
		}

		/// <summary>
		/// Does an address blob overlap this sector
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <returns></returns>
		public bool Overlap ( uint start, uint end )
		{
			// Inclusive on both ends: a range 0x10-0x20 overlaps a sector 0x20-0x30.
			return ( start <= this.end && end >= this.start );
		}
	}
}

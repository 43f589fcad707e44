/*
 * Hands out pseudo-random entry indexes by cycling through a fixed table of 256 16-bit values,
 * read once from an embedded resource, and shifting each value by an offset taken from the start
 * time.
 */
using System;
using System.IO;

namespace ZensaTra.Scheduler
{
	internal class SchedulerRNG
	{
		private ushort _offset = 0;
		private int _entryCount = 0;
		private int _currPos = 0;
		private static ushort[] __randoms;

		static SchedulerRNG()
		{
			BinaryReader br = new BinaryReader( typeof( SchedulerRNG ).Assembly.GetManifestResourceStream( "ZensaTra.Scheduler.randoms.bin" ) );
			__randoms = new ushort[256];
			for ( int i = 0; i < __randoms.Length; i++ )
			{
				__randoms[i] = br.ReadUInt16();
			}
			br.Close();
		}

		internal SchedulerRNG( DateTime start, int totalNumberOfEntries )
		{
			int offset = ( start - new DateTime( 2010, 1, 1 ) ).Minutes;
			_offset = (ushort)( offset & ushort.MaxValue );
			_entryCount = totalNumberOfEntries;
		}

		/// <summary>
		/// Example: a table value of 65530 plus an offset of 10 wraps to 4 in the ushort cast, and
		/// 4 % 3 entries gives index 1.
		/// </summary>
		public int GetNext()
		{
			ushort val = (ushort)( __randoms[_currPos++] + _offset );
			if ( _currPos >= __randoms.Length )
				_currPos = 0;

			return val % _entryCount;
		}
	}
}

using System;

namespace RenvaTec.Data.Binary
{
	/// <summary>
	/// The DP3 image the mivalia_g28v01 logger sends in 4096-byte blocks: a .mivalia header and records,
	/// then 0xFF fill. Records are read up to the first one that is all fill.
	/// </summary>
	public class Dp3g28Binary : Dp3Binary
	{
		public override void parse(byte[] ary, double fromUnixtimeMs = 0, double durationMs = double.MaxValue)
		{
			int end = BitConverter.ToInt32(ary, 128);
			if (end == 0) {
				end = 0x100;
			}
			while (end + 16 <= ary.Length && Array.FindIndex(ary, end, 16, b => b != 0xFF) >= 0) {
				end += 16;
			}
			Array.Resize(ref ary, end);
			base.parse(ary, fromUnixtimeMs, durationMs);
		}
	}
}

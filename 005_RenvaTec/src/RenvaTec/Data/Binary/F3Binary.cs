using System;

namespace RenvaTec.Data.Binary
{
	/// <summary>
	/// The .f3 format; no reader for it exists.
	/// </summary>
	public class F3Binary : IBinary
	{
		public override void parse(byte[] ary, double fromUnixtimeMs = 0, double durationMs = double.MaxValue)
		{
			throw new NotImplementedException("file ext, is not impl. .f3");
		}
	}
}

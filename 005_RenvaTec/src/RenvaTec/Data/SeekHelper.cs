namespace RenvaTec.Data
{
	/// <summary>
	/// The row a lookup ended on; the next lookup starts there, as playback moves a little per tick.
	/// </summary>
	public class SeekHelper
	{
		public int idx = 0;
	}
}

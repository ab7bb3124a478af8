namespace FensaTo.net
{
	/// <summary>Visits each opened log and registers its runs.</summary>
	public abstract class Dp3LogfileDataSplitter
	{
		public abstract void visit(Dp3BinFileReader data);
	}
}

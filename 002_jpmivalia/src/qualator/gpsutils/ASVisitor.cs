/*
 * Subclasses implement visit to handle one AutoStatusElements collection per call.
 */
namespace jp.mivalia.qualator.gpsutils
{
	public abstract class ASVisitor : java.lang.Object
	{
		public abstract void visit(AutoStatusElements elements);
	}
}

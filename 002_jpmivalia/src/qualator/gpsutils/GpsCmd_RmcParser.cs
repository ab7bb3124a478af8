/*
 * A GpsCommand subclass whose members are all empty: it sends no command and ignores received
 * lines and palityErrorOccored.
 */
using System;
using IKVM.Runtime;
using java.lang;
namespace jp.mivalia.qualator.gpsutils
{
	
	public class GpsCmd_RmcParser:GpsCommand
	{
		public GpsCmd_RmcParser()
		{
		}
		
		internal override System.String getCommand()
		{
			return null;
		}
		
		public override void  palityErrorOccored()
		{
		}
		
		internal override void  Receive(System.String line)
		{
		}
	}
}

/*
 * Abstract base for GPS commands, where subclasses supply the command text and handle received
 * lines and palityErrorOccored. An integer id, set through setId, decides whether two commands
 * match.
 */
using System;
using IKVM.Runtime;
using java.lang;
namespace jp.mivalia.qualator.gpsutils
{
	
	public abstract class GpsCommand : java.lang.Object
	{
		internal int m_id = 0;

		
		abstract internal  void  Receive(System.String line);
		abstract internal  System.String getCommand();
		public abstract  void  palityErrorOccored();
		
		public virtual  void  setId(int id)
		{
			m_id = id;
		}
		
		/// <summary>
		/// Compares only m_id, so commands of different subclasses with equal ids count as the
		/// same; other must not be null.
		/// </summary>
		public virtual  java.lang.Boolean isSame(GpsCommand other)
		{
			if (m_id == other.m_id)
			{
				return java.lang.Boolean.valueOf(true);
			}
			else
			{
				return java.lang.Boolean.valueOf(false);
			}
		}
	}
}

namespace jp.mivalia.qualator.gpsutils
{
	/// <summary>
	/// 認証済みの番号を返します。認証情報はどこにも記録されていないので、常に0（未認証）です。
	/// </summary>
	public class LicenseSingleton : java.lang.Object
	{
		private static LicenseSingleton m_instance = null;

		public static LicenseSingleton getInstance()
		{
			if (m_instance == null)
			{
				m_instance = new LicenseSingleton();
			}
			return m_instance;
		}

		/// <summary>
		/// Constant 0. Being virtual, only a subclass can return anything else.
		/// </summary>
		public virtual int getActivatedNumber()
		{
			return 0;
		}
	}
}

namespace QuavoZa
{
	/// <summary>
	/// The host a program registers with setPlatform. Without one, messages and saves are dropped.
	/// </summary>
	public static class Platform
	{
		private static IPlatform platform;

		public static void setPlatform(IPlatform p)
		{
			platform = p;
		}

		public static void console(string msg)
		{
			if (platform != null) {
				platform.console(msg);
			}
		}

		public static void saveBin(string path, byte[] bytes)
		{
			if (platform != null) {
				platform.saveBin(path, bytes);
			}
		}
	}
}

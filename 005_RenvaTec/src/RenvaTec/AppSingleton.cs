namespace RenvaTec
{
	/// <summary>
	/// The application's AnalyzeVm: the readers report progress into it and take their origin from its
	/// course (poi).
	/// </summary>
	public class AppSingleton
	{
		private static readonly AppSingleton instance = new AppSingleton();

		public AppVm.AnalyzeVm analyzeVm { get; private set; } = new AppVm.AnalyzeVm();

		public static AppSingleton getInstance()
		{
			return instance;
		}
	}
}

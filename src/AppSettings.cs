namespace Singletonhood
{
	// The app's store identity: its ID on the app store (the review page) and the version of this build.
	public static class AppSettings
	{
		public const string AppID = "YOUR_APP_STORE_ID";
		public const string Version = "1.0";
	}
}

using System.IO;

// Cloud documents through the cloud plug-in: the game's documents live in the Documents folder of
// the account's container; a copy of one at the container's root is not the document store's.
public static class CloudUtils
{
	private const string c_documentsFolder = "Documents";

	// the player's cloud sync option and a signed-in cloud account
	public static bool DocumentStoreAvailable
	{
		get { return Settings.CloudSync && iCloudBinding.documentStoreAvailable(); }
	}

	public static string CloudFilePath( string _filename )
	{
		return Path.Combine( iCloudBinding.ubiquityContainerPath(), c_documentsFolder, _filename );
	}

	public static void DeleteUnmanagedCloudFile( string _filename )
	{
		string path = Path.Combine( iCloudBinding.ubiquityContainerPath(), _filename );
		if( File.Exists(path) )
		{
			File.Delete( path );
		}
	}

	public static void StartDownload( string _filename )
	{
		iCloudBinding.startDownload( _filename );
	}
}

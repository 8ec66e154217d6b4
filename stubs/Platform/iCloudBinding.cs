// Stand-in for the cloud-documents plug-in's static binding: the account's container is a folder
// (PlatformHost.CloudContainer, else one under persistentDataPath) whose Documents folder holds the
// documents, all of them downloaded.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class iCloudBinding
{
	// whether the device is signed in to the cloud (PlatformHost.CloudAccount)
	public static bool documentStoreAvailable()
	{
		return PlatformHost.CloudAccount;
	}

	// the local folder of the account's container, null without an account
	public static string ubiquityContainerPath()
	{
		if( !PlatformHost.CloudAccount )
		{
			return null;
		}
		Directory.CreateDirectory( DocumentsPath() );
		return ContainerPath();
	}

	public static bool isFileInCloud( string _filename )
	{
		return PlatformHost.CloudAccount && File.Exists( Path.Combine(DocumentsPath(), _filename) );
	}

	public static bool isFileDownloaded( string _filename )
	{
		return isFileInCloud( _filename );
	}

	// the document is already on the device: the store tells that it is downloaded
	public static void startDownload( string _filename )
	{
		if( isFileInCloud(_filename) )
		{
			List<iCloudManager.iCloudDocument> documents = new List<iCloudManager.iCloudDocument>();
			documents.Add( new iCloudManager.iCloudDocument { filename = _filename, isDownloaded = true } );
			iCloudManager.OnDocumentStoreUpdated( documents );
		}
	}

	private static string ContainerPath()
	{
		return PlatformHost.CloudContainer ?? Path.Combine( Application.persistentDataPath, "iCloud" );
	}

	private static string DocumentsPath()
	{
		return Path.Combine( ContainerPath(), "Documents" );
	}
}

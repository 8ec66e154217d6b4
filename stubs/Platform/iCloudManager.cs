// Stand-in for the cloud-documents plug-in's manager: its event telling that documents in the
// store changed, with each document's name and whether it is downloaded.
using System;
using System.Collections.Generic;
using UnityEngine;

public class iCloudManager : MonoBehaviour
{
	public class iCloudDocument
	{
		public string filename;
		public bool isDownloaded;
	}

	public static event Action<List<iCloudDocument>> documentStoreUpdatedEvent;

	internal static void OnDocumentStoreUpdated( List<iCloudDocument> _documents )
	{
		if( documentStoreUpdatedEvent != null )
		{
			documentStoreUpdatedEvent( _documents );
		}
	}
}

using System;
using UnityEngine;

// The devices allowed to share results, by their unique identifier.
public class TrustedDeviceList : ScriptableObject
{
	public string[] m_deviceIDs = new string[0];

	public bool IsThisDeviceTrusted()
	{
		return Array.IndexOf( m_deviceIDs, SystemInfo.deviceUniqueIdentifier ) >= 0;
	}
}

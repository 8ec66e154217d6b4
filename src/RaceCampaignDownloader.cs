/*
 * Queues a cloud download for each campaign assigned in the serialized array when the component
 * starts, leaving the fetch itself to RaceCampaignSave.
 */
using System;
using UnityEngine;

//------------------------------------------------------------------------------
/*
	Prefetches campaign data from the cloud.
*/
//------------------------------------------------------------------------------
public class RaceCampaignDownloader : MonoBehaviour 
{
	void Start()
	{
		//Schedule the downloads.
		for (Int32 i = 0; i < m_campaigns.Length; ++i)
		{
			RaceCampaignSave.StartCloudDownloadForCampaign(m_campaigns[i]);
		}
	}
	
	public RaceCampaign[]   m_campaigns;
};

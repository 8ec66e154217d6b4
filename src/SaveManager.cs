/*
 * Creates one RaceCampaignSave, on its own child object, for each configured campaign and keys it
 * by campaign name. It serves as those saves' manager, so they can ask for totals across campaigns
 * and trigger updates of one another. The first campaign's save is the main one and holds the nut
 * total and its leaderboard. Points for single-player campaigns are summed over all single-player
 * saves, while other campaigns report only their own.
 */
using System;
using UnityEngine;

public class SaveManager : MonoBehaviour, RaceCampaignSave.IManager {
    private MapList<string, RaceCampaignSave> m_saves;

    public RaceCampaign[] m_campaigns;

    private RaceCampaignSave MainSave {
        get;
        set;
    }
	
	void Awake() {
        m_saves = new MapList<string, RaceCampaignSave>();
        for ( int i = 0; i < m_campaigns.Length; i++ ) {
            // Each save lives on a child object named after its campaign.
            GameObject go = new GameObject( m_campaigns[i].name );
            go.transform.parent = transform;
            RaceCampaignSave save = go.AddComponent<RaceCampaignSave>();
            if ( i == 0 ) {
                // first campaign is the main one
                MainSave = save;
            }
            save.SetCampaign( m_campaigns[i], this, true );
            m_saves.Add( m_campaigns[i].name, save );
        }

        // force initial save data update
        foreach ( MapList<string, RaceCampaignSave>.Item item in m_saves ) {
            item.Value.UpdateSaveDataManaged( true );
        }
    }

	void Start() {
    }

    public RaceCampaignSave GetSave( RaceCampaign _campaign ) {
        RaceCampaignSave save = null;
        // Returns null when no save exists under the campaign's name.
        m_saves.TryGetValue( _campaign.name, out save );
        return save;
    }

    public void AddTotalNuts( long _numNuts ) {
        RaceCampaignSave save = MainSave;
        // The leaderboard is updated only when the main save reports a change, its campaign has a
        // leaderboard, and a SocialManager sits on this same object.
        if ( save.UpdateTotalNuts( _numNuts ) ) {
            if ( save.Campaign.m_totalNutsLeaderboard != null ) {
                SocialManager social = GetComponent<SocialManager>();
                if ( social != null ) {
                    social.UpdateScore( save.Campaign.m_totalNutsLeaderboard, save.TotalNuts, false );
                }
            }
        }
    }

    #region IManager
    public void OnUpdateSaveData( RaceCampaignSave _save ) {
        foreach ( MapList<string, RaceCampaignSave>.Item item in m_saves ) {
            // The save that triggered this call is skipped; every other save is refreshed.
            if ( item.Value != _save ) {
                // don't trigger a save, we don't require anything of other saves that _save hasn't already got
                // their save will be updated next time we save
                item.Value.UpdateSaveDataManaged( true );
            }
        }
    }

    public int GetTotalPointsScored( RaceCampaignSave _save ) {
        // Single-player campaigns share one pool: with two such saves scoring 30 and 45, each
        // reports 75.
        if ( _save.Campaign.m_type == RaceCampaign.Type.SinglePlayer ) {
            int points = 0;
            foreach ( MapList<string, RaceCampaignSave>.Item item in m_saves ) {
                if ( item.Value.Campaign.m_type == RaceCampaign.Type.SinglePlayer ) {
                    points += item.Value.PointsScored;
                }
            }
            return points;
        }

        return _save.PointsScored;
    }

    public int GetTotalPointsAvailable( RaceCampaignSave _save ) {
        if ( _save.Campaign.m_type == RaceCampaign.Type.SinglePlayer ) {
            int points = 0;
            foreach ( MapList<string, RaceCampaignSave>.Item item in m_saves ) {
                if ( item.Value.Campaign.m_type == RaceCampaign.Type.SinglePlayer ) {
                    points += item.Value.PointsAvailable;
                }
            }
            return points;
        }

        return _save.PointsAvailable;
    }

    public void OnAccessAllAreas() {
        foreach ( MapList<string, RaceCampaignSave>.Item item in m_saves ) {
            // Unlocking is limited to single-player campaigns, and each is refreshed at once.
            if ( item.Value.Campaign.m_type == RaceCampaign.Type.SinglePlayer ) {
                item.Value.LocksDisabled = true;
                item.Value.UpdateSaveDataManaged( true );
            }
        }
    }
    #endregion
}

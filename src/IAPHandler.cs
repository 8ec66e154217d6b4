/*
 * Applies in-app purchases. On a restore or product-list update, every product the
 * InAppPurchaseManager reports as purchased has its handler method invoked by name on this
 * GameObject via SendMessage, with -1 as the argument. AccessAllAreas is one such handler: it
 * unlocks through the scene's GameManager, or else through each listed campaign's save data.
 */
using UnityEngine;

public class IAPHandler : MonoBehaviour
{
    InAppPurchaseManager m_iapManager;
    ProductInfo[] m_products;
    public RaceCampaign[] m_singlePlayerCampaigns;

	private void Start()
    {
        m_iapManager = InAppPurchaseManager.Get;
        m_products = m_iapManager.m_products;
	}

    private void OnDestroy()
    {
    }

    private void Cancel( string _reason )
    {
    }

    private void Fail( string _error )
    {
    }

    private void Restore()
    {
        foreach( ProductInfo p in m_products )
        {
            if( m_iapManager.IsPurchased( p ) )
                SendMessage( p.m_handlerMethod, -1 );
        }
    }

    private void ProductListUpdated()
    {
        Restore();
    }

    private ProductInfo FindProduct( string _id )
    {
        foreach( ProductInfo p in m_products )
        {
            if( p.ID == _id )
                return p;
        }

        return null;
    }
	
    private void AccessAllAreas( int _quanitity )
    {
        bool consumed = false;

        GameObject raceControl = GameObject.FindGameObjectWithTag( "RaceControl" );
        if( raceControl != null )
        {
            GameManager manager = raceControl.GetComponent<GameManager>();
            if( manager != null )
            {
                consumed = manager.OnAccessAllAreas();
            }
        }

        // If no GameManager takes the unlock, each campaign is rewritten with locks disabled
        // through a temporary RaceCampaignSave component. That component is destroyed once its
        // save data is updated.
        if( !consumed )
        {
            foreach( RaceCampaign campaign in m_singlePlayerCampaigns )
            {
                RaceCampaignSave save = gameObject.AddComponent<RaceCampaignSave>();
                save.SetCampaign( campaign, (RaceCampaignSave.IManager)null );
                save.LocksDisabled = true;
                save.UpdateSaveData();

                Destroy( save );
            }
        }
    }
}

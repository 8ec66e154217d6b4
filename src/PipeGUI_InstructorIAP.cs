using UnityEngine;
using System.Collections;

[RequireComponent(typeof(PipeGUI_InstructorSpeech))]
public class PipeGUI_InstructorIAP : MonoBehaviour
{
	
	private PipeGUI_InstructorSpeech m_speech;
	private InAppPurchaseManager m_iapManager;
	private LoadscreenManager m_loadscreen;
	
	private bool m_insideIAPBlock = false;
	
	public ProductInfo m_productInfo;
	public UIButton m_purchaseButton;
	
	void Awake ()
	{
		m_iapManager = InAppPurchaseManager.Get;
		m_speech = GetComponent<PipeGUI_InstructorSpeech>();
		
		GameObject persistantGUI = GameObject.Find("PersistentGUI");
		
		if (persistantGUI != null)
		{
			PersistentGUI gui = persistantGUI.GetComponent<PersistentGUI>();
			
			if (gui != null)
			{
				m_loadscreen = gui.m_loadscreen;
			}
		}
	}
	
	public bool IAPAvailable
	{
		get {
			// Offered only when a product is set, the store reports it available and it has not
			// already been bought.
			if (m_productInfo != null && m_iapManager != null && m_iapManager.IsProductAvailable(m_productInfo) && !m_iapManager.IsPurchased(m_productInfo))
			{
				return true;
			}
		
			return false;
		}
	}
	
	public IEnumerator DisplayAndWait(string _message, string _alternate) 
	{
		gameObject.active = true;
		m_speech.AllowClickToClose = true;
	
		bool useIAP = IAPAvailable;
		
		m_purchaseButton.controlIsEnabled = useIAP;
		
		// _alternate is shown when no purchase can be offered, and the purchase button is
		// disabled.
		string msg = useIAP? _message: _alternate;
		
		yield return StartCoroutine(m_speech.DisplayAndWait(msg, "Tap", useIAP));
	}
	
	private void OnIAPPurchased()
	{
		if (m_iapManager != null)
		{
			// Set before Purchase so we can tell if OnPurchase already ran inside that call and
			// cleared the flag.
			m_insideIAPBlock = true;
			
			if (m_iapManager.Purchase(m_productInfo, OnPurchase))
			{
				//We now need us to stay awake until the purchase is complete!
				if (m_insideIAPBlock)
				{
					//We are still in the block, so we need to block until we are done, and display to the user.
					m_speech.AllowClickToClose = false;
					m_purchaseButton.controlIsEnabled = false;
					
					if (m_loadscreen != null)
					{
						StartCoroutine(m_loadscreen.ShowSystemBusy(true, 0.2f));
					}
					
					Platform.ShowActivity();
				}
				
				return;
			}
			else
			{
				m_insideIAPBlock = false;
			}
		}
		
		// Reached only when there is no manager or Purchase returned false.
		m_speech.Hide();
	}
	
	public void OnPurchase(InAppPurchaseManager.PurchaseStatus _status)
	{
		// Re-enables closing that was locked while the purchase was pending, then hides the
		// dialog.
		m_speech.AllowClickToClose = true;
		m_speech.Hide();
		Platform.HideActivity();
		
		if (m_loadscreen != null)
		{
			// Run on the load screen: the bubble deactivates as it hides, which would stop the fade.
			m_loadscreen.StartCoroutine(m_loadscreen.ShowSystemBusy(false, 0.2f));
		}
		
		m_insideIAPBlock = false;
	}
}

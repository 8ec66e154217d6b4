// The social part of the stage: the services that the game's own object (tagged RaceControl,
// holding GameManager and RaceManager) carries: the game service, the store with its product (the
// asset src/Resources/Store/AccessAllAreas) and the play counter. The builder of that object calls
// AddSocialServices on it.
using UnityEngine;

namespace Example
{
	public static partial class Stage
	{
		public const string c_accessAllAreasProduct = "Store/AccessAllAreas";

		public static void AddSocialServices( GameObject _raceControl )
		{
			_raceControl.AddComponent<SocialManager>().m_initialiseTwitter = true;
			InAppPurchaseManager iap = _raceControl.AddComponent<InAppPurchaseManager>();
			iap.m_products = new[] { (ProductInfo)Resources.Load( c_accessAllAreasProduct, typeof( ProductInfo ) ) };
			_raceControl.AddComponent<GameObserver>();
		}
	}
}

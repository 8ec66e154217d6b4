// The social part of the stage: the store's product, and the services that the game's own object
// (tagged RaceControl, holding GameManager and RaceManager) carries: the game service, the store
// and the play counter. The builder of that object calls AddSocialServices on it.
using UnityEngine;

namespace Example
{
	public static partial class Stage
	{
		public const string c_accessAllAreasProduct = "Store/AccessAllAreas";

		static partial void RegisterSocial()
		{
			ProductInfo accessAllAreas = ScriptableObject.CreateInstance<ProductInfo>();
			accessAllAreas.m_id = "accessallareas";
			accessAllAreas.m_handlerMethod = "AccessAllAreas";
			EngineHost.RegisterResource( c_accessAllAreasProduct, accessAllAreas );
		}

		public static void AddSocialServices( GameObject _raceControl )
		{
			_raceControl.AddComponent<SocialManager>().m_initialiseTwitter = true;
			InAppPurchaseManager iap = _raceControl.AddComponent<InAppPurchaseManager>();
			iap.m_products = new[] { (ProductInfo)Resources.Load( c_accessAllAreasProduct, typeof( ProductInfo ) ) };
			_raceControl.AddComponent<GameObserver>();
		}
	}
}

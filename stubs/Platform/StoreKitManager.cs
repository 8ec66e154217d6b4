// Stand-in for the store plug-in's manager: the object that receives the store's answers and
// raises them as static events, a frame after the request.
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreKitManager : PluginManager<StoreKitManager>
{
	public static event Action<List<StoreKitProduct>> productListReceived;
	public static event Action<StoreKitTransaction> purchaseSuccessful;
	public static event Action<string> purchaseFailed;
	public static event Action restoreTransactionsFinished;

	internal static void OnProductListReceived( List<StoreKitProduct> _products ) { if( productListReceived != null ) productListReceived( _products ); }
	internal static void OnPurchaseSuccessful( StoreKitTransaction _transaction ) { if( purchaseSuccessful != null ) purchaseSuccessful( _transaction ); }
	internal static void OnPurchaseFailed( string _error ) { if( purchaseFailed != null ) purchaseFailed( _error ); }
	internal static void OnRestoreTransactionsFinished() { if( restoreTransactionsFinished != null ) restoreTransactionsFinished(); }
}

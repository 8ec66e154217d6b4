// Stand-in for the store plug-in's static binding. It takes no payment: a purchase fails unpaid
// unless the account already owns the product (PlatformHost.MarkBought), and a restore brings back
// only what the account owns. Answers come through StoreKitManager's events a frame later, a
// purchase's about a second later.
using System.Collections.Generic;

public static class StoreKitBinding
{
	private const float c_purchaseTime = 1.0f;

	// transactions this device has received, as the plug-in saves them
	internal static readonly List<StoreKitTransaction> s_savedTransactions = new List<StoreKitTransaction>();

	public static bool canMakePayments()
	{
		return true;
	}

	// every product the game asks for is one the store offers
	public static void requestProductData( string[] _productIdentifiers )
	{
		StoreKitManager.Answer( () =>
		{
			List<StoreKitProduct> products = new List<StoreKitProduct>();
			foreach( string id in _productIdentifiers )
			{
				products.Add( new StoreKitProduct { productIdentifier = id } );
			}
			StoreKitManager.OnProductListReceived( products );
		} );
	}

	// a purchase is answered after about a second, as the store takes a while to answer
	public static void purchaseProduct( string _productIdentifier, int _quantity )
	{
		StoreKitManager.Answer( () =>
		{
			if( !PlatformHost.s_bought.Contains(_productIdentifier) )
			{
				StoreKitManager.OnPurchaseFailed( "Payment not made: this store takes no payment" );
				return;
			}
			StoreKitManager.OnPurchaseSuccessful( Save(_productIdentifier, _quantity) );
		}, c_purchaseTime );
	}

	public static void restoreCompletedTransactions()
	{
		StoreKitManager.Answer( () =>
		{
			foreach( string id in PlatformHost.s_bought )
			{
				Save( id, 1 );
			}
			StoreKitManager.OnRestoreTransactionsFinished();
		} );
	}

	public static List<StoreKitTransaction> getAllSavedTransactions()
	{
		return new List<StoreKitTransaction>( s_savedTransactions );
	}

	private static StoreKitTransaction Save( string _productIdentifier, int _quantity )
	{
		StoreKitTransaction transaction = new StoreKitTransaction { productIdentifier = _productIdentifier, quantity = _quantity };
		s_savedTransactions.Add( transaction );
		return transaction;
	}
}

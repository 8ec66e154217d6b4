/*
 * Keeps one instance that Awake publishes through Get and that hooks four store events, which
 * OnDestroy unhooks. Start asks the store about the IDs of m_products, and the reply fills the
 * list that IsProductAvailable checks. Purchase sets a busy flag and keeps the caller's callback.
 * The success or failure event clears both in EndPurchase before calling back, so another purchase
 * is refused until the store answers. A restore keeps its own callback, called with true when the
 * store reports it finished.
 */
using System.Collections.Generic;
using UnityEngine;

// The game's side of the store: asks the store for its products, buys one at a time and restores
// what the account owns. The handlers on its object (IAPHandler) get the product's handler method
// on a purchase, "Fail" when one fails, "Restore" after a restore and "ProductListUpdated".
public class InAppPurchaseManager : MonoBehaviour
{
	public enum PurchaseStatus
	{
		Purchased,
		Failed
	}

	public delegate void OnPurchaseComplete( PurchaseStatus _status );
	public delegate void OnRestoreComplete( bool _success );

	/// <summary>
	/// Set by the last instance to wake, and cleared only by that same instance when it is
	/// destroyed.
	/// </summary>
	private static InAppPurchaseManager s_instance;

	/// <summary>
	/// Filled only by the store's product list reply, so no product is available before that reply
	/// arrives.
	/// </summary>
	private List<string> m_availableProductIDs = new List<string>();
	private bool m_isPurchasing;
	private OnPurchaseComplete m_onPurchaseComplete;
	private OnRestoreComplete m_onRestoreComplete;

	public ProductInfo[] m_products = new ProductInfo[0];

	public static InAppPurchaseManager Get { get { return s_instance; } }

	private void Awake()
	{
		s_instance = this;

		gameObject.AddComponent<StoreKitManager>();
		// These events are static, which is why OnDestroy removes the same four handlers.
		StoreKitManager.productListReceived			+= OnProductListReceived;
		StoreKitManager.purchaseSuccessful			+= OnPurchaseSuccessful;
		StoreKitManager.purchaseFailed				+= OnPurchaseFailed;
		StoreKitManager.restoreTransactionsFinished	+= OnRestoreTransactionsFinished;
	}

	private void Start()
	{
		string[] productIDs = new string[m_products.Length];
		for( int i = 0; i < m_products.Length; ++i )
		{
			productIDs[i] = m_products[i].ID;
		}
		StoreKitBinding.requestProductData( productIDs );
	}

	private void OnDestroy()
	{
		StoreKitManager.productListReceived			-= OnProductListReceived;
		StoreKitManager.purchaseSuccessful			-= OnPurchaseSuccessful;
		StoreKitManager.purchaseFailed				-= OnPurchaseFailed;
		StoreKitManager.restoreTransactionsFinished	-= OnRestoreTransactionsFinished;

		if( s_instance == this )
		{
			s_instance = null;
		}
	}

	public bool IsProductAvailable( ProductInfo _product )
	{
		// Needs both the device to allow payments and the ID to be in the latest product list.
		return StoreKitBinding.canMakePayments() && m_availableProductIDs.Contains( _product.ID );
	}

	public bool IsPurchased( ProductInfo _product )
	{
		// Reads the store's saved transactions, so a purchase restored or made earlier counts as
		// owned.
		foreach( StoreKitTransaction transaction in StoreKitBinding.getAllSavedTransactions() )
		{
			if( transaction.productIdentifier == _product.ID )
			{
				return true;
			}
		}
		return false;
	}

	// false when the product can't be bought now; else _onComplete is called when the store answers
	public bool Purchase( ProductInfo _product, OnPurchaseComplete _onComplete )
	{
		// Only one purchase at a time: a call made while waiting returns false and leaves the
		// first callback in place.
		if( m_isPurchasing || !IsProductAvailable(_product) )
		{
			return false;
		}

		m_isPurchasing = true;
		m_onPurchaseComplete = _onComplete;
		StoreKitBinding.purchaseProduct( _product.ID, 1 );
		return true;
	}

	public void RestoreCompletedTransactions( OnRestoreComplete _onComplete )
	{
		// A second restore before the first finishes replaces this callback, so only the latest
		// caller is told.
		m_onRestoreComplete = _onComplete;
		StoreKitBinding.restoreCompletedTransactions();
	}

	private void OnProductListReceived( List<StoreKitProduct> _products )
	{
		// Replaced whole on each reply, so an ID the store stops returning becomes unavailable.
		m_availableProductIDs.Clear();
		foreach( StoreKitProduct product in _products )
		{
			m_availableProductIDs.Add( product.productIdentifier );
		}
		SendMessage( "ProductListUpdated", SendMessageOptions.DontRequireReceiver );
	}

	private void OnPurchaseSuccessful( StoreKitTransaction _transaction )
	{
		Debug.Log( string.Format("IAP: Purchased {0}", _transaction.productIdentifier) );
		foreach( ProductInfo product in m_products )
		{
			if( product.ID == _transaction.productIdentifier )
			{
				// Every entry in m_products with a matching ID gets its handler called with the
				// quantity, so duplicate entries each fire.
				SendMessage( product.m_handlerMethod, _transaction.quantity, SendMessageOptions.DontRequireReceiver );
			}
		}
		EndPurchase( PurchaseStatus.Purchased );
	}

	private void OnPurchaseFailed( string _error )
	{
		Debug.Log( string.Format("IAP: Purchase failed ({0})", _error) );
		SendMessage( "Fail", _error, SendMessageOptions.DontRequireReceiver );
		EndPurchase( PurchaseStatus.Failed );
	}

	private void EndPurchase( PurchaseStatus _status )
	{
		// The callback and busy flag are cleared before the call, so the callback itself may start
		// another purchase.
		OnPurchaseComplete onComplete = m_onPurchaseComplete;
		m_onPurchaseComplete = null;
		m_isPurchasing = false;
		if( onComplete != null )
		{
			onComplete( _status );
		}
	}

	private void OnRestoreTransactionsFinished()
	{
		Debug.Log( "IAP: Restored purchases" );
		SendMessage( "Restore", SendMessageOptions.DontRequireReceiver );

		OnRestoreComplete onComplete = m_onRestoreComplete;
		m_onRestoreComplete = null;
		if( onComplete != null )
		{
			// Always reports success, since only the finished event reaches here.
			onComplete( true );
		}
	}
}

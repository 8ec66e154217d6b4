// Stand-in for the store plug-in's manager: the object that receives the store's answers and
// raises them as static events, a frame after the request.
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreKitManager : MonoBehaviour
{
	public static event Action<List<StoreKitProduct>> productListReceived;
	public static event Action<StoreKitTransaction> purchaseSuccessful;
	public static event Action<string> purchaseFailed;
	public static event Action restoreTransactionsFinished;

	private static StoreKitManager s_instance;
	private readonly Queue<Action> m_answers = new Queue<Action>();

	// an answer is lost when no manager is there to receive it
	internal static void Answer( Action _answer )
	{
		if( s_instance != null )
		{
			s_instance.m_answers.Enqueue( _answer );
		}
	}

	private void Awake()
	{
		s_instance = this;
	}

	private void OnDestroy()
	{
		if( s_instance == this )
		{
			s_instance = null;
		}
	}

	private void Update()
	{
		for( int count = m_answers.Count; count > 0; --count )
		{
			m_answers.Dequeue()();
		}
	}

	internal static void OnProductListReceived( List<StoreKitProduct> _products ) { if( productListReceived != null ) productListReceived( _products ); }
	internal static void OnPurchaseSuccessful( StoreKitTransaction _transaction ) { if( purchaseSuccessful != null ) purchaseSuccessful( _transaction ); }
	internal static void OnPurchaseFailed( string _error ) { if( purchaseFailed != null ) purchaseFailed( _error ); }
	internal static void OnRestoreTransactionsFinished() { if( restoreTransactionsFinished != null ) restoreTransactionsFinished(); }
}

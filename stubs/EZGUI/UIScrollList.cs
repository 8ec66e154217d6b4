// Stand-in for the sprite UI framework's scrolling list (EZGUI UIScrollList, UIListItemContainer,
// PrefabListItem): items are copies of a prefab parented under the list; scrolling to an item
// moves the scroll position over game time, then snaps to it and calls the item-snapped delegates.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Items are instantiated and parented under the list but never positioned, clipped or dragged,
/// unlike EZGUI, which lays them out along the list. The scroll position here counts items rather
/// than running from 0 to 1 as in EZGUI: with three items, ScrollToItem(2, t) eases it from its
/// current value to 2.
/// </summary>
[Serializable]
public class PrefabListItem
{
	public GameObject item;
}

public class UIListItemContainer : MonoBehaviour, IUIListObject
{
	internal UIScrollList m_list;

	public UIScrollList GetScrollList()
	{
		return m_list;
	}
}

public class UIScrollList : MonoBehaviour, IHostControl
{
	public PrefabListItem[] prefabItems = new PrefabListItem[0];
	[SerializeField]
	bool m_controlIsEnabled = true;
	List<UIListItemContainer> m_items = new List<UIListItemContainer>();
	UIListItemContainer m_snapped;
	ItemSnappedDelegate m_itemSnapped;
	// The scroll position in items: 0 shows the first, 1 the second, ...
	float m_scrollPos;
	float m_scrollFrom;
	UIListItemContainer m_scrollTarget;
	float m_scrollTime;
	float m_scrollElapsed;

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public int Count
	{
		get { return m_items.Count; }
	}

	public IUIListObject SnappedItem
	{
		get { return m_snapped; }
	}

	public float ScrollPosition
	{
		get { return m_scrollPos; }
	}

	public IUIListObject CreateItem( GameObject _prefab )
	{
		GameObject go = (GameObject)Instantiate( _prefab );
		UIListItemContainer item = go.GetComponent<UIListItemContainer>();
		if ( item == null )
		{
			Debug.LogError( "Prefab \"" + _prefab.name + "\" has no list item component (UIListItemContainer)." );
			Destroy( go );
			return null;
		}
		go.transform.SetParent( transform, false );
		go.SetActive( true );
		item.m_list = this;
		m_items.Add( item );
		return item;
	}

	public IUIListObject GetItem( int _index )
	{
		return _index >= 0 && _index < m_items.Count ? m_items[_index] : null;
	}

	public void RemoveItem( int _index, bool _destroy )
	{
		if ( _index < 0 || _index >= m_items.Count )
		{
			return;
		}
		UIListItemContainer item = m_items[_index];
		m_items.RemoveAt( _index );
		if ( (object)item == m_snapped )
		{
			m_snapped = null;
		}
		if ( (object)item == m_scrollTarget )
		{
			m_scrollTarget = null;
		}
		if ( item != null )
		{
			item.m_list = null;
			if ( _destroy )
			{
				Destroy( item.gameObject );
			}
		}
	}

	public void ClearList( bool _destroy )
	{
		while ( m_items.Count > 0 )
		{
			RemoveItem( m_items.Count - 1, _destroy );
		}
		m_scrollPos = 0.0f;
	}

	public void ScrollToItem( int _index, float _scrollTime )
	{
		if ( _index < 0 || _index >= m_items.Count )
		{
			return;
		}
		m_scrollTarget = m_items[_index];
		m_scrollFrom = m_scrollPos;
		m_scrollTime = _scrollTime;
		m_scrollElapsed = 0.0f;
		if ( _scrollTime <= 0.0f )
		{
			SnapToTarget();
		}
	}

	public void ScrollToItem( IUIListObject _item, float _scrollTime )
	{
		ScrollToItem( m_items.IndexOf( _item as UIListItemContainer ), _scrollTime );
	}

	public void AddItemSnappedDelegate( ItemSnappedDelegate _del )
	{
		m_itemSnapped += _del;
	}

	public void RemoveItemSnappedDelegate( ItemSnappedDelegate _del )
	{
		m_itemSnapped -= _del;
	}

	void Update()
	{
		if ( m_scrollTarget == null )
		{
			return;
		}
		m_scrollElapsed += Time.deltaTime;
		if ( m_scrollElapsed >= m_scrollTime )
		{
			SnapToTarget();
			return;
		}
		float to = m_items.IndexOf( m_scrollTarget );
		m_scrollPos = EZAnimation.cubicOut( m_scrollElapsed, m_scrollFrom, to - m_scrollFrom, m_scrollTime );
	}

	void SnapToTarget()
	{
		UIListItemContainer item = m_scrollTarget;
		m_scrollTarget = null;
		if ( item == null )
		{
			return;
		}
		m_scrollPos = m_items.IndexOf( item );
		m_snapped = item;
		if ( m_itemSnapped != null )
		{
			m_itemSnapped( item );
		}
	}

	bool IHostControl.HostEnabled
	{
		get { return m_controlIsEnabled; }
	}

	bool IHostControl.HostTap()
	{
		return false;
	}

	// A swipe that stops on the item with this index.
	bool IHostControl.HostSet( string _value )
	{
		int index;
		if ( !int.TryParse( _value, out index ) || index < 0 || index >= m_items.Count )
		{
			return false;
		}
		ScrollToItem( index, 0.0f );
		return true;
	}

	string IHostControl.HostText()
	{
		return null;
	}
}

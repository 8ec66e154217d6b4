/*
 * Keeps each item twice, in a list for order and in a dictionary for lookup by key, both holding
 * the same Item object. Add writes the dictionary first, so a duplicate key throws before the list
 * changes and the two stay in step. With no removal, Count from the list always matches the
 * dictionary.
 */
using System.Collections;
using System.Collections.Generic;

// A map that enumerates its items in the order they were added.
public class MapList<K, V> : IEnumerable<MapList<K, V>.Item>
{
	public class Item
	{
		private readonly K m_key;
		private readonly V m_value;

		public Item(K _key, V _value)
		{
			m_key = _key;
			m_value = _value;
		}

		public K Key
		{
			get { return m_key; }
		}

		public V Value
		{
			get { return m_value; }
		}
	}

	private readonly List<Item> m_items;
	private readonly Dictionary<K, Item> m_lookup;

	public MapList()
	{
		m_items = new List<Item>();
		m_lookup = new Dictionary<K, Item>();
	}

	public MapList(int _capacity)
	{
		m_items = new List<Item>(_capacity);
		m_lookup = new Dictionary<K, Item>(_capacity);
	}

	public int Count
	{
		get { return m_items.Count; }
	}

	// Throws if _key is already present, as a dictionary does.
	public void Add(K _key, V _value)
	{
		Item item = new Item(_key, _value);
		m_lookup.Add(_key, item);
		m_items.Add(item);
	}

	public bool TryGetValue(K _key, out V _value)
	{
		Item item;
		if (m_lookup.TryGetValue(_key, out item))
		{
			_value = item.Value;
			return true;
		}
		// A missing key gives the type's default value.
		_value = default(V);
		return false;
	}

	public IEnumerator<Item> GetEnumerator()
	{
		return m_items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}

using System.Collections;
using System.Collections.Generic;

// A set that enumerates its values in the order they were added.
public class SetList<T> : IEnumerable<T>
{
	private readonly List<T> m_items;
	private readonly HashSet<T> m_lookup;

	public SetList()
	{
		m_items = new List<T>();
		m_lookup = new HashSet<T>();
	}

	public SetList(SetList<T> _other)
	{
		m_items = new List<T>(_other.m_items);
		m_lookup = new HashSet<T>(_other.m_lookup);
	}

	// Adding a value already present does nothing.
	public void Add(T _value)
	{
		if (m_lookup.Add(_value))
		{
			m_items.Add(_value);
		}
	}

	public bool Contains(T _value)
	{
		return m_lookup.Contains(_value);
	}

	public IEnumerator<T> GetEnumerator()
	{
		return m_items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}

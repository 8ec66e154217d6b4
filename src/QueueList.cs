using System.Collections.Generic;

// First in, first out.
public class QueueList<T>
{
	private readonly Queue<T> m_items = new Queue<T>();

	public int Count
	{
		get { return m_items.Count; }
	}

	public void Enqueue(T _item)
	{
		m_items.Enqueue(_item);
	}

	// Throws when empty.
	public T Dequeue()
	{
		return m_items.Dequeue();
	}
}

using UnityEngine;

/// <summary>
/// Named transitions that play on this object (the instructor's moustache "Talking", for example),
/// looked up once by index.
/// </summary>
public class TransitionPlayer : MonoBehaviour
{
	public EZTransition[] m_transitions = new EZTransition[0];

	// The index of the transition of that name, or -1 when there is none.
	public int FindIndex(string _name)
	{
		for (int index = 0; index < m_transitions.Length; ++index)
		{
			if (m_transitions[index].name == _name)
			{
				return index;
			}
		}

		return -1;
	}

	// Plays the transition on this object; an immediate play leaves the object where it ends.
	public void Play(int _index, bool _immediate)
	{
		if ((_index < 0) || (_index >= m_transitions.Length))
		{
			return;
		}

		EZTransition transition = m_transitions[_index];
		transition.MainSubject = gameObject;
		transition.Start();

		if (_immediate)
		{
			transition.StopSafe();
		}
	}
}

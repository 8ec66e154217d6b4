using UnityEngine;

/// <summary>
/// Named transitions kept on an object for other scripts to play on a subject of their choosing
/// (the stamp effect's "AwardFanfare", for example).
/// </summary>
public class TransitionStore : MonoBehaviour
{
	public EZTransition[] m_transitions = new EZTransition[0];

	// The transition of that name, or null when there is none.
	public EZTransition FindTransition(string _name)
	{
		foreach (EZTransition transition in m_transitions)
		{
			if (transition.name == _name)
			{
				return transition;
			}
		}

		return null;
	}
}

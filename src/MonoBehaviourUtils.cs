using UnityEngine;

public static class MonoBehaviourUtils
{
	// Cancels a pending Invoke of _method, then invokes it again after _delay.
	public static void ReInvoke(MonoBehaviour _behaviour, string _method, float _delay)
	{
		_behaviour.CancelInvoke(_method);
		_behaviour.Invoke(_method, _delay);
	}
}

using System.Collections.Generic;
using UnityEngine;

public static class GameObjectUtils
{
	public class CompareByName : IComparer<GameObject>
	{
		public int Compare(GameObject _a, GameObject _b)
		{
			return string.CompareOrdinal(_a.name, _b.name);
		}
	}

	// The component T on the first object carrying _tag, or null when there is no such object.
	public static T FindComponentWithTag<T>(string _tag) where T : Component
	{
		GameObject go = GameObject.FindWithTag(_tag);
		return (go != null) ? go.GetComponent<T>() : null;
	}

	public static T GetComponentInChildren<T>(GameObject _gameObject) where T : Component
	{
		return _gameObject.GetComponentInChildren<T>();
	}

	// Inactive children are included.
	public static T[] GetComponentsInChildren<T>(GameObject _gameObject) where T : Component
	{
		return _gameObject.GetComponentsInChildren<T>(true);
	}

	public static void DestroyAllChildren(GameObject _gameObject)
	{
		Transform transform = _gameObject.transform;
		for (int i = transform.childCount - 1; i >= 0; --i)
		{
			Object.Destroy(transform.GetChild(i).gameObject);
		}
	}
}

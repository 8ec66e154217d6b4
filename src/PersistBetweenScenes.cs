/*
 * Keeps this GameObject alive when another scene is loaded.
 */
using UnityEngine;

public class PersistBetweenScenes : MonoBehaviour 
{
	void Awake()
    {
        DontDestroyOnLoad(gameObject);
	}
}

/*
 * Keeps spawn counts and AI options on one object that outlives scene loads; Get finds that object
 * by its tag and creates and tags it on first use.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PersistentState : MonoBehaviour
{
	public int numPlayersToSpawn = 0;
	public int numAIPlayersToSpawn = 0;
	public AIDifficulty aiDifficulty;
	public bool m_aiControlHumans = false;

	public int totalToSpawn { get { return numPlayersToSpawn + numAIPlayersToSpawn; } }

	private void Awake()
	{
		// Awake overwrites any inspector values with one human and three AI players at Medium, so
		// totalToSpawn starts at 4.
		numPlayersToSpawn = 1;
		numAIPlayersToSpawn = 3;
		aiDifficulty = AIDifficulty.Medium;
	}

	private void OnLevelWasLoaded()
	{
	}

	public static PersistentState Get()
	{
		GameObject persistentGO = null;

		if (LansaTra.Profiler.Enabled && GameObject.Find("__ProfileReporter") == null)
		{
			GameObject prgo = new GameObject("__ProfileReporter");
			prgo.AddComponent<ProfileReporter>();
		}

		persistentGO = GameObject.FindWithTag("PersistentState");
		if (persistentGO == null)
		{
			persistentGO = new GameObject("PersistentState");
			persistentGO.AddComponent<PersistentState>();
			persistentGO.tag = "PersistentState";
			// DontSave keeps the object out of saved scenes, and DontDestroyOnLoad lets later Get
			// calls find this same instance after a level change.
			persistentGO.hideFlags = HideFlags.DontSave;
			Object.DontDestroyOnLoad(persistentGO);
		}

		if (persistentGO != null)
		{
			return persistentGO.GetComponent<PersistentState>();
		}
        
		return null;
	}
}

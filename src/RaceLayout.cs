/*
 * Describes a track as a list of scene names whose first entry serves as its ID and, with an "ID_"
 * prefix, its display name key, plus flags for reverse and variant support; GetScene returns a
 * scene name by index.
 */
using UnityEngine;

public class RaceLayout : ScriptableObject
{
	public string DisplayName { get { return m_debug ? m_scenes[0] : Localisation.Strings.GetString("ID_" + m_scenes[0]); } }

	public string ID { get { return m_scenes[0]; } }
	
	[HideInInspector]
	public string[] m_scenes = null;

	public bool m_reverseTrack = false;
	public bool m_debug = false;
	public bool m_noReverse = false;
	public bool m_noVariants = false;

	public bool CanReverse { get { return !m_noReverse; } }
	public bool HasVariants { get { return !m_noVariants; } }

	public enum Variant
	{
		Standard,
		Night
	}

	public int NumScenes { get { return m_scenes.Length; } }

	public string GetScene(int _index, Variant _variant)
	{
		string scene = m_scenes[_index];

		// Only the first scene changes, and only when variants are allowed: every "Blockout" in
		// its name becomes "Night".
		if (_index == 0 && HasVariants &&
			_variant == Variant.Night)
		{
			scene = scene.Replace("Blockout", "Night");
		}

		return scene;
	}
}

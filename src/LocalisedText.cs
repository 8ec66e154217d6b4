/*
 * Shows a LocString's text in a SpriteText and writes it again whenever the string ID or an
 * indexed argument changes.
 */
using UnityEngine;

[AddComponentMenu("GUI/Localised Text")]
public class LocalisedText : MonoBehaviour
{
	public 	LocString	m_locString;
	public	SpriteText	m_text;
	
	void Start ()
	{
		// Falls back to a SpriteText on the same GameObject when none was assigned.
		if (m_text == null)
		{
			m_text = GetComponent<SpriteText>();
		}
		
		Refresh();
	}
	
	public void SetTextID (string _id)
	{
		m_locString.ID = _id;
		
		Refresh();
	}
	
	public void Refresh()
	{		
		if (m_text != null)
		{
			m_text.Text = m_locString.Text;
		}
	}
	
	/// <summary>
	/// Write-only indexer. It sets an argument on m_locString and rewrites the text at once; it
	/// needs m_text to be set, as it has no null check.
	/// </summary>
	public object this[int index]
	{
		set
		{
			m_locString[index] = value;
			m_text.Text = m_locString.Text;
		}
	}
}

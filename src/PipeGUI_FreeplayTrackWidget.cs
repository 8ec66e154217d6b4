using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/FreeplayTrackWidget")]
public class PipeGUI_FreeplayTrackWidget : MonoBehaviour
{
	MonoBehaviour m_manager = null;

	// this is used for indexing then list this widget is in
	UIListItemContainer m_listItemContainer;
	
	int m_index = 0;
	RaceEvent m_race = null;
	
	public bool m_autoScroll = true;
	public float m_autoScrollTime = 0.5f;
	
	public PackedSprite m_plate;
	public UIButton3D m_button;
	public AudioBank m_selectedAudioBank;
	
	public PackedSprite m_indexPlate = null;
	public SpriteText m_indexText = null;

	public PackedSprite m_reversedSprite = null;
	
	public SpriteText m_debugText = null;

	void Start()
	{
		m_listItemContainer = gameObject.GetComponent<UIListItemContainer>();
			
		Index = 0;
	}

	public RaceEvent RaceEvent
	{
		get {return m_race;}
	}
	
	public int Index
	{
		get {return m_index;}
		// A value of 0 hides the index plate and leaves the old text unchanged.
		set
		{
			if (value != 0 && m_indexText != null)
			{
				m_indexText.Text = value.ToString();
			}
			
			if (m_indexPlate != null)
			{
				m_indexPlate.gameObject.SetActiveRecursively(value != 0);
			}

			m_index = value;
		}
	}

	public MonoBehaviour Manager { set {m_manager = value;} }

	public void SetRaceData(RaceEvent _race)
	{
		m_race = _race;
		Refresh();
	}

	// use this to notify the relevant UI when we're selected
	public void OnSelected()
	{
		// if we're pressed, we can scroll automatically to the track
		if(m_autoScroll && m_listItemContainer && m_listItemContainer.GetScrollList())
		{
			m_listItemContainer.GetScrollList().ScrollToItem(m_listItemContainer, m_autoScrollTime);
		}

		// if we're pressed, send a message back to the widget manager
		if(m_manager != null)
		{
			// the widget manager handles this in its OnWidgetSelected method
			m_manager.SendMessage("OnWidgetSelected", this);
		}
	}	  

	void Refresh()
	{
		// get the relevant anim
		UVAnimation anim = m_plate.GetAnim(m_race.m_layout.ID);
		if(anim != null)
		{
			m_plate.PlayAnim(anim);
			m_plate.defaultAnim = anim.index;
		}

		m_reversedSprite.Hide(!m_race.m_layout.m_reverseTrack);
		
		if (m_debugText != null)
		{
			if (Settings.DevFreeplay)
			{
				m_debugText.gameObject.active = true;
				m_debugText.Text = m_race.m_layout.name;
			}
			else
			{
				m_debugText.gameObject.active = false;
			}
		}
	}
}

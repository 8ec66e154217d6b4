using UnityEngine;
using System.Collections;

/// <summary>
/// One race plate on a race selection page (PipeGUI_RacePlateSelection): the race's name, a lock
/// while the race is locked and one medal per award level earned. Tapping the plate or its info
/// button raises the matching event with the race and the save data the plate shows.
/// </summary>
public class PipeGUI_TrackPlateWidget : MonoBehaviour
{
	public delegate void PlateSelected(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData);
	public event PlateSelected OnRaceSelectedEvent;
	public event PlateSelected OnInformationSelectedEvent;

	private RaceEvent m_race;
	private RaceCampaignSave.RaceEventSaveData m_saveData;
	private Vector3 m_lockScale = Vector3.one;

	public UIButton m_raceButton;
	public UIButton m_infoButton;
	public SpriteText m_name;
	public GameObject m_lock;
	public PackedSprite[] m_awards = new PackedSprite[0];
	public float m_fanfareTime = 0.5f;

	private void Awake()
	{
		if (m_lock != null)
		{
			m_lockScale = m_lock.transform.localScale;
		}
	}

	/// <summary>
	/// Null save data shows the race unlocked and without medals.
	/// </summary>
	public void SetRaceData(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData)
	{
		m_race = _race;
		m_saveData = _saveData;
		Refresh();
	}

	/// <summary>
	/// A fanfare is due when the new save data unlocks the race or earns a better award than the
	/// plate shows.
	/// </summary>
	public bool NeedsFanfare(RaceCampaignSave.RaceEventSaveData _saveData)
	{
		if ((m_saveData == null) || (_saveData == null))
		{
			return false;
		}

		return (m_saveData.Locked && !_saveData.Locked) || (_saveData.Award > m_saveData.Award);
	}

	/// <summary>
	/// Shrinks the lock away if the race was unlocked, then punches in each newly earned medal,
	/// and leaves the plate showing the new save data. Null save data (the page's test mode)
	/// replays the whole fanfare for what the plate shows.
	/// </summary>
	public IEnumerator PlayFanfare(RaceCampaignSave.RaceEventSaveData _saveData)
	{
		bool wasLocked = (m_saveData != null) && m_saveData.Locked;
		int fromAward = ((_saveData != null) && (m_saveData != null) && !wasLocked) ? (int)m_saveData.Award : 0;
		bool unlock = (_saveData == null) ? wasLocked : (wasLocked && !_saveData.Locked);

		if (_saveData != null)
		{
			m_saveData = _saveData;
		}

		if (unlock && (m_lock != null))
		{
			AnimateScale.Do(m_lock, EZAnimation.ANIM_MODE.To, Vector3.zero, EZAnimation.cubicInOut, m_fanfareTime);
			yield return YieldCache.WaitForSeconds(m_fanfareTime);
			m_lock.transform.localScale = m_lockScale;
		}

		Refresh();

		int toAward = Mathf.Min(AwardCount, m_awards.Length);

		for (int index = fromAward; index < toAward; ++index)
		{
			GameObject medal = m_awards[index].gameObject;
			Vector3 scale = medal.transform.localScale;
			AnimateScale.Do(medal, EZAnimation.ANIM_MODE.To, scale * 2.0f, scale, EZAnimation.cubicOut, m_fanfareTime, 0.0f, null, null);
			yield return YieldCache.WaitForSeconds(m_fanfareTime);
		}
	}

	public bool EnableInput
	{
		set
		{
			if (m_raceButton != null)
			{
				m_raceButton.controlIsEnabled = value;
			}

			if (m_infoButton != null)
			{
				m_infoButton.controlIsEnabled = value;
			}
		}
	}

	private bool Locked
	{
		get { return (m_saveData != null) && m_saveData.Locked; }
	}

	private int AwardCount
	{
		get { return ((m_saveData != null) && !Locked) ? (int)m_saveData.Award : 0; }
	}

	private void Refresh()
	{
		if ((m_name != null) && (m_race != null))
		{
			m_name.Text = m_race.DisplayName.ToUpper();
		}

		if (m_lock != null)
		{
			m_lock.SetActiveRecursively(Locked);
		}

		int awardCount = AwardCount;

		for (int index = 0; index < m_awards.Length; ++index)
		{
			m_awards[index].gameObject.active = awardCount > index;
		}
	}

	private void OnRaceSelected()
	{
		if (OnRaceSelectedEvent != null)
		{
			OnRaceSelectedEvent(m_race, m_saveData);
		}
	}

	private void OnInformationSelected()
	{
		if (OnInformationSelectedEvent != null)
		{
			OnInformationSelectedEvent(m_race, m_saveData);
		}
	}
}

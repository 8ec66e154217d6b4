using UnityEngine;
using System.Collections;

/// <summary>
/// The tour selection screen: one plate per tour of the campaign, in campaign order, with a lock
/// on the locked ones. Tapping an unlocked tour opens its races; a locked one explains how to
/// unlock it (with the purchase offer when the store has it). Newly unlocked tours get a fanfare.
/// </summary>
public class PipeGUI_TourPlateSelection : MonoBehaviour
{
	private GameManager m_gameManager;
	private RaceCampaign m_campaign;
	private RaceCampaignSave m_saveData;
	private bool m_inputEnabled = true;

	public UIButton[] m_plates = new UIButton[0];
	public GameObject[] m_locks = new GameObject[0];
	public SpriteText m_description;
	public PipeGUI_InstructorIAP m_IAP;
	public PipeGUI_Instructor m_instructor;
	public float m_fanfareTime = 0.5f;

	private void Awake()
	{
		m_gameManager = GameObjectUtils.FindComponentWithTag<GameManager>("RaceControl");

		foreach (UIButton plate in m_plates)
		{
			plate.AddValueChangedDelegate(OnPlateSelected);
		}
	}

	/// <summary>
	/// Plates beyond the campaign's tours are hidden. The description shows the selected tour, or
	/// the highest unlocked one when none is selected.
	/// </summary>
	public void SetCampaign(RaceCampaign _campaign, RaceCampaignSave _saveData, RaceTour _selected)
	{
		m_campaign = _campaign;
		m_saveData = _saveData;

		for (int index = 0; index < m_plates.Length; ++index)
		{
			bool used = index < m_campaign.m_tours.Length;
			m_plates[index].gameObject.SetActiveRecursively(used);

			if (used)
			{
				m_plates[index].Text = m_campaign.m_tours[index].DisplayName.ToUpper();
			}

			if (index < m_locks.Length)
			{
				m_locks[index].SetActiveRecursively(used && IsLocked(m_campaign.m_tours[index]));
			}
		}

		RaceTour shown = (_selected != null) ? _selected : ((m_saveData != null) ? m_saveData.GetHighestUnlockedTour() : null);
		if (shown != null)
		{
			Describe(shown);
		}
	}

	/// <summary>
	/// Punches each tour whose save data holds a new unlock and tells of it, one after another,
	/// then clears the flags so the fanfare plays once. _busyIcon may be null.
	/// </summary>
	public void PlayFanfare(RaceCampaignSave _saveData, BusyIcon _busyIcon)
	{
		StartCoroutine(PlayFanfareImpl(_saveData, _busyIcon));
	}

	private IEnumerator PlayFanfareImpl(RaceCampaignSave _saveData, BusyIcon _busyIcon)
	{
		if ((_saveData == null) || (m_campaign == null))
		{
			yield break;
		}

		m_inputEnabled = false;

		if (_busyIcon != null)
		{
			_busyIcon.ShowIcon();
		}

		yield return YieldCache.WaitForHalfSecond;

		for (int index = 0; index < m_campaign.m_tours.Length; ++index)
		{
			RaceCampaignSave.RaceTourSaveData tourSave = _saveData.GetSaveData(m_campaign.m_tours[index]);

			if ((tourSave != null) && tourSave.NewUnlock)
			{
				tourSave.NewUnlock = false;

				if (index < m_plates.Length)
				{
					GameObject plate = m_plates[index].gameObject;
					Vector3 scale = plate.transform.localScale;
					AnimateScale.Do(plate, EZAnimation.ANIM_MODE.To, scale * 1.5f, scale, EZAnimation.cubicOut, m_fanfareTime, 0.0f, null, null);
				}

				if (m_description != null)
				{
					m_description.Text = Localisation.Strings.GetString("ID_NewTourUnlocked");
				}

				yield return YieldCache.WaitForSeconds(m_fanfareTime);
			}
		}

		if (_busyIcon != null)
		{
			_busyIcon.HideIcon();
		}

		m_inputEnabled = true;
	}

	private bool IsLocked(RaceTour _tour)
	{
		RaceCampaignSave.RaceTourSaveData tourSave = (m_saveData != null) ? m_saveData.GetSaveData(_tour) : null;
		return (tourSave != null) && tourSave.Locked;
	}

	private void Describe(RaceTour _tour)
	{
		if (m_description != null)
		{
			m_description.Text = _tour.GetFullDescription(IsLocked(_tour));
		}
	}

	private void OnPlateSelected(IUIObject _plate)
	{
		int index = System.Array.IndexOf(m_plates, _plate as UIButton);

		if (!m_inputEnabled || (m_campaign == null) || (index < 0) || (index >= m_campaign.m_tours.Length))
		{
			return;
		}

		RaceTour tour = m_campaign.m_tours[index];
		Describe(tour);

		if (IsLocked(tour))
		{
			if (m_IAP != null)
			{
				StartCoroutine(DisplayLocked(tour));
			}
		}
		else if (m_gameManager != null)
		{
			m_gameManager.TourSelected(tour);
			// Cleared so further taps cannot select a second tour or go back while it loads.
			m_gameManager = null;
		}
	}

	private IEnumerator DisplayLocked(RaceTour _tour)
	{
		m_inputEnabled = false;

		if (m_instructor != null)
		{
			m_instructor.SetTalkingStance();
			m_instructor.PlayTalkAnim();
		}

		yield return StartCoroutine(m_IAP.DisplayAndWait(
			string.Format(Localisation.Strings.GetString("ID_Description_LockedTourIAP"), _tour.m_pointsToUnlock),
			string.Format(Localisation.Strings.GetString("ID_Description_LockedTour"), _tour.m_pointsToUnlock)));

		if (m_instructor != null)
		{
			m_instructor.SetDefaultStance();
		}

		m_inputEnabled = true;
	}

	private void OnBackSelected()
	{
		if (m_gameManager != null)
		{
			m_gameManager.GoBack();
			m_gameManager = null;
		}
	}
}

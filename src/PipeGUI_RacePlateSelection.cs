/*
 * Shows one tour's races as a row of track plate widgets and sends taps on them to a race start, a
 * locked-race message or a race information panel. SetTour stores the tour and its save data, and
 * Refresh fills the plates from them; OnEnable refreshes again, so a tour set while the object was
 * inactive appears once it is enabled. Each plate's selection and information events come back to
 * OnRaceSelected and OnInformationSelected, whose coroutines turn plate input off while a panel or
 * fanfare runs and back on afterwards. PlayFanfareImpl compares the stored save data with newer
 * data, animates or updates the plates, and then keeps the newer data. When no GameManager tagged
 * "RaceControl" is found, Start drives the screen from the test tour and campaign fields instead.
 */
using UnityEngine;
using System.Collections;

public class PipeGUI_RacePlateSelection : MonoBehaviour
{
    private AudioSource m_audioSource;
	private RaceTour m_tour;
	private RaceCampaignSave.RaceTourSaveData m_saveData;
	private GameManager m_gameManager;
    /// <summary>
    /// Set by the first Refresh that has a tour, so plate event handlers are added only once.
    /// </summary>
    private bool m_hasRefreshed;
	
	public PipeGUI_TrackPlateWidget[] m_plates;
    public AudioBank m_lockedAudioBank;
    public AudioBank m_raceAudioBank;

    public PipeGUI_InstructorSpeech m_raceInfo;
    public PipeGUI_InstructorSpeech m_newTourInfo;
    public PipeGUI_Instructor m_instructor;
    public UIButton m_leaderboardButton;
    public SpriteText m_tourName;
	public SpriteText m_raceName;
	public SpriteText m_raceDescription;
	public SpriteText m_raceTime;
	public GameObject m_raceTimeLabel;
	public SpriteText m_lapTime;
	public GameObject m_lapTimeLabel;

	public PipeGUI_InstructorIAP m_IAP;

	public RaceTour m_testTour;
	public RaceCampaign m_testCampaign;
	public bool m_testFanfare;

    /// <summary>
    /// Holds the leaderboard of the race whose information panel is open, and is null at other
    /// times. PipeGUI_RaceSelectionUIController reads it when the leaderboard button is used. Being
    /// static, it is shared by every instance.
    /// </summary>
    public static LeaderboardInfo Leaderboard { get; private set; }

    
	private void Awake()
	{
		// With linear rolloff, volume falls from full at minDistance 0 to silence at maxDistance
		// 200 units from the listener.
		m_audioSource = gameObject.AddComponent<AudioSource>();
        m_audioSource.rolloffMode = AudioRolloffMode.Linear;
        m_audioSource.minDistance = 0.0f;
        m_audioSource.maxDistance = 200.0f;
	}

	private void Start()
	{
		m_gameManager = GameObjectUtils.FindComponentWithTag<GameManager>("RaceControl");

		// Test mode runs only without a GameManager and only when a test tour is assigned.
		if ((Standalone) && (m_testTour != null))
		{
			RaceCampaignSave.RaceTourSaveData saveData = null;
			
			if (m_testCampaign != null)
			{
				// A RaceCampaignSave added to this object supplies the test tour's save data; with
				// no test campaign, saveData stays null and the plates get no save data.
				RaceCampaignSave campaignSave = gameObject.AddComponent<RaceCampaignSave>();
				campaignSave.SetCampaign(m_testCampaign, null);

				saveData = campaignSave.GetSaveData(m_testTour);
			}

			SetTour(m_testTour, saveData);

			if (m_testFanfare)
			{
				PlayFanfare(saveData, null, m_testTour);
			}
		}
	}

	private void OnEnable()
	{
		Refresh();
	}
	
	public void SetTour(RaceTour _tour, RaceCampaignSave.RaceTourSaveData _saveData)
	{
		m_tour = _tour;
		m_saveData = _saveData;
		
		// An inactive object skips Refresh here and gets it from OnEnable instead.
		if (this.gameObject.active)
		{
			Refresh();
		}
	}
	
	private void Refresh()
	{
		// OnEnable can run before any SetTour call, so nothing is drawn until a tour exists.
		if (m_tour == null)
		{
			return;
		}
		
		for (int index = 0; index < m_plates.Length; ++index)
		{
			PipeGUI_TrackPlateWidget widget = m_plates[index];
			
			if (widget != null)
			{
				// Plates beyond the tour's race count are hidden: with 5 plates and 3 races,
				// plates 3 and 4 are deactivated.
				if (index < m_tour.m_races.Length)
				{
                    widget.gameObject.SetActiveRecursively(true);

					RaceCampaignSave.RaceEventSaveData saveData = (m_saveData != null) ? m_saveData.GetSaveData(m_tour.m_races[index]) : null;
					widget.SetRaceData(m_tour.m_races[index], saveData);

                    // Adding the handlers only on the first pass keeps later refreshes from
                    // subscribing again, which would run OnRaceSelected twice per tap.
                    if (!m_hasRefreshed)
                    {
                        widget.OnRaceSelectedEvent += OnRaceSelected;
                        widget.OnInformationSelectedEvent += OnInformationSelected;
                    }
				}
				else
				{
                    widget.gameObject.SetActiveRecursively(false);
				}
			}
		}
        
        if (m_tourName != null)
        {
            m_tourName.Text = m_tour.DisplayName.ToUpper();
        }

        m_hasRefreshed = true;
	}
	
	public void OnRaceSelected(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData)
	{
		// A locked race plays the locked sound and shows the unlock message instead of starting.
		if ((_saveData != null) && (_saveData.Locked))
		{
            if (m_lockedAudioBank != null)
            {
                m_lockedAudioBank.PlayRandomClip(m_audioSource);
            }

			StartCoroutine(DisplayLocked(_race, _saveData));
			return;
		}

        if (m_raceAudioBank != null)
        {
            m_raceAudioBank.PlayRandomClip(m_audioSource);
        }
		
		if (m_gameManager != null)
		{
			StartCoroutine(RunRace(m_gameManager, _race));
			// Clearing the manager makes later taps, back and jump-to-tour do nothing once a race
			// has been chosen.
			m_gameManager = null;
		}
	}
	
	public void OnInformationSelected(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData)
	{
		if ((_saveData != null) && (_saveData.Locked))
		{
			StartCoroutine(DisplayLocked(_race, _saveData));
		}
		else
		{
			StartCoroutine(DisplayInformation(_race, _saveData));
		}
	}

	private IEnumerator DisplayInformation(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData)
	{
		// Plate input stays off from the tap until the panel closes, so no second panel or race
		// start can begin meanwhile.
		EnableInput = false;

        yield return YieldCache.WaitForSeconds(0.25f);

		string raceName = _race.DisplayName;
		string description = _race.GetRaceTypeText();
		string raceTime = string.Empty;
		string lapTime = string.Empty;
		
		// Without save data both time strings stay empty, which hides both time labels further
		// down.
		if (_saveData != null)
		{
			float bestTime = (_saveData != null) ? _saveData.BestTotalTime : RaceCampaignSave.MaxTime;
			float bestLapTime = (_saveData != null) ? _saveData.BestLapTime : RaceCampaignSave.MaxTime;

			raceTime = UIUtils.FormatBestRaceTime(bestTime);
			lapTime = UIUtils.FormatBestLapTime(bestLapTime);
		}
		
		m_raceName.Text = raceName;
		m_raceTime.Text = raceTime;
		m_lapTime.Text = lapTime;
		m_raceTimeLabel.active = raceTime.Length > 0;
		m_lapTimeLabel.active = lapTime.Length > 0;
		m_raceDescription.Text = description;

        m_instructor.SetTalkingStance();
        m_instructor.PlayTalkAnim();

		Leaderboard = _race.m_leaderboard;
        // The leaderboard button is offered only to an authenticated Game Center player and only
        // for a race that has a leaderboard.
        bool showLeaderboardButton = GameCenterBinding.isPlayerAuthenticated() && (_race.m_leaderboard != null);

		// Waits here until the instructor panel is closed, then clears the leaderboard and
		// restores the default stance.
		yield return StartCoroutine(m_raceInfo.DisplayAndWait(string.Empty, Localisation.Strings.GetString("ID_TapToClose"), showLeaderboardButton));

		Leaderboard = null;
        m_instructor.SetDefaultStance();

		EnableInput = true;
	}

	private IEnumerator DisplayLocked(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData)
	{
		EnableInput = false;

        yield return YieldCache.WaitForSeconds(0.25f);

		string messageForIAP = string.Empty;
		string messageForNoIAP = string.Empty;
		
		// The LockLast reason gets its own messages; any other reason, or no save data, formats
		// the tour's m_pointsToUnlock into the locked-tour texts.
		if ((_saveData != null) && (_saveData.LockReason == RaceCampaign.EventUnlockType.LockLast))
		{
			messageForIAP = Localisation.Strings.GetString("ID_Description_UnlockLockLastIAP");
			messageForNoIAP = Localisation.Strings.GetString("ID_Description_UnlockLockLast");
		}
		else
		{
			messageForIAP = string.Format(Localisation.Strings.GetString("ID_Description_LockedTourIAP"), m_tour.m_pointsToUnlock);
			messageForNoIAP = string.Format(Localisation.Strings.GetString("ID_Description_LockedTour"), m_tour.m_pointsToUnlock);
		}

        m_instructor.SetTalkingStance();
        m_instructor.PlayTalkAnim();
		
		// Both the purchase and the no-purchase texts are handed over, and the coroutine waits
		// until the panel returns.
		yield return StartCoroutine(m_IAP.DisplayAndWait(messageForIAP, messageForNoIAP));
		
        m_instructor.SetDefaultStance();

		EnableInput = true;
	}

	private IEnumerator RunRace(GameManager _gameManager, RaceEvent _race)
	{
        // Waits half a second before the GameManager is told which tour and race were chosen.
        yield return YieldCache.WaitForHalfSecond;
		
		_gameManager.RaceSelected(m_tour, _race);
	}

    /// <summary>
    /// PlayFanfareImpl is public as well, so PipeGUI_RaceSelectionUIController can wait for it
    /// inside its own coroutine.
    /// </summary>
    public void PlayFanfare(RaceCampaignSave.RaceTourSaveData _saveData, BusyIcon _busyIcon, RaceTour _unlockedTour)
	{
        StartCoroutine(PlayFanfareImpl(_saveData, _busyIcon, _unlockedTour));
	}

    public IEnumerator PlayFanfareImpl(RaceCampaignSave.RaceTourSaveData _saveData, BusyIcon _busyIcon, RaceTour _unlockedTour)
	{
		EnableInput = false;
        
        if (_busyIcon != null)
        {
            _busyIcon.ShowIcon();
        }
		
        yield return YieldCache.WaitForHalfSecond;

		for (int index = 0; index < m_plates.Length; ++index)
		{
            PipeGUI_TrackPlateWidget widget = m_plates[index];
			
			// Each plate compares its race's entry in the stored data (old) with the entry in
			// _saveData (new), and is left unchanged unless both exist.
			if ((widget != null) && (index < m_tour.m_races.Length))
			{
				RaceCampaignSave.RaceEventSaveData oldSaveData = (m_saveData != null) ? m_saveData.GetSaveData(m_tour.m_races[index]) : null;
				RaceCampaignSave.RaceEventSaveData newSaveData = (_saveData != null) ? _saveData.GetSaveData(m_tour.m_races[index]) : null;
				
				if ((oldSaveData != null) && (newSaveData != null))
				{
					// m_testFanfare forces the animation on each such plate and passes it null
					// save data.
					bool widgetNeedsFanfare = widget.NeedsFanfare(newSaveData) || m_testFanfare;
			
					if (widgetNeedsFanfare)
					{
						// Waiting on each plate makes the fanfares play one after another, in
						// plate order.
						yield return StartCoroutine(widget.PlayFanfare(m_testFanfare ? null : newSaveData));
					}
					else
					{
						widget.SetRaceData(newSaveData.Race, newSaveData);
					}
				}
			}
		}

		// The new data is stored only after the loop, so the loop still compares against the old
		// data; the next fanfare compares against this one.
		m_saveData = _saveData;

        if (_busyIcon != null)
        {
		    _busyIcon.HideIcon();
        }
		
		// The new-tour message appears only when an unlocked tour is passed, after a further
		// half-second pause.
		if (_unlockedTour != null)
		{
            yield return YieldCache.WaitForHalfSecond;

            yield return StartCoroutine(m_newTourInfo.DisplayAndWait(Localisation.Strings.GetString("ID_NewTourUnlocked"), Localisation.Strings.GetString("ID_TapToClose"), false));
		}

		EnableInput = true;
	}
	
	/// <summary>
	/// Write-only; the value is forwarded to every non-null plate.
	/// </summary>
	private bool EnableInput 
	{
		set 
		{
			for (int index = 0; index < m_plates.Length; ++index)
			{
				PipeGUI_TrackPlateWidget widget = m_plates[index];
				
				if (widget != null)
				{
					widget.EnableInput = value;
				}
			}
		}
	}
	
	private void OnBackSelected()
	{
		// The manager is cleared after use, so repeated calls do nothing.
		if (m_gameManager != null)
		{
			m_gameManager.GoBack();
			m_gameManager = null;
		}
	}
	
	private void OnJumpToTour()
	{
		if (m_gameManager != null)
		{
			m_gameManager.GotoUnlockedTour();
			m_gameManager = null;
		}
	}
	
	/// <summary>
	/// True when Start found no GameManager, or after one was cleared by a race start, back or
	/// jump.
	/// </summary>
	private bool Standalone
	{
		get { return m_gameManager == null; }
	}

	/// <summary>
	/// Read by PipeGUI_RaceSelectionUIController to match the snapped page against the save data's
	/// tour.
	/// </summary>
	public RaceTour Tour
	{
		get { return m_tour; }
	}
}

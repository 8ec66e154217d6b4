/*
 * Shows the race's total and best-lap times and stamps the ones the save marks as improved.
 * Finalised stats fill in the text, and the save update records which times improved and hides the
 * stamps. OnFanfareComplete plays the improved stamps one after another through the stamp effect,
 * then, if a target is set, passes the same message on. Leaving the medals stage stops the fanfare
 * and shows the stamps at once.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// A monobehaviour class which attached to the 'results_screen' prefab in MenuScreen_Results_PipeHybrid
/// and stores the timings GUI and the gift box animation.
/// </summary>
public class PipeGUI_Results_TimingPlate : MonoBehaviour
{
    [System.Serializable]
    public class Timing
    {
        /// <summary>
        /// Local position of the stamp, captured in Start and put back on every UpdateImprovedGUI,
        /// so a fanfare cut short does not leave the stamp moved.
        /// </summary>
        private Vector3 m_improvedPos;

        public SpriteText m_text              = null;
        public GameObject m_improved          = null;	// The stamp used to show the award is something other than bronze.

        public float Time
        {
            set
            {
                if (value > 0.0f)
                {
                    // For example, 75.5 seconds gives 1:15.500. Only the Minutes part is shown, so
                    // whole hours are not. Zero or negative shows the dashed placeholder.
                    TimeSpan t = TimeSpan.FromSeconds(value);
                    m_text.Text = string.Format("{0:D1}:{1:D2}.{2:D3}", t.Minutes, t.Seconds, t.Milliseconds);
                }
                else
                {
                    m_text.Text = "--:--.---";
                }
            }
        }

        public bool Improved { get; set; }

        public void UpdateImprovedGUI(bool _forceOff)
        {
            m_improved.transform.localPosition = m_improvedPos;
            // Passing true hides the stamp whatever Improved says; false shows it only for an
            // improved time.
            m_improved.renderer.enabled = !_forceOff && Improved;
        }

		public void Start()
		{
            m_improvedPos = m_improved.transform.localPosition;
		}
    }

    private RaceManager m_raceManager = null;
    private PipeGUI_StampEffect m_stampEffect = null;
	private Timing[] m_timings = null;
	private bool m_inFanfare = false;

    public Timing m_totalTimeGUI;
    public Timing m_bestLapTimeGUI;

    public GameObject m_stampEffectPrefab = null;
    public GameObject m_notifyOnFanfareComplete = null;

    private void Start()
    {
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if (m_raceManager != null)
		{
            m_raceManager.OnFinalisedRaceStats += OnFinalisedRaceStats;
			m_raceManager.OnSaveUpdatedEvent += OnSaveUpdatedEvent;
			m_raceManager.OnDisplayResults += OnDisplayResults;
        }

        if (m_stampEffectPrefab != null)
        {
            GameObject stampAnimGo = Instantiate(m_stampEffectPrefab) as GameObject;
            stampAnimGo.transform.parent = transform;
            m_stampEffect = stampAnimGo.GetComponent<PipeGUI_StampEffect>();
        }

		m_timings = new Timing[2];
		m_timings[0] = m_totalTimeGUI;
		m_timings[1] = m_bestLapTimeGUI;

        // call internal start function of each timing.
		foreach (Timing timing in m_timings)
		{
			// Each Timing needs this before UpdateImprovedGUI, which otherwise restores a zero
			// position.
			timing.Start();
		}
	}

    private void OnDestroy()
    {
		if (m_raceManager != null)
		{
            m_raceManager.OnFinalisedRaceStats -= OnFinalisedRaceStats;
			m_raceManager.OnSaveUpdatedEvent -= OnSaveUpdatedEvent;
			m_raceManager.OnDisplayResults -= OnDisplayResults;
        }
    }

    private void OnFinalisedRaceStats(RaceStats _raceStats)
    {
        m_totalTimeGUI.Time = _raceStats.m_raceTime;
        m_bestLapTimeGUI.Time = _raceStats.m_bestLapTime;
    }

	private void OnSaveUpdatedEvent(object _sender, RaceManager.SaveUpdatedArgs _args)
	{
        m_totalTimeGUI.Improved = _args.Improvements.ImprovedTotalTime;
        m_bestLapTimeGUI.Improved = _args.Improvements.ImprovedBestLap;

		foreach (Timing timing in m_timings)
		{
			// Improved stamps stay hidden until the fanfare reveals them one by one.
			timing.UpdateImprovedGUI(true);
		}
	}

	private void OnDisplayResults(RaceManager.DisplayResults _display)
	{
		if(_display != RaceManager.DisplayResults.Medals)
		{
			StopAllCoroutines();

			// m_inFanfare is set from the start of PlayFanfare until its last stamp has played.
			if (m_stampEffect != null && m_inFanfare)
			{
				m_stampEffect.Stop();
			}

			foreach (Timing timing in m_timings)
			{
                // Outside the medals stage, each improved stamp is shown directly at its stored
                // position.
                timing.UpdateImprovedGUI(false);
			}
		}
	}

	private void OnFanfareComplete()
	{
		if (m_stampEffect != null)
		{
			StartCoroutine(PlayFanfare());
		}
	}

	private IEnumerator PlayFanfare()
	{
		m_inFanfare = true;
		yield return YieldCache.WaitForSeconds(0.1f);

        m_stampEffect.gameObject.active = true;
		foreach (Timing timing in m_timings)
		{
			if (timing.Improved)
			{
                timing.m_improved.renderer.enabled = true;
                // Yielding on Play waits for each stamp's transition, so with both times improved
                // the best-lap stamp follows the total-time one.
                yield return StartCoroutine(m_stampEffect.Play(timing.m_improved));
			}
		}

        m_inFanfare = false;

		if (m_notifyOnFanfareComplete != null)
		{
			m_notifyOnFanfareComplete.active = true;
			// The message name matches this class's own handler, so further objects can run their
			// part once the stamps are done.
			m_notifyOnFanfareComplete.BroadcastMessage("OnFanfareComplete");
		}
	}
}

/*
 * Shows a race result's award sprites and finishing-position sprite, either stamped in one by one
 * or set at once. OnFinalisedRaceStats stores the award and hides every award sprite. A Medals
 * display event then starts a fanfare that stamps each earned award in order and broadcasts
 * OnFanfareComplete to a chosen object. Any other display event stops the fanfare and shows the
 * earned awards straight away, back at the local positions recorded in Awake.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioPlayer))]
public class PipeGUI_Results_GradePlate : MonoBehaviour
{
    private RaceManager m_raceManager;
    private RaceCampaignSave.AwardType m_award;
    private PipeGUI_StampEffect m_stampEffect;
    private Vector3[] m_awardPositions;
    private bool m_inFanfare;

    public PackedSprite[] m_awards;
    public PackedSprite m_position;
    public GameObject m_stampEffectPrefab;
    public GameObject m_notifyOnFanfareComplete;

    private void Awake()
    {
        m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");

        if (m_raceManager != null)
        {
            m_raceManager.OnFinalisedRaceStats += OnFinalisedRaceStats;
            m_raceManager.OnSaveUpdatedEvent += OnSaveUpdatedEvent;
            m_raceManager.OnDisplayResults += OnDisplayResults;
        }

        // Starting positions are saved so each award sprite can be put back where it began.
        m_awardPositions = new Vector3[m_awards.Length];
        
        for (int index = 0; index < m_awards.Length; ++index)
        {
            m_awardPositions[index] = m_awards[index].transform.localPosition;
        }

        if (m_stampEffectPrefab != null)
        {
            // The stamp effect is created as a child; without a prefab, the Medals event plays no
            // fanfare.
            GameObject effect = Instantiate(m_stampEffectPrefab) as GameObject;
            effect.transform.parent = transform;
            m_stampEffect = effect.GetComponent<PipeGUI_StampEffect>();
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
        m_award = _raceStats.m_award;

        if (m_awards != null)
        {
            foreach (PackedSprite award in m_awards)
            {
                award.renderer.enabled = false;
            }
        }

        if (m_position != null)
        {
            if (_raceStats.Race.AwardPointsType == RaceEvent.PointsType.Position)
            {
                m_position.gameObject.active = true;
                m_position.renderer.enabled = true;
                // Finish positions start at 1 and animation indices at 0, so first place plays
                // animation 0.
                m_position.PlayAnim(_raceStats.m_finishPosition - 1);
                m_position.defaultAnim = _raceStats.m_finishPosition - 1;
            }
            else
            {
                m_position.renderer.enabled = false;
            }
        }
    }

    private void OnSaveUpdatedEvent(object _sender, RaceManager.SaveUpdatedArgs _args)
    {
    }

    private void OnDisplayResults(RaceManager.DisplayResults _display)
    {
        if (_display == RaceManager.DisplayResults.Medals)
        {
            // Without a stamp effect, a Medals event leaves the award sprites hidden until another
            // display event.
            if (m_stampEffect != null)
            {
                gameObject.active = true;
                StartCoroutine(PlayFanfare());
            }
        }
        else
        {
            // Any running fanfare is cut short, and the stamp effect is stopped only if a fanfare
            // was in progress.
            StopAllCoroutines();

            if ((m_stampEffect != null) && m_inFanfare)
            {
                m_stampEffect.Stop();
            }

            // The award's integer value is the number of sprites shown: a value of 2 shows
            // m_awards[0] and m_awards[1].
            int awardType = (int)m_award;
            
            for (int index = 0; index < m_awards.Length; ++index)
            {
                bool activate = awardType > index;
                m_awards[index].gameObject.active = activate;
                m_awards[index].renderer.enabled = activate;
                m_awards[index].transform.localPosition = m_awardPositions[index];
            }
        }
    }

    private IEnumerator PlayFanfare()
    {
        m_inFanfare = true;

        yield return YieldCache.WaitForOneSecond;

        m_stampEffect.gameObject.active = true;

        int awardType = (int)m_award;
        
        for (int index = 0; index < m_awards.Length; ++index)
        {
            bool activate = awardType > index;

            if (activate)
            {
                m_awards[index].renderer.enabled = true;
                // Each stamp finishes before the next award is revealed.
                yield return StartCoroutine(m_stampEffect.Play(m_awards[index].gameObject));
            }
        }

        m_inFanfare = false;

        if (m_notifyOnFanfareComplete != null)
        {
            // The target is activated before the OnFanfareComplete broadcast is sent to it.
            m_notifyOnFanfareComplete.active = true;
            m_notifyOnFanfareComplete.BroadcastMessage("OnFanfareComplete");
        }
    }
}

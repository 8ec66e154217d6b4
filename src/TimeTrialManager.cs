/*
 * At Start, finds the race manager by tag and enables its race timer when one exists.
 */
using UnityEngine;

[AddComponentMenu("Gameplay/Time Trial/Manager")]
public class TimeTrialManager : MonoBehaviour {
    private RaceManager m_raceManager;

	void Start () {
        m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>( "RaceControl" );
        if ( m_raceManager != null ) {
            m_raceManager.EnableTimer = true;
        }
	}

    void OnDestroy() {
    }
}

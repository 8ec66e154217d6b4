/*
 * Shows an identifier marker above each human racer's vehicle, one after another, in races with
 * more than one racer. Play subscribes to the race manager's launch, replay and abort events and
 * starts a coroutine. When the coroutine finishes, or when any of those events fires, all three
 * handlers are removed and the stored manager is cleared. An event also stops the coroutine, so no
 * further markers appear.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("GUI/In Race Identifiers")]
public class InRaceIdentifiers : MonoBehaviour
{
    public GameObject m_identifierPrefab = null;
    public float m_distAbove = 1.5f;
    public float m_initialDelay = 0.5f;
    public float m_quickDelay = 0.2f;
    public float m_cascadeDelay = 0.125f;
    RaceManager m_raceManager;
    
    public void Play(RaceManager _raceManager, bool _quick)
    {
        m_raceManager = _raceManager;
        // These subscriptions let a launch, replay or abort cut the sequence short through
        // AbortOnEvent.
        m_raceManager.OnRaceLaunchEvent += new System.EventHandler(AbortOnEvent);
        m_raceManager.OnRaceReplayEvent += new System.EventHandler(AbortOnEvent);
        m_raceManager.OnRaceAbortedEvent += new System.EventHandler(AbortOnEvent);
        StartCoroutine(PlayCoroutine(_raceManager, _quick));
    }

    IEnumerator PlayCoroutine(RaceManager _raceManager, bool _quick)
    {
        // Quick mode uses the shorter delay, and each human's marker waits a further
        // m_cascadeDelay; with the defaults, the second marker appears 0.75 seconds after Play.
        yield return new WaitForSeconds(_quick ? m_quickDelay : m_initialDelay);
        
        int numRacers = _raceManager.NumRacers;
        int numHumans = _raceManager.NumHumans;
        
        if(numRacers > 1 && numHumans > 0)
        {
            // The camera rotation is read once, so every marker faces the camera as it was then
            // and sits m_distAbove along the camera's up direction.
            Quaternion cameraRotation = MainCamera.Transform.rotation;
            
            for(int i = 0; i != numHumans; ++i)
            {
                yield return new WaitForSeconds(m_cascadeDelay);
                
                Vehicle vehicle = _raceManager.GetVehicle(i);
                
                if(vehicle != null)
                {
                    Vector3 pos = vehicle.Position + cameraRotation * Vector3.up * m_distAbove;
                    GameObject identifierGO = Instantiate(m_identifierPrefab, pos, cameraRotation) as GameObject;
                    // Parented to the vehicle so the marker moves with it.
                    identifierGO.transform.parent = vehicle.transform;

                    AddColourToMesh addColour = identifierGO.GetComponentInChildren<AddColourToMesh>();
                    if(addColour != null)
                    {
                        addColour.m_colour = vehicle.BrightColour;
                    }

                    RaceIdentifier identifier = identifierGO.GetComponentInChildren<RaceIdentifier>();
                    if(identifier != null)
                    {
                        identifier.Init(_raceManager, _quick);
                    }
                }
            }
        }
        
        // Removing a freshly created delegate works because delegates compare equal when their
        // target and method match.
        m_raceManager.OnRaceLaunchEvent -= new System.EventHandler(AbortOnEvent);
        m_raceManager.OnRaceReplayEvent -= new System.EventHandler(AbortOnEvent);
        m_raceManager.OnRaceAbortedEvent -= new System.EventHandler(AbortOnEvent);
        m_raceManager = null;
    }
    
    void AbortOnEvent(object _sender, System.EventArgs _args)
    {
        // Stops the marker sequence part way; markers already created are left in place.
        StopAllCoroutines();
        m_raceManager.OnRaceLaunchEvent -= new System.EventHandler(AbortOnEvent);
        m_raceManager.OnRaceReplayEvent -= new System.EventHandler(AbortOnEvent);
        m_raceManager.OnRaceAbortedEvent -= new System.EventHandler(AbortOnEvent);
        m_raceManager = null;
    }
}

/*
 * Drives the in-race pause and restart buttons and the pause options panel, and passes the
 * player's choices to the RaceControl object as broadcast messages. Start finds RaceControl and
 * subscribes to its manager's pause and preparation events, which show or hide the buttons;
 * OnDestroy removes those subscriptions. Pausing reveals the panel and requests a game-level
 * pause. Each menu choice hides the panel, waits m_delayFromPause of game-level time, unpauses and
 * then broadcasts the matching message.
 */
using UnityEngine;
using System.Collections;
using TouchScript;
using static Localisation;

[AddComponentMenu("GUI/In Race Pause")]
public class InRacePause : MonoBehaviour
{
    GameObject m_raceControl;
    RaceManager m_raceManager;

    public GameObject m_pauseButton = default(GameObject);
    public GameObject m_restartButton = default(GameObject);
    public UIBistateInteractivePanel m_optionsPanel = default(UIBistateInteractivePanel);
    public float m_delayFromPause = default(float);

    bool m_enableRestart = true;

    void Start()
    {
        m_raceControl = GameObject.FindGameObjectWithTag("RaceControl");
        if(m_raceControl != null)
        {
            m_raceManager = m_raceControl.GetComponent<RaceManager>();
            if(m_raceManager != null)
            {
                m_raceManager.OnAllowPause += OnAllowPause;
                m_raceManager.OnRacePrepared += OnRacePrepared;
            }
        }

        // HidePauseMenuOptions is read only here, so setting it after Start has no effect on this
        // instance.
        if(HidePauseMenuOptions)
        {
            Invoke("HideOptions", 0.25f);
        }
    }
    
    void OnDestroy()
    {
        if(m_raceManager != null)
        {
            m_raceManager.OnAllowPause -= OnAllowPause;
            m_raceManager.OnRacePrepared -= OnRacePrepared;
        }
    }

    void OnApplicationPause(bool _pause)
    {
        if(_pause)
        {
            // When the app is suspended, races flagged to return to the main menu do so, and other
            // races pause if pausing is currently allowed.
            if(m_raceManager.CurrentRace.ReturnToMainMenuOnSuspend)
            {
                m_raceControl.BroadcastMessage("UIEvent_GotoMainMenu", SendMessageOptions.DontRequireReceiver);
            }
            else if(PauseEnabled)
            {
                OnPauseGame();
            }
        }
    }

    // Accessors

    public bool PauseEnabled
    {
        get
        {
            return m_pauseButton.active;
        }
        set
        {
            m_pauseButton.active = value;
            // The restart button shows only when pausing is allowed and restart has not been
            // turned off.
            m_restartButton.active = value && RestartEnabled;
        }
    }
    
    public bool RestartEnabled
    {
        get
        {
            return m_enableRestart;
        }
        set
        {
            m_enableRestart = value;
            // Setting restart shows or hides its button directly, whatever PauseEnabled is.
            m_restartButton.active = value;
        }
    }

    public static bool HidePauseMenuOptions
    {
        private get; set;
    }

    // Events
    
    void OnAllowPause(bool _enable)
    {
        PauseEnabled = _enable;
    }
    
    void OnRacePrepared()
    {
        // Multiplayer races and races that forbid a mid-race restart lose the restart button, and
        // the pause button moves to x 0 within its parent.
        if(m_raceManager.NumHumans > 1 || m_raceManager.CurrentRace.NoMidRaceRestart)
        {
            RestartEnabled = false;
            Vector3 pos = m_pauseButton.transform.localPosition;
            pos.x = 0.0f;
            m_pauseButton.transform.localPosition = pos;
        }
    }
    
    // Private members

    void OnPauseGame()
    {
        if(!m_optionsPanel.IsShowing)
        {
            m_optionsPanel.Reveal();
            TimeEx.RequestPause(PauseLevel.Game);
            // Turning off the pause button while the panel is open blocks a second pause; Unpause
            // turns it back on.
            PauseEnabled = false;
            // Screen sleep follows the system setting while paused, and resuming blocks sleep
            // again.
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    void OnRestartGame()
    {
        if(m_raceControl != null)
        {
            PauseEnabled = false;
            m_raceControl.BroadcastMessage("UIEvent_RestartRace", SendMessageOptions.DontRequireReceiver);
        }
    }
    
    void Unpause()
    {
        TimeEx.RequestUnPause(PauseLevel.Game);
        PauseEnabled = true;
    }
    
    void OnResumeSelected()
    {
        if(m_optionsPanel.IsShowing)
        {
            m_optionsPanel.Hide();
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            StartCoroutine(DelayedRaceControlBroadcast("UIEvent_ResumeRace"));
        }
    }
    
    void OnLeaveRaceSelected()
    {
        m_optionsPanel.Hide();
        StartCoroutine(DelayedRaceControlBroadcast("UIEvent_LeaveRace"));
    }

    void OnMainMenuSelected()
    {
        m_optionsPanel.Hide();
        StartCoroutine(DelayedRaceControlBroadcast("UIEvent_GotoMainMenu"));
    }
    
    void OnHelpSelected()
    {
        Application.ExternalEval("window.open('http://www.developer.example/slingshotwebdemofaq.htm', '_blank')");
    }
    
    // Coroutine to add a small delay before performing an action, to allow the panel to hide.
    IEnumerator DelayedRaceControlBroadcast(string _methodName)
    {
        float elapsedTime = 0.0f;
        
        if(TimeEx.IsAvailable)
        {
            // Adds up TimeEx.DeltaTime for the game pause level after each frame; if TimeEx is
            // unavailable, the wait is skipped.
            while(elapsedTime < m_delayFromPause)
            {
                yield return null;
                elapsedTime += TimeEx.DeltaTime(PauseLevel.Game);
            }
        }

        // Unpauses before broadcasting, so the receiver runs with the game already unpaused.
        Unpause();
        
        if(m_raceControl != null)
        {
            m_raceControl.BroadcastMessage(_methodName, SendMessageOptions.DontRequireReceiver);
        }
    }

    void HideOptions()
    {
        // Activates the panel, then makes every button fully transparent, enlarges it by a factor
        // of 1.35 and destroys its text child.
        m_optionsPanel.gameObject.SetActiveRecursively(true);
        UIButton[] buttons = m_optionsPanel.GetComponentsInChildren<UIButton>();
        if(buttons != null)
        {
            foreach(var button in buttons)
            {
                button.Color = new Color(1.0f,1.0f,1.0f,0.0f);
                button.transform.localScale = button.transform.localScale * 1.35f;

                var spriteText = button.GetComponentInChildren<SpriteText>();
                DestroyObject(spriteText.gameObject);
            }
        }
    }
}

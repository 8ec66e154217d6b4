using System;
using System.IO;
using System.Collections;
using UnityEngine;

/// <summary>
/// A monobehaviour class which attaches to the share button in the 'results_screen' prefab in the race
/// over scene. The resulting screen is captures and saved and can then be sent via twitter or facebook.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class PipeGUI_ShareResult : MonoBehaviour
{
    private const string c_tempScreenshotPath = "ShareScreenshot.png";
    private const string c_imageExtension = ".png";
    /// <summary>
    /// Quality 95 on the 0 to 100 JPEG scale.
    /// </summary>
    private const float c_jpgQuality = 95.0f;
    private const int c_encoderBlocksPerFrame = 64;
    private const float c_startupDelay = 1.0f;
    private const float c_captureDelay = 0.25f;
    private const float c_postButtonsDelay = 0.25f;
    private const int c_processLinesPerFrame = 8;
    private const int c_twitterCharacterLimit = 140;
    private const string c_postText = "My race result";
    private const string c_resultFormat = "{0}: finished in position {1} with a time of {2}";

	private RaceManager m_raceManager = null;
    private RaceStats m_raceStats = null;
	private UIButton m_button = null;
    private string m_screenshotPath = null;
    private bool m_captureInProgress = false;
    private bool m_hasCapturedScreenshot = false;
    /// <summary>
    /// Set once in Awake; when false, the share, Twitter and Facebook entry points return at once.
    /// </summary>
    private bool m_isTrusted = false;

	public GameObject m_text                      = null;
    public UIButton m_twitterButton               = null;
    public UIButton m_facebookButton              = null;
    public UIBistateInteractivePanel m_twitterPanel = null;
    public UIBistateInteractivePanel m_facebookPanel = null;
    public TrustedDeviceList m_trustedDevices     = null;    

    public PipeGUI_Results_ParticleTrigger[] m_particles = null;
    public float m_captureDelay = 0.0f;
    public int m_maxCaptureWidth = 512;

    private void Awake()
    {
        m_button = GetComponent<UIButton>();

        if (m_trustedDevices == null)
        {
            // No device list given means all devices are allowed to share.
            m_isTrusted = true; // default to true for older projects for forward compatibility.
        }
        else
        {
            m_isTrusted = m_trustedDevices.IsThisDeviceTrusted();
        }
    }

	private void Start()
	{
		GameObject raceManagerGO = GameObject.FindGameObjectWithTag("RaceControl");
		if (raceManagerGO != null)
		{
			m_raceManager = raceManagerGO.GetComponent<RaceManager>();
            m_raceManager.OnDisplayResults += OnDisplayResults;
            m_raceManager.OnFinalisedRaceStats += OnFinalisedRaceStats;
        }

        TwitterManager.loginSucceeded += TweetAfterLogin;
        TwitterManager.loginFailed += TwitterLoginFailed;
        TwitterManager.postSucceeded += TwitterPostSuccess;
        TwitterManager.postFailed += TwitterPostFailed;
        FacebookManager.loginSucceeded += PostToFacebookAfterLogin;
        FacebookManager.loginFailed += FacebookLoginFailed;

		// show/hide visuals depending on trusted device setting.
		gameObject.SetActiveRecursively(m_isTrusted);
		m_button.controlIsEnabled = m_isTrusted;

		HidePostButtons();
    }

    private void OnDestroy()
    {
		if (m_raceManager != null)
		{
            m_raceManager.OnDisplayResults -= OnDisplayResults;
            m_raceManager.OnFinalisedRaceStats -= OnFinalisedRaceStats;
        }

        TwitterManager.loginSucceeded -= TweetAfterLogin;
        TwitterManager.loginFailed -= TwitterLoginFailed;
        TwitterManager.postSucceeded -= TwitterPostSuccess;
        TwitterManager.postFailed -= TwitterPostFailed;
        FacebookManager.loginSucceeded -= PostToFacebookAfterLogin;
        FacebookManager.loginFailed -= FacebookLoginFailed;
    }

    private void OnEnable()
    {
        m_screenshotPath = null;
        m_hasCapturedScreenshot = false;
        HidePostButtons();
    }

	/// <summary>
	/// Each Medals stage resets the share state, so a new race needs a new capture.
	/// </summary>
	public void OnDisplayResults(RaceManager.DisplayResults _displayResults)
	{
        if (m_raceManager == null)
        {
            return; // meta scene.
        }

		if (_displayResults == RaceManager.DisplayResults.Medals)
		{
			// renable the share visuals and reset the components.
			m_button.renderer.enabled = m_isTrusted;
			m_text.renderer.enabled = m_isTrusted;
            m_hasCapturedScreenshot = false;
			m_button.controlIsEnabled = true;
			HidePostButtons();
		}
	}

    /// <summary>
    /// Repeated presses after a capture do nothing; while a capture runs the button stays disabled.
    /// </summary>
    public void OnShareResults()
    {
        // this function is always callable even if the share button is disabled, since
        // I couldn't find a way to easily intercept it.
        if (!m_isTrusted)
        {
            return;
        }

        if (!m_hasCapturedScreenshot)
        {
            m_button.controlIsEnabled = false;

            if (m_raceManager != null)
            {
                // Blocks end-of-race input until capture finishes.
                m_raceManager.SuppressEndRaceInput = true;
            }

            StartCoroutine(CaptureScreenShot());
        }
    }

    private IEnumerator CaptureScreenShot()
    {
        // start any particle effects that need to play.
        if (m_particles != null)
        {
            foreach (PipeGUI_Results_ParticleTrigger particles in m_particles)
            {
                particles.TriggerForCapture();
            }
        }

        // wait a bit so that the effects are on screen.
        yield return StartCoroutine(WaitForRealSeconds(m_captureDelay));

        // pause the game.
        if (TimeEx.IsAvailable)
        {
            TimeEx.RequestPause(PauseLevel.Gameplay);
        }

        // hide share button visuals.
        m_button.renderer.enabled = false;
        m_text.renderer.enabled = false;

        // wait a bit so that the button is removed from the screen capture.
		yield return null;
        
        // capture the screenshot.
        ScreenCapture screenCapture = ScreenCapture.Get;
        if (screenCapture != null)
        {
            int screenWidth = Screen.width;
            int screenHeight = Screen.height;
            float aspect = (float)screenWidth / (float)screenHeight;
            // Width is capped at m_maxCaptureWidth and height keeps the screen aspect; a 1136x640
            // screen at cap 512 gives 512x288.
            int captureWidth = System.Math.Min(m_maxCaptureWidth, screenWidth);
            int captureHeight = Mathf.RoundToInt((float)captureWidth / aspect);
            bool isCapturing = screenCapture.PerformCapture(captureWidth, captureHeight, false, OnCaptured);
            if (isCapturing)
            {
                // The capture continues in OnCaptured.
                yield break; // the function will callback later.
            }
        }

        // if here, we failed to initialize the screen capture component for screenshots, so activate fallback.
        StartCoroutine(CaptureScreenShotFallback());
    }

    /// <summary>
    /// Undoes the input suppression and the gameplay pause that CaptureScreenShot set.
    /// </summary>
    private void TidyUpCapture()
    {
        m_captureInProgress = false;
        
        if (m_raceManager != null)
        {
            m_raceManager.SuppressEndRaceInput = false;
        }

        // unpause the game.
        if (TimeEx.IsAvailable)
        {
            TimeEx.RequestUnPause(PauseLevel.Gameplay);
        }
    }

    private void OnCaptured(Texture2D _capture)
    {
        StartCoroutine(CaptureScreenShotCoroutine(_capture));
    }
    
    private string GetScreenshotPath()
    {
        // A random file name under the temporary cache keeps each capture in a separate file.
        return Application.temporaryCachePath + "/" + Path.GetRandomFileName() + c_imageExtension;
    }

    private void PrepareToPostScreenshot(string _screenshotPath)
    {
        // set the screenshot path.
        m_screenshotPath = _screenshotPath;

        // The path is kept only if the file exists, so the post buttons appear only after a real
        // save.
        if (File.Exists(m_screenshotPath))
        {
            m_hasCapturedScreenshot = true;
            DisplayPostButtons();
            Debug.Log(string.Format("Share: Screenshot taken: {0}", _screenshotPath));
        }
        else
        {
            m_screenshotPath = null;
            Debug.Log(string.Format("Share: Failed to take screenshot: {0}", _screenshotPath));
        }
    }

    private IEnumerator CaptureScreenShotCoroutine(Texture2D _capture)
    {
        // the game carries on while the capture is saved.
        TidyUpCapture();

        string screenshotPath = GetScreenshotPath();
        Directory.CreateDirectory(Path.GetDirectoryName(screenshotPath));
        File.WriteAllBytes(screenshotPath, _capture.EncodeToPNG());
        Destroy(_capture);

        yield return StartCoroutine(WaitForRealSeconds(c_postButtonsDelay));
        PrepareToPostScreenshot(screenshotPath);
    }

    /// <summary>
    /// Measures time with TimeEx when present, otherwise with realtimeSinceStartup; both keep
    /// counting while Time.timeScale is zero.
    /// </summary>
    private IEnumerator WaitForRealSeconds(float _seconds)
    {
        if (TimeEx.IsAvailable)
        {
            float elapsedTime = 0;
            while (elapsedTime < _seconds)
            {
                yield return null; 
                elapsedTime += TimeEx.DeltaTime(PauseLevel.Game);
            }
        }
        else
        {
            float time = Time.realtimeSinceStartup;
            float endTime = time + _seconds;
            while (time < endTime)
            {
                yield return null;
                time = Time.realtimeSinceStartup;
            }
        }
    }

    private IEnumerator CaptureScreenShotFallback()
    {
        // the engine writes the screenshot under the persistent data path at the end of the frame.
        string screenshotPath = Application.persistentDataPath + "/" + c_tempScreenshotPath;
        if (File.Exists(screenshotPath))
        {
            File.Delete(screenshotPath);
        }
        Application.CaptureScreenshot(c_tempScreenshotPath);
        yield return StartCoroutine(WaitForRealSeconds(c_captureDelay));

        TidyUpCapture();

        yield return StartCoroutine(WaitForRealSeconds(c_postButtonsDelay));
        PrepareToPostScreenshot(screenshotPath);
    }

    private void DisplayPostButtons()
    {
        if (!m_isTrusted)
        {
            return;
        }

        // Panels are brought in only after a capture exists.
        if (m_hasCapturedScreenshot)
        {
            // 1. twitter.
            m_twitterPanel.BringIn();
            m_twitterButton.controlIsEnabled = true;

            // 2. facebook.
            m_facebookPanel.BringIn();
            m_facebookButton.controlIsEnabled = true;
        }
    }

    private void HidePostButtons()
    {
        m_twitterPanel.Dismiss();
        m_twitterButton.controlIsEnabled = false;
        m_facebookPanel.Dismiss();
        m_facebookButton.controlIsEnabled = false;
    }

    public void OnTwitter()
    {
        if (!m_isTrusted)
        {
            return;
        }

        // the button stays disabled until the post is done with.
        m_twitterButton.controlIsEnabled = false;
        if (TwitterBinding.isLoggedIn())
        {
            Tweet();
        }
        else
        {
            // the post follows in TweetAfterLogin.
            TwitterBinding.login();
        }
    }

    private void TweetAfterLogin()
    {
        Tweet();
    }

    private void TwitterLoginFailed(string _error)
    {
        Debug.Log(string.Format("Share: Twitter login failed: {0}", _error));
        m_twitterButton.controlIsEnabled = true;
    }

    private void Tweet()
    {
        string text = GetResultText();
        if (text.Length > c_twitterCharacterLimit)
        {
            text = text.Substring(0, c_twitterCharacterLimit);
        }
        TwitterBinding.post(text, m_screenshotPath);
    }

    private void TwitterPostSuccess()
    {
        // the result is shared there, so the button goes.
        Debug.Log("Share: Posted to Twitter");
        m_twitterPanel.Dismiss();
    }
    
    private void TwitterPostFailed(string _error)
    {
        Debug.Log(string.Format("Share: Failed to post to Twitter: {0}", _error));
        m_twitterButton.controlIsEnabled = true;
    }

    public void OnFacebook()
    {
        if (!m_isTrusted)
        {
            return;
        }

        // the button stays disabled until the post is done with.
        m_facebookButton.controlIsEnabled = false;
        if (FacebookBinding.isLoggedIn())
        {
            PostToFacebook();
        }
        else
        {
            // the post follows in PostToFacebookAfterLogin.
            FacebookBinding.login();
        }
    }

    private void PostToFacebookAfterLogin()
    {
        PostToFacebook();
    }

    private void FacebookLoginFailed(string _error)
    {
        Debug.Log(string.Format("Share: Facebook login failed: {0}", _error));
        m_facebookButton.controlIsEnabled = true;
    }

    private void PostToFacebook()
    {
        FacebookBinding.post(GetResultText(), m_screenshotPath, FacebookCompletionHandler);
    }

    private void FacebookCompletionHandler(string _error, object _result)
    {
        if (_error == null)
        {
            // the result is shared there, so the button goes.
            Debug.Log(string.Format("Share: Posted to Facebook: {0}", _result));
            m_facebookPanel.Dismiss();
        }
        else
        {
            Debug.Log(string.Format("Share: Failed to post to Facebook: {0}", _error));
            m_facebookButton.controlIsEnabled = true;
        }
    }

    /// <summary>
    /// The line posted with the screenshot: the race, the finishing position and the race time
    /// when the race's stats were given, else a plain line.
    /// </summary>
    private string GetResultText()
    {
        if (m_raceStats == null)
        {
            return c_postText;
        }
        return string.Format(c_resultFormat, m_raceStats.Race.DisplayName, m_raceStats.m_finishPosition, UIUtils.FormatBestRaceTime(m_raceStats.m_raceTime));
    }

    private void OnFinalisedRaceStats(RaceStats _raceStats)
    {
        m_raceStats = _raceStats;
    }
}

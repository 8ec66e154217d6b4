/*
 * Draws the title-screen menu with immediate-mode GUI. It shows player and AI counts, AI
 * difficulty and camera toggles held in PersistentState and Settings, a grid of track buttons that
 * load scenes, and a quit button. Awake caches styles and label content; Start resets time
 * settings and starts the fade; Update raises the fade alpha. OnGUI then draws everything in a
 * fixed 1920 × 1200 layout scaled to the screen. Because of ExecuteInEditMode the menu also draws
 * in the editor, where it skips the fade.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class MenuScript : MonoBehaviour
{
    /// <summary>
    /// The upper bound on human and AI players combined.
    /// </summary>
    const int c_maxTotalPlayers = 4;

    public GUISkin guiSkin;

    private GUIStyle titleStyle;

    private GUIStyle menuLabelStyle;

    private GUIStyle buttonStyle;

    private GUIContent grappleRacerText;

    private GUIContent loadingText;

    private GUIContent playersText;

    private GUIContent aiPlayersText;

    private GUIContent plusText;

    private GUIContent minusText;

    private GUIContent[] aiOptionTexts;

    private GUIContent trackText;

    private GUIContent quitText;

    private PersistentState persistentState;

    private float alphaFade;

    private bool isLoading;

    void Awake()
    {
        // Turns off the GUILayout pass, since all drawing here uses explicit rects.
        useGUILayout = false;

        // guiSkin must be assigned before Awake; the styles are looked up by name once and reused
        // on every OnGUI call.
        titleStyle = guiSkin.FindStyle( "Title" );
        menuLabelStyle = guiSkin.FindStyle( "MenuLabel" );
        buttonStyle = guiSkin.FindStyle( "button" );

        grappleRacerText = new GUIContent( "Grapple Racer" );
        loadingText = new GUIContent( "Loading..." );
        playersText = new GUIContent( "Players" );
        aiPlayersText = new GUIContent( "AI Players" );
        plusText = new GUIContent( "+" );
        minusText = new GUIContent( "-" );
        aiOptionTexts = new GUIContent[] { new GUIContent( "Easy" ), new GUIContent( "Medium" ), new GUIContent( "Hard" ) };
        trackText = new GUIContent( "Track" );
        quitText = new GUIContent( "Quit" );
    }

    void Start()
    {
        // Make sure the game is running at normal speed
        Time.timeScale = 1.0f;

        // Get rid of any crazy frame rates caused by pausing whilst in split-screen
        Time.maximumDeltaTime = 0.1f;

        // When this is null, OnGUI leaves out the option controls but still draws the track and
        // quit buttons.
        persistentState = PersistentState.Get();

        // In play mode the menu fades in from transparent; in the editor it appears fully opaque
        // at once.
        alphaFade = Application.isPlaying ? 0.0f : 1.0f;

        isLoading = false;
    }

    void OnDestroy()
    {
        guiSkin = null;
        persistentState = null;

        // The references are dropped before the forced collection so this object no longer holds
        // the skin or state.
        System.GC.Collect();
    }

    void Update()
    {
        float fInc = Time.deltaTime * 2.0f;
        // Alpha rises by 2 per second, so the fade-in lasts half a second and then stays at 1.
        alphaFade = Mathf.Min( 1.0f, alphaFade + fInc );
    }

    void OnGUI()
    {
        GUI.skin = guiSkin;
        // scale to use a resolution-independent dimensions scheme (reference resolution = 1920 * 1200)
        GUI.matrix = Matrix4x4.TRS( Vector3.zero, Quaternion.identity, new Vector3( Screen.width / 1920.0f, Screen.height / 1200.0f, 1.0f ) );

        // start with full transparency for a fade-in effect on load
        Color oldColor = GUI.color;
        // Everything drawn after this in the pass uses this alpha.
        oldColor.a = alphaFade;
        GUI.color = oldColor;

        // title
        GUI.Label( new Rect( 800.0f, 50.0f, 300.0f, 100.0f ), grappleRacerText, titleStyle );

        // Once a track is chosen, later passes draw only the title and the loading label.
        if( isLoading )
        {
            GUI.Label( new Rect( 800.0f, 500.0f, 300.0f, 100.0f ), loadingText, titleStyle );
        }
        else
        {
            // options
            if( persistentState != null )
            {
                // players
                GUI.Label( new Rect( 400.0f, 200.0f, 300.0f, 100.0f ), playersText, menuLabelStyle );
                if( GUI.Button( new Rect( 400.0f, 280.0f, 60.0f, 60.0f ), minusText, buttonStyle ) )
                {
                    // must have a human or at least 1 AI
                    int minLocalControllers = persistentState.numAIPlayersToSpawn > 0 ? 0 : 1;
                    // With 0 AIs the player count bottoms out at 1; with any AI it can drop to 0.
                    persistentState.numPlayersToSpawn = Mathf.Max( minLocalControllers, persistentState.numPlayersToSpawn - 1 );
                }
                GUI.Label( new Rect( 400.0f, 250.0f, 300.0f, 100.0f ), persistentState.numPlayersToSpawn.ToString(), menuLabelStyle );
                if( GUI.Button( new Rect( 660.0f, 280.0f, 60.0f, 60.0f ), plusText, buttonStyle ) )
                {
                    persistentState.numPlayersToSpawn = Mathf.Min( c_maxTotalPlayers, persistentState.numPlayersToSpawn + 1 );
                    // must not have more AIs than open player slots
                    int playerSlotsLeft = c_maxTotalPlayers - persistentState.numPlayersToSpawn;
                    // Example: with 3 players and 1 AI, pressing plus gives 4 players and 0 free
                    // slots, so the AI count drops to 0.
                    persistentState.numAIPlayersToSpawn = System.Math.Min( playerSlotsLeft, persistentState.numAIPlayersToSpawn );
                }

                // AIs
                GUI.Label( new Rect( 400.0f, 350.0f, 300.0f, 100.0f ), aiPlayersText, menuLabelStyle );
                if( GUI.Button( new Rect( 400.0f, 430.0f, 60.0f, 60.0f ), minusText, buttonStyle ) )
                {
                    // must have a human or at least 1 AI
                    int minAIs = persistentState.numPlayersToSpawn > 0 ? 0 : 1;
                    persistentState.numAIPlayersToSpawn = Mathf.Max( minAIs, persistentState.numAIPlayersToSpawn - 1 );
                }
                GUI.Label( new Rect( 400.0f, 400.0f, 300.0f, 100.0f ), persistentState.numAIPlayersToSpawn.ToString(), menuLabelStyle );
                if( GUI.Button( new Rect( 660.0f, 430.0f, 60.0f, 60.0f ), plusText, buttonStyle ) )
                {
                    persistentState.numAIPlayersToSpawn = Mathf.Min( c_maxTotalPlayers, persistentState.numAIPlayersToSpawn + 1 );
                    // must not have more local players than open player slots
                    int playerSlotsLeft = c_maxTotalPlayers - persistentState.numAIPlayersToSpawn;
                    // Example: with 3 players and 2 AIs, pressing plus gives 3 AIs and 1 free
                    // slot, so the player count drops to 1.
                    persistentState.numPlayersToSpawn = System.Math.Min( playerSlotsLeft, persistentState.numPlayersToSpawn );
                }

                // AI difficulty
                persistentState.aiDifficulty = (AIDifficulty)GUI.SelectionGrid( new Rect( 400.0f, 540.0f, 300.0f, 200.0f ), (int)persistentState.aiDifficulty, aiOptionTexts, 1 );

                int toggleY = 820; // continue from last element used above (this allows easier insertion of further options)
                // The toggles are stacked 80 units apart, from y = 820 downward.
                Settings.DynamicCamera = GUI.Toggle( new Rect( 400.0f, toggleY, 300.0f, 100.0f ), Settings.DynamicCamera, "Dynamic Camera" );
                toggleY += 80;
                Settings.DynamicCameraTrackAI = GUI.Toggle( new Rect( 400.0f, toggleY, 300.0f, 100.0f ), Settings.DynamicCameraTrackAI, "Track AI Players" );
                toggleY += 80;
                persistentState.m_aiControlHumans = GUI.Toggle( new Rect( 400.0f, toggleY, 300.0f, 100.0f ), persistentState.m_aiControlHumans, "AI Control Humans" );
                toggleY += 80;
            }

            // tracks
            string[] validScenes = {
                "TitleScreen",
                "Track_Tutorial_1.3_Blockout",
                "Track_1",
                "Track_DJS_1",
                "Track_MAH_1",
                "Track_MAH_2",
                "Track_MAH_3",
                "Track_MAH_4",
                "Track_MJS_1",
                "Track_MJS_2",
                "Track_TJH_2_Blockout",
                "Track_TJH_3",
                "Track_1_Blockout",
                "SoakTest"};

            // Tracks fill columns of five starting at (800, 250), with each new column 400 units
            // further right; the 14 names give columns of 5, 5 and 4.
            float firstTrackX = 800.0f;
            float firstTrackY = 250.0f;
            float xStep = 400.0f;
            float ySpacing = 60.0f;
            int maxTracksPerColumn = 5;
            float curX = firstTrackX;
            float curY = firstTrackY;
            int numTracksInCurrentColumn = 0;
            for( int i = 0; i < validScenes.Length; ++i )
            {
                string track = validScenes[i];
                // Underscores become spaces only in the button label; the raw scene name is what
                // gets loaded.
                track = track.Replace( '_', ' ' );

                // Every button is sized from the fixed word Track rather than its own label, so
                // all track buttons share one size.
                Vector2 size = buttonStyle.CalcSize( trackText );
                if( GUI.Button( new Rect( curX, curY, size.x + 200.0f, size.y + 30.0f ), track, buttonStyle ) )
                {
                    // Set before the load so that later GUI passes show the loading label instead
                    // of the menu.
                    isLoading = true;
                    Application.LoadLevel( validScenes[i] );
                }

                curY += size.y + ySpacing;

                ++numTracksInCurrentColumn;

                if( numTracksInCurrentColumn >= maxTracksPerColumn )
                {
                    curX += xStep;
                    curY = firstTrackY;

                    numTracksInCurrentColumn = 0;
                }
            }

            // quit button
            if( GUI.Button( new Rect( 800.0f, 1000.0f, 300.0f, 100.0f ), quitText, buttonStyle ) )
            {
                // Application.Quit has no effect inside the editor.
                Application.Quit();
            }
        }
    }
}

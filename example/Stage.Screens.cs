// The screens' part of the stage: the menu scenes (TitleScreen, OptionsScreen, OptionsScreenDebug,
// CreditsScreen, TourSelection, RaceSelection, FreeplayPlayerSelection, FreeplayTrackSelection),
// the in-race GUI scene a race loads on top of its track (InRaceGUI, and its Simple and Tutorial3
// forms) and the lap and position popups. Each control is
// named so `press NAME` reaches it and invokes the handler its screen expects; the menus browse
// the campaigns in src/Resources/Campaigns.
//
// The title screen starts the game's race control from the prefab "Prefabs/RaceControl" (tagged
// RaceControl, kept between scenes; it carries GameManager, RaceManager, SaveManager, ...) when
// there is none yet.
using UnityEngine;

namespace Example
{
	public static partial class Stage
	{
		/// <summary>
		/// Resources path of the race-control prefab; BuildTitleScreen loads it untyped and casts
		/// the result to GameObject.
		/// </summary>
		public const string c_raceControlPrefab = "Prefabs/RaceControl";
		/// <summary>
		/// Campaign resource paths, each loaded through Campaign(). Single player and freeplay are
		/// loaded twice on the title screen, once for the standard field and once for the dev
		/// field.
		/// </summary>
		public const string c_singlePlayerCampaign = "Campaigns/SinglePlayer";
		public const string c_bonusCampaign = "Campaigns/SinglePlayerBonus";
		public const string c_demoCampaign = "Campaigns/Demo";
		public const string c_freeplayCampaign = "Campaigns/Freeplay";
		public const string c_turnBasedCampaign = "Campaigns/TurnBased";

		// The campaigns with a save of their own (what resetting the game empties)
		public static readonly string[] s_savedCampaigns = { c_singlePlayerCampaign, c_bonusCampaign, c_demoCampaign };

		/// <summary>
		/// Award names in sprite order: index 0 is Bronze and 2 is Gold. The array's length sets
		/// how many award sprites a race plate gets and how many medals the grade plate gets, and
		/// each name ends the object's name, as in "RacePlate1Silver" or "MedalGold".
		/// </summary>
		static readonly string[] s_awardNames = { "Bronze", "Silver", "Gold" };

		/// <summary>
		/// Binds each scene name to the method that builds it. The three in-race names share
		/// BuildInRaceGUI, so the Simple and Tutorial3 scenes get exactly the same objects as
		/// InRaceGUI.
		/// </summary>
		static partial void RegisterScreens()
		{
			EngineHost.RegisterScene( "TitleScreen", BuildTitleScreen );
			EngineHost.RegisterScene( "OptionsScreen", BuildOptionsScreen );
			EngineHost.RegisterScene( "OptionsScreenDebug", BuildOptionsScreenDebug );
			EngineHost.RegisterScene( "CreditsScreen", BuildCreditsScreen );
			EngineHost.RegisterScene( "TourSelection", BuildTourSelection );
			EngineHost.RegisterScene( "RaceSelection", BuildRaceSelection );
			EngineHost.RegisterScene( "FreeplayPlayerSelection", BuildFreeplayPlayerSelection );
			EngineHost.RegisterScene( "FreeplayTrackSelection", BuildFreeplayTrackSelection );
			EngineHost.RegisterScene( "InRaceGUI", BuildInRaceGUI );
			EngineHost.RegisterScene( "InRaceGUI_Simple", BuildInRaceGUI );
			EngineHost.RegisterScene( "InRaceGUI_Tutorial3", BuildInRaceGUI );

			// The labels RaceManager pops up over the racers (lap, position, finished)
			foreach ( string popup in new[] { "LapPopup", "PositionPopup" } )
			{
				// The prefab path is built from the popup's name, e.g. "Prefabs/Popups/LapPopup";
				// both popups get the same PositionPopup component.
				GameObject prefab = EngineHost.NewPrefab( "Prefabs/Popups/" + popup );
				prefab.AddComponent<PositionPopup>();
			}
		}

		/// <summary>
		/// Loads a RaceCampaign asset by resource path with a typed Resources.Load, so a missing
		/// path or an asset of another type yields null rather than a failed cast. Its signature
		/// also lets it serve as the converter in Array.ConvertAll.
		/// </summary>
		public static RaceCampaign Campaign( string _path )
		{
			// The explicit type argument makes Resources.Load match only RaceCampaign assets at
			// that path.
			return (RaceCampaign)Resources.Load( _path, typeof( RaceCampaign ) );
		}

		// ---- Menus ----

		static void BuildTitleScreen()
		{
			// Camera only, with no UI manager; only the options screen and the in-race GUI ask for
			// one.
			UiCamera( false );
			GameObject root = new GameObject( "TitleScreenGUI" );

			// The welcome bubble has no instructor (null) and gets two localized messages that
			// carry only their IDs.
			PipeGUI_InstructorWelcome welcome = UiObject( "Welcome", root ).AddComponent<PipeGUI_InstructorWelcome>();
			welcome.m_speech = UiSpeech( "WelcomeSpeech", root, null );
			welcome.m_messages = new[] { Loc( "ID_Welcome1" ), Loc( "ID_Welcome2" ) };

			PipeGUI_InstructorRateApp rateApp = UiObject( "RateApp", root ).AddComponent<PipeGUI_InstructorRateApp>();
			rateApp.m_speech = UiSpeech( "RateAppSpeech", root, null );
			// The four rating buttons are parented to the rating bubble's object, not to the root,
			// so they sit inside that bubble.
			GameObject rateSpeech = rateApp.m_speech.gameObject;
			UiButton( "RateNow", rateSpeech, rateApp, "OnRateNowSelected", "Rate now" );
			UiButton( "RateProblems", rateSpeech, rateApp, "OnProblemsSelected", "Problems?" );
			UiButton( "RateRemind", rateSpeech, rateApp, "OnRemindSelected", "Remind me" );
			UiButton( "RateNever", rateSpeech, rateApp, "OnNeverSelected", "Never" );

			// The single-player panel starts shown and the freeplay panel hidden; TitleScreenGUI
			// receives both so its handlers can switch them.
			UIBistateInteractivePanel singlePlayer = UiPanel( "SinglePlayerPanel", root, true );
			UIBistateInteractivePanel freeplay = UiPanel( "FreeplayPanel", root, false );
			TitleScreenGUI title = root.AddComponent<TitleScreenGUI>();
			// Untyped load: the result is cast to GameObject, so an asset of another type at this
			// path would throw on the cast.
			title.m_raceControlPrefab = (GameObject)Resources.Load( c_raceControlPrefab );
			title.m_singlePlayerCampaign = Campaign( c_singlePlayerCampaign );
			title.m_singlePlayerBonusCampaign = Campaign( c_bonusCampaign );
			title.m_freePlayCampaign = Campaign( c_freeplayCampaign );
			title.m_turnBasedCampaign = Campaign( c_turnBasedCampaign );
			// The dev fields receive the same campaign assets as the standard single-player and
			// freeplay fields.
			title.m_singlePlayerCampaignDev = Campaign( c_singlePlayerCampaign );
			title.m_freePlayCampaignDev = Campaign( c_freeplayCampaign );
			title.m_demoCampaign = Campaign( c_demoCampaign );
			title.m_rateApp = rateApp;
			title.m_singlePlayerPanel = singlePlayer;
			title.m_freeplayPanel = freeplay;

			// Campaign, Bonus and DemoTour go inside the single-player panel, Local and Online
			// inside the freeplay panel, and FreePlay and Options on the root, so the root buttons
			// stay reachable whichever panel is hidden.
			UiButton( "Campaign", singlePlayer.gameObject, title, "OnStandardSinglePlayerSelected", "Single player" );
			UiButton( "Bonus", singlePlayer.gameObject, title, "OnBonusSinglePlayerSelected", "Bonus" );
			UiButton( "DemoTour", singlePlayer.gameObject, title, "OnSinglePlayerSelected", "Demo" );
			UiButton( "FreePlay", root, title, "OnFreePlaySelected", "Free play" );
			UiButton( "LocalFreeplay", freeplay.gameObject, title, "OnLocalFreeplaySelected", "Local" );
			UiButton( "TurnBased", freeplay.gameObject, title, "OnTurnBasedFreeplaySelected", "Online" );
			UiButton( "Options", root, title, "OnOptionsSelected", "Options" );
		}

		static void BuildOptionsScreen()
		{
			// This screen takes a UI manager because its confirm dialog's buttons sit on the Popup
			// layer, which only the manager's camera mask adds to GUI.
			UiCamera( true );
			GameObject root = new GameObject( "OptionsScreen" );
			PipeGUI_OptionsScreen options = root.AddComponent<PipeGUI_OptionsScreen>();
			// Puts the VolumeSample sound on the root's audio source as the clip for the volume
			// controls.
			root.audio.clip = Sound( "VolumeSample" );
			// Maps the three saved campaign paths to loaded campaigns in the same order: single
			// player, bonus, demo.
			options.m_campaigns = System.Array.ConvertAll( s_savedCampaigns, Campaign );

			// The yes/no dialog holds back the screen's (GUI) layer, so its buttons are on the
			// dialogs' layer (Popup)
			PipeGUI_Instructor instructor = UiInstructor( "Instructor", root );
			// The confirm bubble shares the screen's instructor, and its yes/no component goes on
			// the bubble's own object.
			PipeGUI_InstructorSpeech speech = UiSpeech( "ConfirmDialog", root, instructor );
			PipeGUI_InstructorYesNo dialog = speech.gameObject.AddComponent<PipeGUI_InstructorYesNo>();
			dialog.m_instructor = instructor;
			options.m_confirmationDialog = dialog;
			// UiObject put every object on the GUI layer; here the bubble object and both buttons
			// are moved to Popup. Their text and prompt children keep the GUI layer, because
			// setting a layer does not carry to children.
			int popup = LayerMask.NameToLayer( "Popup" );
			speech.gameObject.layer = popup;
			UiButton( "ConfirmYes", speech.gameObject, dialog, "OnConfirmSelected", "Yes" ).gameObject.layer = popup;
			UiButton( "ConfirmNo", speech.gameObject, dialog, "OnCancelSelected", "No" ).gameObject.layer = popup;

			// Each slider and toggle calls back into PipeGUI_OptionsScreen by method name, and the
			// screen keeps the controls in its fields.
			options.m_soundVolume = UiSlider( "SoundVolume", root, options, "OnUpdateSoundVolume" );
			options.m_musicVolume = UiSlider( "MusicVolume", root, options, "OnUpdateMusicVolume" );
			options.m_inRaceMusic = UiToggle( "InRaceMusic", root, options, "OnUpdateInRaceMusicToggle", "Off", "On" );
			options.m_cloudSync = UiToggle( "CloudSync", root, options, "OnUpdateCloudSyncToggle", "Off", "On" );
			options.m_playerMarker = UiToggle( "PlayerMarker", root, options, "OnUpdatePlayerMarkerToggle", "Off", "On" );
			// The four colour states run Red, Blue, Green, Yellow, the same order as the grapple
			// button's and the result rows' colour animations.
			options.m_playerColour = UiToggle( "PlayerColour", root, options, "OnUpdatePlayerColour", "Red", "Blue", "Green", "Yellow" );
			UiButton( "ResetGame", root, options, "OnResetGameSelected", "Reset game" );
			UiButton( "Credits", root, options, "OnCreditsSelected", "Credits" );
			UiButton( "DebugOptions", root, options, "OnDebugOptionsSelected", "Debug options" );
			UiButton( "DisableLocks", root, options, "OnDisableLocksSelected", "Unlock all" );
			UiButton( "RestoreIAP", root, options, "OnRestoreIAP", "Restore purchases" );
			UiButton( "Back", root, options, "OnBackSelected", "Back" );
		}

		static void BuildOptionsScreenDebug()
		{
			// The debug screen uses a plain camera with no UI manager and no Popup layer, and it
			// has no confirm dialog.
			UiCamera( false );
			GameObject root = new GameObject( "OptionsScreenDebug" );
			TitleOptionsGUI options = root.AddComponent<TitleOptionsGUI>();
			options.m_campaigns = System.Array.ConvertAll( s_savedCampaigns, Campaign );

			// The vehicle radio buttons: one per type, and one whose text field names any other
			GameObject vehicles = UiObject( "UIControllerVehicleSelect", root );
			// The default radio button's text is the enum value's name from ToString().
			UiControl<UIRadioBtn>( "VehicleDefault", vehicles, options, "OnSelectVehicle" ).Text = VehicleFactory.Type.Default.ToString();
			// The custom radio button and the text field inside it both call OnSelectVehicle, so
			// choosing either one, or typing a name, reaches the same handler.
			UIRadioBtn custom = UiControl<UIRadioBtn>( "VehicleCustom", vehicles, options, "OnSelectVehicle" );
			UiControl<UITextField>( "VehicleName", custom.gameObject, options, "OnSelectVehicle" );
			// The handler gets the container of the three vehicle controls, not the controls
			// themselves.
			options.m_vehicleSelect = vehicles;

			// These toggles have the two states Off and On, in that order.
			options.m_dynamicCamera = UiToggle( "DynamicCamera", root, options, "OnToggleDynamicCamera", "Off", "On" );
			options.m_cameraTrackAI = UiToggle( "CameraTrackAI", root, options, "OnToggleCameraTrackAI", "Off", "On" );
			options.m_devFreeplay = UiToggle( "DevFreeplay", root, options, "OnToggleDevFreeplay", "Off", "On" );
			options.m_soundVolume = UiSlider( "SoundVolume", root, options, "OnUpdateSoundVolume" );
			options.m_musicVolume = UiSlider( "MusicVolume", root, options, "OnUpdateMusicVolume" );
			UiButton( "ResetGame", root, options, "OnResetGameSelected", "Reset game" );
			UiButton( "DisableLocks", root, options, "OnDisableLocksSelected", "Unlock all" );
			UiButton( "EasyCapture", root, options, "OnEasyCaptureSelected", "Easy capture" );
			UiButton( "ResetAchievements", root, options, "OnResetAchievements", "Reset achievements" );
			UiButton( "RestoreTransactions", root, options, "OnRestoreTransactions", "Restore purchases" );
			UiButton( "AsyncTest", root, options, "OnAsyncMultiplayerTest", "Async test" );
			UiButton( "SoakTest", root, options, "OnRunSoakTest", "Soak test" );
			UiButton( "DebugMenu", root, options, "OnDebugMenuSelected", "Debug menu" );
			UiButton( "Back", root, options, "OnBackSelected", "Back" );
		}

		static void BuildCreditsScreen()
		{
			// The credits text is a fixed string set here, and Back is the screen's only control.
			UiCamera( false );
			GameObject root = new GameObject( "CreditsScreen" );
			PipeGUI_CreditsScreen credits = root.AddComponent<PipeGUI_CreditsScreen>();
			UiText( "Credits", root, "Made by the team." );
			UiButton( "Back", root, credits, "OnBackSelected", "Back" );
		}

		// A plate per tour (TourPlate1, ...), with a lock on the locked ones
		static void BuildTourSelection()
		{
			UiCamera( false );
			GameObject root = new GameObject( "TourSelection" );
			// Tagged UIController like the race selection, freeplay track selection and in-race
			// controller roots.
			root.tag = "UIController";
			PipeGUI_TourPlateSelection tours = root.AddComponent<PipeGUI_TourPlateSelection>();
			tours.m_instructor = UiInstructor( "Instructor", root );
			// Four tour plates. The lock array is sized from the plate array, so index i of both
			// refers to the same tour.
			tours.m_plates = new UIButton[4];
			tours.m_locks = new GameObject[tours.m_plates.Length];
			for ( int i = 0; i < tours.m_plates.Length; ++i )
			{
				// The plates get no script and an empty method name here; nothing on this screen
				// wires their presses, so PipeGUI_TourPlateSelection has to handle them.
				tours.m_plates[i] = UiButton( "TourPlate" + ( i + 1 ), root, null, "", "" );
				// Each lock is a child of its plate, named TourLock1 to TourLock4, so it moves
				// with the plate.
				tours.m_locks[i] = UiObject( "TourLock" + ( i + 1 ), tours.m_plates[i].gameObject );
				tours.m_locks[i].AddComponent<PackedSprite>();
			}
			tours.m_description = UiText( "TourDescription", root, "" );
			// The locked-tour offer shares the screen's instructor, and its buy button is named
			// "TourLockedPurchase".
			tours.m_IAP = UiPurchaseOffer( "TourLocked", root, tours.m_instructor );
			UiButton( "Back", root, tours, "OnBackSelected", "Back" );

			// The summary bubble also speaks through the screen's instructor; the "?" button calls
			// its Reveal.
			PipeGUI_InstructorSummary summary = UiObject( "Summary", root ).AddComponent<PipeGUI_InstructorSummary>();
			summary.m_speech = UiSpeech( "SummarySpeech", root, tours.m_instructor );
			UiButton( "Help", root, summary, "Reveal", "?" );
		}

		// One page of the list per tour, each a copy of the page prefab: the first page's plates are
		// RacePlate1, ..., the second's Tour2RacePlate1, ...; `set TourList N` shows page N.
		static void BuildRaceSelection()
		{
			UiCamera( false );
			GameObject root = new GameObject( "RaceSelection" );
			root.tag = "UIController";
			PipeGUI_RaceSelectionUIController controller = root.AddComponent<PipeGUI_RaceSelectionUIController>();
			// The scroll list and the renaming behaviour share one object, which is what lets
			// NamePagesByTour find the list through GetComponent.
			controller.m_scrollList = UiObject( "TourList", root ).AddComponent<UIScrollList>();
			controller.m_scrollList.gameObject.AddComponent<NamePagesByTour>();
			// The page prefab gets the controller so each page's leaderboard button can call the
			// controller's handler.
			controller.m_listItemPrefab = RacePagePrefab( controller );
			controller.m_tourName = UiText( "TourName", root, "" );
			UiButton( "Back", root, controller, "OnBackSelected", "Back" );
			// JumpToTour and Leaderboard call the controller directly, just as the page's own
			// leaderboard button does.
			UiButton( "JumpToTour", root, controller, "OnJumpToTour", "Next tour" );
			UiButton( "Leaderboard", root, controller, "OnLeaderboardToggle", "Leaderboard" );
		}

		// Not the game's: the host tells the pages' plates apart by name, so those after the first
		// page take its number ahead of theirs (Tour2RacePlate1, Tour2RacePlate1Info, ...)
		class NamePagesByTour : MonoBehaviour
		{
			/// <summary>
			/// Runs every frame, so pages added to the list after the first frame are renamed on
			/// the next LateUpdate.
			/// </summary>
			void LateUpdate()
			{
				UIScrollList list = GetComponent<UIScrollList>();
				// Starts at index 1: the first page keeps its plain names. The list's Count is
				// read again on every pass.
				for ( int i = 1; i < list.Count; ++i )
				{
					// The search includes inactive descendants and the item's own transform, so
					// hidden plates and their Info, Name, Lock and award children are renamed as
					// well.
					foreach ( Transform part in ( (Component)list.GetItem( i ) ).GetComponentsInChildren<Transform>( true ) )
					{
						// Once renamed, a name starts with "Tour" and fails this test, so later
						// frames leave it alone. Item 1's "RacePlate1Info" becomes
						// "Tour2RacePlate1Info" once and then stays that way. "RaceInfo" and
						// "RaceInstructor" never match.
						if ( part.name.StartsWith( "RacePlate" ) )
						{
							part.name = "Tour" + ( i + 1 ) + part.name;
						}
					}
				}
			}
		}

		// The page's leaderboard button is the screen's leaderboard toggle, as the root one is
		static GameObject RacePagePrefab( PipeGUI_RaceSelectionUIController _controller )
		{
			// Built inside the CreatingAssets scope with no parent, and returned as the list's
			// item prefab; the list makes one copy per tour.
			GameObject page;
			using ( EngineHost.CreatingAssets() )
			{
				page = UiObject( "RacePage", null );
				page.AddComponent<UIListItemContainer>();
				PipeGUI_RacePlateSelection selection = page.AddComponent<PipeGUI_RacePlateSelection>();
				selection.m_instructor = UiInstructor( "RaceInstructor", page );
				// Four race plates per page, named RacePlate1 to RacePlate4.
				selection.m_plates = new PipeGUI_TrackPlateWidget[4];
				for ( int i = 0; i < selection.m_plates.Length; ++i )
				{
					selection.m_plates[i] = RacePlate( "RacePlate" + ( i + 1 ), page );
				}
				selection.m_tourName = UiText( "PageTourName", page, "" );

				// The race's details, with the leaderboard as the bubble's optional button
				selection.m_raceInfo = UiSpeech( "RaceInfo", page, selection.m_instructor );
				GameObject info = selection.m_raceInfo.gameObject;
				// The details bubble's leaderboard button targets the screen controller, not the
				// page's selection component.
				selection.m_leaderboardButton = UiLabelledButton( "RaceInfoLeaderboard", info, _controller, "OnLeaderboardToggle", "Leaderboard" );
				selection.m_raceInfo.m_optionalButton = selection.m_leaderboardButton;
				selection.m_raceName = UiText( "RaceName", info, "" );
				selection.m_raceDescription = UiText( "RaceDescription", info, "" );
				// The best-time and best-lap values are children of their labels, so deactivating
				// a label object also hides its value.
				selection.m_raceTimeLabel = UiText( "RaceTimeLabel", info, "Best time" ).gameObject;
				selection.m_raceTime = UiText( "RaceTime", selection.m_raceTimeLabel, "" );
				selection.m_lapTimeLabel = UiText( "LapTimeLabel", info, "Best lap" ).gameObject;
				selection.m_lapTime = UiText( "LapTime", selection.m_lapTimeLabel, "" );

				// The new-tour bubble and the locked-race offer share the page's instructor with
				// the race details; the offer's buy button is named "RaceLockedPurchase".
				selection.m_newTourInfo = UiSpeech( "NewTourInfo", page, selection.m_instructor );
				selection.m_IAP = UiPurchaseOffer( "RaceLocked", page, selection.m_instructor );
			}
			return page;
		}

		// A race plate: tap it to race, tap its Info button for the race's details
		static PipeGUI_TrackPlateWidget RacePlate( string _name, GameObject _page )
		{
			UIButton plate = UiButton( _name, _page, null, "OnRaceSelected", "" );
			GameObject go = plate.gameObject;
			PipeGUI_TrackPlateWidget widget = go.AddComponent<PipeGUI_TrackPlateWidget>();
			plate.scriptWithMethodToInvoke = widget;
			widget.m_raceButton = plate;
			// Child names build on the plate's name, e.g. "RacePlate2Info", "RacePlate2Name",
			// "RacePlate2Lock"; that shared prefix is what NamePagesByTour renames.
			widget.m_infoButton = UiButton( _name + "Info", go, widget, "OnInformationSelected", "Info" );
			widget.m_name = UiText( _name + "Name", go, "" );
			widget.m_lock = UiObject( _name + "Lock", go );
			widget.m_lock.AddComponent<PackedSprite>();
			// One award sprite per award name, in the same order, e.g. "RacePlate1Bronze" at index
			// 0.
			widget.m_awards = new PackedSprite[s_awardNames.Length];
			for ( int i = 0; i < widget.m_awards.Length; ++i )
			{
				widget.m_awards[i] = UiObject( _name + s_awardNames[i], go ).AddComponent<PackedSprite>();
			}
			return widget;
		}

		// The four seats (SeatBL, SeatBR, SeatTL, SeatTR: Inactive, AI, Human) and the AIs'
		// difficulty
		static void BuildFreeplayPlayerSelection()
		{
			UiCamera( false );
			GameObject root = new GameObject( "FreeplayPlayerSelection" );
			PipeGUI_FreeplayPlayerSelection selection = root.AddComponent<PipeGUI_FreeplayPlayerSelection>();
			// Seat order is bottom left, bottom right, top left, top right; each suffix ends both
			// the seat's object name and its toggle's name.
			foreach ( string seat in new[] { "BL", "BR", "TL", "TR" } )
			{
				GameObject seatGO = UiObject( "PipeGUI_PlayerSelectButton_" + seat, root );
				PackedSprite plate = seatGO.AddComponent<PackedSprite>();
				// Sets the seat plate's sprite to 80 by 60.
				plate.width = 80.0f;
				plate.height = 60.0f;
				PipeGUI_FreeplayPlayerSelectButton button = seatGO.AddComponent<PipeGUI_FreeplayPlayerSelectButton>();
				// Each seat's toggle calls its own seat button, not the screen. The state index
				// runs 0 Inactive, 1 AI, 2 Human.
				button.m_overlay = UiToggle( "Seat" + seat, seatGO, button, "OnToggleActive", "Inactive", "AI", "Human" );
				// Adds a box collider to the seat's toggle object.
				button.m_overlay.gameObject.AddComponent<BoxCollider>();
			}
			// The difficulty toggle calls RefreshAIText on the screen; its states are indexed 0
			// Easy through 3 Optimal.
			selection.m_aiDifficultyButton = UiToggle( "AIDifficulty", root, selection, "RefreshAIText", "Easy", "Medium", "Hard", "Optimal" );
			UiText( "AIDifficultyLabel", selection.m_aiDifficultyButton.gameObject, "" );
			// The screen switches the punch on
			selection.m_aiDifficultyButton.gameObject.AddComponent<PipeGUI_PunchAnim>().enabled = false;
			// The screen keeps the Next button so it can refer to it later; Back is not stored.
			selection.m_nextButton = UiButton( "Next", root, selection, "OnNextSelected", "Next" );
			UiButton( "Back", root, selection, "OnBackSelected", "Back" );
		}

		// The tracks of the tour, each list item named after its race: press one to add it to the
		// run or take it out again, then Next to race them
		static void BuildFreeplayTrackSelection()
		{
			UiCamera( false );
			GameObject root = new GameObject( "FreeplayTrackSelection" );
			root.tag = "UIController";
			PipeGUI_TournamentTrackSelection selection = root.AddComponent<PipeGUI_TournamentTrackSelection>();
			// The track list's items are copies of the TrackItem prefab built below.
			selection.m_trackList = UiObject( "TrackList", root ).AddComponent<UIScrollList>();
			using ( EngineHost.CreatingAssets() )
			{
				GameObject item = UiObject( "TrackItem", null );
				item.AddComponent<UIListItemContainer>();
				PipeGUI_FreeplayTrackWidget widget = item.AddComponent<PipeGUI_FreeplayTrackWidget>();
				// An empty name puts the button on the item object itself, so tapping anywhere on
				// the item calls the widget's OnSelected.
				UiControl<UIButton>( "", item, widget, "OnSelected" );
				widget.m_plate = UiObject( "TrackPlate", item ).AddComponent<PackedSprite>();
				// The track plate has a single animation, named by the c_trackScene constant.
				widget.m_plate.animations = new[] { new UVAnimation { name = c_trackScene } };
				widget.m_indexPlate = UiObject( "TrackIndex", item ).AddComponent<PackedSprite>();
				// The index number's text is a child of its plate, so it moves with that plate.
				widget.m_indexText = UiText( "TrackIndexText", widget.m_indexPlate.gameObject, "" );
				widget.m_reversedSprite = UiObject( "TrackReversed", item ).AddComponent<PackedSprite>();
				widget.m_debugText = UiText( "TrackDebugName", item, "" );
				selection.m_listItemPrefab = item;
			}
			// Unlike the player screen's Next, this one is labelled "Race".
			selection.m_nextButton = UiButton( "Next", root, selection, "OnNextSelected", "Race" );
			UiButton( "Back", root, selection, "OnBackSelected", "Back" );
		}

		// ---- In race ----

		static void BuildInRaceGUI()
		{
			// With a UI manager: the results' streamers draw through a copy of its camera
			UiCamera( true ).gameObject.AddComponent<UICamera>();

			// Found by tag by RaceManager: the help before the race, the racer identifiers and the
			// corner grapple buttons
			GameObject controller = new GameObject( "InRaceController" );
			// The tag is what lets the in-race scripts find this object.
			controller.tag = "UIController";
			InRaceHelp help = controller.AddComponent<InRaceHelp>();
			// The race help bubble has no instructor; the help component goes on the bubble's own
			// object, with the title and text as its children.
			help.m_instructorSpeech = UiSpeech( "RaceHelp", controller, null );
			help.m_help = help.m_instructorSpeech.gameObject.AddComponent<PipeGUI_RaceHelp>();
			help.m_help.m_title = UiText( "RaceHelpTitle", help.m_help.gameObject, "" );
			help.m_help.m_text = UiText( "RaceHelpText", help.m_help.gameObject, "" );
			// The identifier arrow is built once as a prefab and handed to the identifiers
			// component.
			controller.AddComponent<InRaceIdentifiers>().m_identifierPrefab = IdentifierPrefab();
			using ( EngineHost.CreatingAssets() )
			{
				PackedSprite button = UiObject( "GrappleButton", null ).AddComponent<PackedSprite>();
				// The four colour animations follow the player-colour order Red, Blue, Green,
				// Yellow, so a colour index picks the matching frame.
				button.animations = new[] { new UVAnimation { name = "Red" }, new UVAnimation { name = "Blue" }, new UVAnimation { name = "Green" }, new UVAnimation { name = "Yellow" } };
				// Chained assignment: height is set to 30 first and width takes the same value.
				button.width = button.height = 30.0f;
				// The grapple button is a prefab the component copies; only the template is built
				// here.
				controller.AddComponent<InRaceGrappleButtons>().m_grappleButton = button.gameObject;
			}

			// The race clock, found by name: off unless the race turns it on
			GameObject timerGO = UiObject( "PipeGUI_Timer", null );
			// The timer object has no parent, so it is a scene root found by its name.
			RaceTimer timer = timerGO.AddComponent<RaceTimer>();
			// A time trial enables it (TimeTrialManager)
			timer.enabled = false;
			// The background and the four digit texts are children of the timer object: minutes,
			// tens of seconds, seconds and tenths.
			timer.m_visuals = UiObject( "TimerBack", timerGO );
			timer.m_visuals.AddComponent<MeshRenderer>();
			timer.m_minutes = UiText( "TimerMinutes", timerGO, "" ).gameObject.AddComponent<PipeGUI_TimerNumber>();
			timer.m_tens = UiText( "TimerTens", timerGO, "" ).gameObject.AddComponent<PipeGUI_TimerNumber>();
			timer.m_seconds = UiText( "TimerSeconds", timerGO, "" ).gameObject.AddComponent<PipeGUI_TimerNumber>();
			timer.m_tenths = UiText( "TimerTenths", timerGO, "" ).gameObject.AddComponent<PipeGUI_TimerNumber>();

			// The title's text object is created at the scene root, not under the RaceTitle
			// object, and is linked only through m_text.
			UiObject( "RaceTitle", null ).AddComponent<PipeGUI_RaceTitle>().m_text = UiText( "RaceTitleText", null, "" );

			// Pause and restart, and the pause menu
			GameObject hud = UiObject( "PauseHUD", null );
			InRacePause pause = hud.AddComponent<InRacePause>();
			// The pause handler's delay, set to 0.25.
			pause.m_delayFromPause = 0.25f;
			// The pause menu starts hidden; Pause and Restart sit outside it on the HUD, so they
			// stay visible.
			pause.m_optionsPanel = UiPanel( "PauseMenu", hud, false );
			pause.m_pauseButton = UiButton( "Pause", hud, pause, "OnPauseGame", "Pause" ).gameObject;
			pause.m_restartButton = UiButton( "Restart", hud, pause, "OnRestartGame", "Restart" ).gameObject;
			GameObject menu = pause.m_optionsPanel.gameObject;
			// The menu's four entries are labelled buttons, each calling InRacePause by method
			// name.
			UiLabelledButton( "Resume", menu, pause, "OnResumeSelected", "Resume" );
			UiLabelledButton( "LeaveRace", menu, pause, "OnLeaveRaceSelected", "Leave race" );
			UiLabelledButton( "MainMenu", menu, pause, "OnMainMenuSelected", "Main menu" );
			UiLabelledButton( "WebHelp", menu, pause, "OnHelpSelected", "Help" );

			// The results receive the pause handler, because the end-of-race options use it.
			BuildResults( pause );
		}

		// The results after the race: the grade plate (position and medals), the times with the
		// leaderboard and share buttons (brought in after the medals' fanfare), the table of racers
		// (one row per finishing position) and the end-of-race options
		static void BuildResults( InRacePause _pause )
		{
			// The results root has no parent; the timing panel, the grade plate, the table and the
			// end options all sit under it.
			GameObject results = UiObject( "Results", null );

			// Shown for its first frames, so the plate inside hooks up to the race, then hidden
			UIBistateInteractivePanel timing = UiPanel( "ResultsTiming", results, true );
			// The timing panel shows on the Medals results page, hides when other pages show,
			// waits for the fanfare and deactivates late; the leaderboard and share buttons are
			// its children.
			PipeGUI_RaceResults_Panel timingPanel = timing.gameObject.AddComponent<PipeGUI_RaceResults_Panel>();
			timingPanel.m_displayOn = RaceManager.DisplayResults.Medals;
			timingPanel.m_hideOnOthers = true;
			timingPanel.m_waitOnFanfare = true;
			timingPanel.m_delayedDeactivate = true;
			PipeGUI_Results_TimingPlate times = timing.gameObject.AddComponent<PipeGUI_Results_TimingPlate>();
			times.m_totalTimeGUI = Timing( "TotalTime", timing.gameObject );
			times.m_bestLapTimeGUI = Timing( "BestLapTime", timing.gameObject );
			// Each call builds a separate stamp prefab, so the timing plate and the grade plate do
			// not share one.
			times.m_stampEffectPrefab = StampEffectPrefab();

			// The medals page: the grade plate, a panel of its own shown for its first frames as the
			// times' panel is, then brought in on the medals page (and kept until the results are
			// hidden); its medals are stamped in with their particles and streamers, then the times
			// come in
			GameObject gradeGO = UiPanel( "GradePlate", results, true ).gameObject;
			// Unlike the timing panel, this panel does not hide on other pages and does not wait
			// on the fanfare.
			PipeGUI_RaceResults_Panel medalsPanel = gradeGO.AddComponent<PipeGUI_RaceResults_Panel>();
			medalsPanel.m_displayOn = RaceManager.DisplayResults.Medals;
			medalsPanel.m_delayedDeactivate = true;
			PipeGUI_Results_GradePlate grade = gradeGO.AddComponent<PipeGUI_Results_GradePlate>();
			grade.m_awards = new PackedSprite[s_awardNames.Length];
			for ( int i = 0; i < grade.m_awards.Length; ++i )
			{
				// One medal sprite per award name: MedalBronze, MedalSilver, MedalGold.
				grade.m_awards[i] = UiObject( "Medal" + s_awardNames[i], gradeGO ).AddComponent<PackedSprite>();
			}
			grade.m_position = UiObject( "FinishPosition", gradeGO ).AddComponent<PackedSprite>();
			// Eight position frames, Position1 to Position8, so finishing position n uses index
			// n-1.
			grade.m_position.animations = new UVAnimation[8];
			for ( int i = 0; i < grade.m_position.animations.Length; ++i )
			{
				grade.m_position.animations[i] = new UVAnimation { name = "Position" + ( i + 1 ) };
			}
			grade.m_stampEffectPrefab = StampEffectPrefab();
			// The grade plate reports the end of its fanfare to the timing panel's object, which
			// is how the times come in after the medals.
			grade.m_notifyOnFanfareComplete = timing.gameObject;
			PipeGUI_Results_ParticleTrigger particles = gradeGO.AddComponent<PipeGUI_Results_ParticleTrigger>();
			using ( EngineHost.CreatingAssets() )
			{
				// Four effect templates are built as assets for the particle trigger: stars, a
				// flash, a sticker and streamers.
				particles.m_effectPrefab1 = new GameObject( "MedalStars" );
				particles.m_effectPrefab1.AddComponent<ParticleEmitter>();
				particles.m_effectPrefab2 = new GameObject( "MedalFlash" );
				ParticleSystem flash = particles.m_effectPrefab2.AddComponent<ParticleSystem>();
				// The flash system is created with emission off and a 0.5 lifetime for its
				// particles.
				flash.enableEmission = false;
				flash.startLifetime = 0.5f;
				particles.m_effectPrefab3 = new GameObject( "MedalSticker" );
				particles.m_effectPrefab3.AddComponent<ParticleEmitter>();
				particles.m_streamersPrefab = new GameObject( "MedalStreamers" );
				particles.m_streamersPrefab.AddComponent<Streamers>();
				// The streamers get a new material using the Diffuse shader.
				particles.m_streamersPrefab.AddComponent<MeshRenderer>().sharedMaterial = new Material( Shader.Find( "Diffuse" ) );
			}

			GameObject table = UiObject( "ResultsTable", results );
			// Four rows for finishing positions 1 to 4; each row stores its own position number.
			for ( int position = 1; position <= 4; ++position )
			{
				string name = "ResultRow" + position;
				GameObject rowGO = UiObject( name, table );
				PipeGUI_NameTimeLapPoints row = rowGO.AddComponent<PipeGUI_NameTimeLapPoints>();
				row.m_position = position;
				// Each row's name, times and points panels start shown; for row 3 they are
				// "ResultRow3Name", "ResultRow3Times" and "ResultRow3Points".
				row.m_displayName = UiPanel( name + "Name", rowGO, true );
				row.m_displayTimes = UiPanel( name + "Times", rowGO, true );
				row.m_displayPoints = UiPanel( name + "Points", rowGO, true );
				row.m_playerPlate = UiObject( name + "Colour", row.m_displayName.gameObject ).AddComponent<PackedSprite>();
				// The colour plate's frames follow the same Red, Blue, Green, Yellow order as the
				// player colours and grapple buttons.
				row.m_playerPlate.animations = new[] { new UVAnimation { name = "Red" }, new UVAnimation { name = "Blue" }, new UVAnimation { name = "Green" }, new UVAnimation { name = "Yellow" } };
				row.m_playerName = UiText( name + "Player", row.m_displayName.gameObject, "" );
				// The race time and best lap go in the row's times panel and the points in its
				// points panel, so each group shows or hides with its panel.
				row.m_raceTime = TextPlate( name + "RaceTime", row.m_displayTimes.gameObject );
				row.m_bestLapTime = TextPlate( name + "BestLap", row.m_displayTimes.gameObject );
				row.m_points = TextPlate( name + "TotalPoints", row.m_displayPoints.gameObject );
			}

			GameObject endGO = UiObject( "EndRaceOptions", results );
			PipeGUI_EndRaceOptions end = endGO.AddComponent<PipeGUI_EndRaceOptions>();
			end.m_pause = _pause;
			// The end-of-race panel starts hidden; Replay is stored on the options object,
			// Continue is not.
			end.m_panel = UiPanel( "EndRacePanel", endGO, false );
			end.m_replayButton = UiButton( "Replay", end.m_panel.gameObject, end, "OnReplaySelected", "Replay" ).gameObject;
			UiButton( "Continue", end.m_panel.gameObject, end, "OnContinueSelected", "Continue" );

			// Created with no target, then pointed at a PipeGUI_LeaderboardButton on its own
			// object, since that component only exists after the button does.
			UIButton leaderboard = UiButton( "ResultsLeaderboard", timing.gameObject, null, "OnLeaderboard", "Leaderboard" );
			leaderboard.scriptWithMethodToInvoke = leaderboard.gameObject.AddComponent<PipeGUI_LeaderboardButton>();

			// The share button follows the same pattern: target set after its component is added,
			// and its text is a separate "ShareLabel" child.
			UIButton shareButton = UiButton( "Share", timing.gameObject, null, "OnShareResults", "" );
			PipeGUI_ShareResult share = shareButton.gameObject.AddComponent<PipeGUI_ShareResult>();
			shareButton.scriptWithMethodToInvoke = share;
			share.m_text = UiText( "ShareLabel", shareButton.gameObject, "Share" ).gameObject;
			// Share gets the grade plate's particle trigger as its only particles entry.
			share.m_particles = new[] { particles };
			// The Twitter and Facebook panels start hidden and are children of the share button.
			share.m_twitterPanel = UiPanel( "TwitterPanel", shareButton.gameObject, false );
			share.m_twitterButton = UiButton( "Twitter", share.m_twitterPanel.gameObject, share, "OnTwitter", "Twitter" );
			share.m_facebookPanel = UiPanel( "FacebookPanel", shareButton.gameObject, false );
			share.m_facebookButton = UiButton( "Facebook", share.m_facebookPanel.gameObject, share, "OnFacebook", "Facebook" );
		}

		/// <summary>
		/// Builds one timing entry: a text and an "Improved" sprite as siblings under the parent,
		/// e.g. "TotalTime" and "TotalTimeImproved".
		/// </summary>
		static PipeGUI_Results_TimingPlate.Timing Timing( string _name, GameObject _parent )
		{
			PipeGUI_Results_TimingPlate.Timing timing = new PipeGUI_Results_TimingPlate.Timing();
			timing.m_text = UiText( _name, _parent, "" );
			timing.m_improved = UiObject( _name + "Improved", _parent );
			timing.m_improved.AddComponent<PackedSprite>();
			return timing;
		}

		/// <summary>
		/// Wraps the object of a new text in a TextPlate; the plate holds the object, not the
		/// SpriteText.
		/// </summary>
		static PipeGUI_NameTimeLapPoints.TextPlate TextPlate( string _name, GameObject _parent )
		{
			PipeGUI_NameTimeLapPoints.TextPlate plate = new PipeGUI_NameTimeLapPoints.TextPlate();
			plate.m_object = UiText( _name, _parent, "" ).gameObject;
			return plate;
		}

		// The stamp that presses a medal or an "improved" mark into place, with two particle bursts
		static GameObject StampEffectPrefab()
		{
			// Everything here is created inside the CreatingAssets scope, which ends as the method
			// returns go.
			using ( EngineHost.CreatingAssets() )
			{
				GameObject go = new GameObject( "StampEffect" );
				EZTransition fanfare = new EZTransition( "AwardFanfare" );
				// The stamp scales to twice its size over 0.15, then back to normal size over 0.15
				// after a 0.15 delay, so the press lasts 0.3 in all.
				fanfare.animParams = new[]
				{
					new EZTransition.AnimParams { type = EZTransition.ANIM_TYPE.Scale, vec = Vector3.one * 2.0f, duration = 0.15f },
					new EZTransition.AnimParams { type = EZTransition.ANIM_TYPE.Scale, vec = Vector3.one, duration = 0.15f, delay = 0.15f },
				};
				PipeGUI_StampEffect stamp = go.AddComponent<PipeGUI_StampEffect>();
				stamp.m_transitions = go.AddComponent<TransitionStore>();
				stamp.m_transitions.m_transitions = new[] { fanfare };
				stamp.m_awardFanfareAudioBank = ScriptableObject.CreateInstance<AudioBank>();
				// One mono clip of 22050 samples at 44100 Hz, half a second long; the last two
				// arguments turn off 3D and streaming.
				stamp.m_awardFanfareAudioBank.m_clips = new[] { AudioClip.Create( "Stamp", 44100 / 2, 1, 44100, false, false ) };
				stamp.m_stampEffectPrefab1 = new GameObject( "StampStars" );
				stamp.m_stampEffectPrefab1.AddComponent<ParticleEmitter>();
				stamp.m_stampEffectPrefab2 = new GameObject( "StampFlash" );
				stamp.m_stampEffectPrefab2.AddComponent<ParticleEmitter>();
				// Particle timings for the two stamp effects: 0.1 for the first and 0.15 for the
				// second.
				stamp.m_stampParticleTime1 = 0.1f;
				stamp.m_stampParticleTime2 = 0.15f;
				return go;
			}
		}

		// The arrow that points out a human's car before the start
		static GameObject IdentifierPrefab()
		{
			using ( EngineHost.CreatingAssets() )
			{
				GameObject arrow = new GameObject( "RaceIdentifier" );
				Animation animation = arrow.AddComponent<Animation>();
				// Turned off so none of the four clips plays until the identifier script asks for
				// one.
				animation.playAutomatically = false;
				foreach ( string clipName in new[] { "AnimatedArrow", "AnimatedArrowQuick", "AnimatedArrowFadeOut", "AnimatedArrowIdle" } )
				{
					AnimationClip clip = new AnimationClip();
					// Every clip has the same curve, scaling the arrow's height from 0 at time 0
					// to full at 0.5; only the clip names differ.
					clip.SetCurve( "", typeof( Transform ), "localScale.y", new AnimationCurve( new Keyframe( 0.0f, 0.0f ), new Keyframe( 0.5f, 1.0f ) ) );
					animation.AddClip( clip, clipName );
				}
				arrow.AddComponent<RaceIdentifier>();
				// The visible arrow is a child object holding a single-triangle mesh with its
				// corners at the origin, one unit up and one unit right.
				GameObject mesh = new GameObject( "Arrow" );
				mesh.transform.parent = arrow.transform;
				Mesh triangle = new Mesh();
				triangle.vertices = new[] { Vector3.zero, Vector3.up, Vector3.right };
				triangle.triangles = new[] { 0, 1, 2 };
				mesh.AddComponent<MeshFilter>().sharedMesh = triangle;
				mesh.AddComponent<MeshRenderer>();
				// AddColourToMesh sits on the mesh child, next to its renderer.
				mesh.AddComponent<AddColourToMesh>();
				return arrow;
			}
		}

		// ---- Parts ----

		static GameObject UiObject( string _name, GameObject _parent )
		{
			// Every object made here starts on the GUI layer, which the UI manager's camera mask
			// covers; callers move dialog parts to Popup afterwards.
			GameObject go = new GameObject( _name );
			go.layer = LayerMask.NameToLayer( "GUI" );
			// A null parent leaves the object at the scene root, as the prefabs and the in-race
			// roots need.
			if ( _parent != null )
			{
				go.transform.parent = _parent.transform;
			}
			return go;
		}

		// The camera the GUI is seen through; with _manager a UI manager too, whose camera takes
		// input on the GUI layer and on the dialogs' Popup layer
		static Camera UiCamera( bool _manager )
		{
			// A new camera object is made on every call, so each screen has its own camera.
			Camera camera = new GameObject( "UICamera" ).AddComponent<Camera>();
			if ( _manager )
			{
				UIManager manager = new GameObject( "UIManager" ).AddComponent<UIManager>();
				EZCameraSettings settings = new EZCameraSettings();
				settings.camera = camera;
				// One bit per layer: if GUI were layer 8 and Popup layer 9, the mask would be 256
				// | 512 = 768.
				settings.mask = ( 1 << LayerMask.NameToLayer( "GUI" ) ) | ( 1 << LayerMask.NameToLayer( "Popup" ) );
				manager.uiCameras = new[] { settings };
			}
			return camera;
		}

		static SpriteText UiText( string _name, GameObject _parent, string _text )
		{
			// Text on a new GUI-layer object; callers often use its gameObject as a parent or as a
			// label.
			SpriteText text = UiObject( _name, _parent ).AddComponent<SpriteText>();
			text.Text = _text;
			return text;
		}

		// The control on a new object of that name, or on the parent itself when the name is empty
		static T UiControl<T>( string _name, GameObject _parent, MonoBehaviour _script, string _method ) where T : AutoSpriteControlBase
		{
			// An empty name adds the control to the parent itself; any other name adds it to a new
			// child. Both the script and the method are only stored, so a null script can be
			// filled in later, as RacePlate and BuildResults do.
			T control = ( _name.Length > 0 ? UiObject( _name, _parent ) : _parent ).AddComponent<T>();
			control.scriptWithMethodToInvoke = _script;
			control.methodToInvoke = _method;
			return control;
		}

		static UIButton UiButton( string _name, GameObject _parent, MonoBehaviour _script, string _method, string _text )
		{
			UIButton button = UiControl<UIButton>( _name, _parent, _script, _method );
			// The button's own text is set here; UiLabelledButton puts its text in a child label
			// instead.
			button.Text = _text;
			return button;
		}

		// A button whose text is a label of its own
		static UIButton UiLabelledButton( string _name, GameObject _parent, MonoBehaviour _script, string _method, string _text )
		{
			UIButton button = UiControl<UIButton>( _name, _parent, _script, _method );
			// The label is a child named _name + "Label" and the button's own text is left unset,
			// e.g. "ResumeLabel" under "Resume".
			UiText( _name + "Label", button.gameObject, _text );
			return button;
		}

		static UIStateToggleBtn UiToggle( string _name, GameObject _parent, MonoBehaviour _script, string _method, params string[] _states )
		{
			UIStateToggleBtn toggle = UiControl<UIStateToggleBtn>( _name, _parent, _script, _method );
			// The states are stored in the order given, so a state's position in the call is its
			// index.
			toggle.states = _states;
			return toggle;
		}

		static UISlider UiSlider( string _name, GameObject _parent, MonoBehaviour _script, string _method )
		{
			return UiControl<UISlider>( _name, _parent, _script, _method );
		}

		static UIBistateInteractivePanel UiPanel( string _name, GameObject _parent, bool _shown )
		{
			UIBistateInteractivePanel panel = UiObject( _name, _parent ).AddComponent<UIBistateInteractivePanel>();
			// The panel's starting state: true starts it showing, false starts it hidden.
			panel.initialState = _shown ? UIBistateInteractivePanel.STATE.SHOWING : UIBistateInteractivePanel.STATE.HIDDEN;
			return panel;
		}

		// An instructor speech bubble (hidden until it speaks): its text, its close prompt, and a
		// tap on the bubble closes it
		static PipeGUI_InstructorSpeech UiSpeech( string _name, GameObject _parent, PipeGUI_Instructor _instructor )
		{
			// The bubble's text and close prompt are children named _name + "Text" and _name +
			// "Prompt"; _instructor may be null, as it is for the title screen and race help
			// bubbles.
			GameObject go = UiObject( _name, _parent );
			PipeGUI_InstructorSpeech speech = go.AddComponent<PipeGUI_InstructorSpeech>();
			speech.m_text = UiText( _name + "Text", go, "" );
			speech.m_closePrompt = UiText( _name + "Prompt", go, "" );
			speech.m_instructor = _instructor;
			// A 3D button on the bubble object sends taps to the bubble's own OnClicked.
			UIButton3D tap = go.AddComponent<UIButton3D>();
			tap.scriptWithMethodToInvoke = speech;
			tap.methodToInvoke = "OnClicked";
			return speech;
		}

		// The instructor who talks in the bubbles: a talking stance with a moustache that wobbles
		static PipeGUI_Instructor UiInstructor( string _name, GameObject _parent )
		{
			GameObject go = UiObject( _name, _parent );
			// The instructor's sprite has one animation, "Talking"; a Talking child holds a
			// Moustache grandchild.
			go.AddComponent<PackedSprite>().animations = new[] { new UVAnimation { name = "Talking" } };
			GameObject talking = UiObject( "Talking", go );
			talking.AddComponent<PackedSprite>();
			GameObject moustache = UiObject( "Moustache", talking );
			moustache.AddComponent<PackedSprite>();
			EZTransition wobble = new EZTransition( "Talking" );
			// The wobble stretches the moustache to 1.1 wide and 0.9 tall over 0.2.
			wobble.animParams = new[] { new EZTransition.AnimParams { type = EZTransition.ANIM_TYPE.Scale, vec = new Vector3( 1.1f, 0.9f, 1.0f ), duration = 0.2f } };
			moustache.AddComponent<TransitionPlayer>().m_transitions = new[] { wobble };
			// The instructor component is added last and sits on the root object, not on the
			// Talking or Moustache children.
			return go.AddComponent<PipeGUI_Instructor>();
		}

		// The bubble that offers the purchase unlocking everything: _name + "Purchase" buys it
		static PipeGUI_InstructorIAP UiPurchaseOffer( string _name, GameObject _parent, PipeGUI_Instructor _instructor )
		{
			// The offer is a speech bubble with a purchase component added to the same object.
			PipeGUI_InstructorSpeech speech = UiSpeech( _name, _parent, _instructor );
			PipeGUI_InstructorIAP offer = speech.gameObject.AddComponent<PipeGUI_InstructorIAP>();
			offer.m_productInfo = (ProductInfo)Resources.Load( c_accessAllAreasProduct, typeof( ProductInfo ) );
			// The buy button is the bubble's optional button, named after the bubble, e.g.
			// "TourLockedPurchase".
			offer.m_purchaseButton = UiLabelledButton( _name + "Purchase", speech.gameObject, offer, "OnIAPPurchased", "Unlock everything" );
			speech.m_optionalButton = offer.m_purchaseButton;
			return offer;
		}

		static LocString Loc( string _id )
		{
			// Only the ID is set here; the text is looked up from that ID.
			LocString text = new LocString();
			text.ID = _id;
			return text;
		}
	}
}

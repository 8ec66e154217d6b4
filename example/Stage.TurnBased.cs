// The turn-based part of the stage: the scenes of an online match, AsyncMatchSelection (the first
// player picks the match's races: the freeplay track selection's screen) and AsyncMatchView (the
// match's races, each list item named Race1, Race2, ... so `press` reaches it, whose turn it is,
// the standings, resign or delete, watch the replay), the debug forms of both that TitleOptionsGUI
// loads, and AddTurnBased, which gives the race control its match manager.
using UnityEngine;

namespace Example
{
	public static partial class Stage
	{
		static partial void RegisterTurnBased()
		{
			EngineHost.RegisterScene( "AsyncMatchSelection", BuildFreeplayTrackSelection );
			EngineHost.RegisterScene( "AsyncLevelSelectTest", BuildAsyncTest );
			EngineHost.RegisterScene( "AsyncMatchView", BuildAsyncMatchView );
			EngineHost.RegisterScene( "AsyncMatchViewTest", BuildAsyncTest );
		}

		public static void AddTurnBased( GameObject _raceControl )
		{
			_raceControl.AddComponent<TurnBasedMatchManager>();
		}

		public static void BuildAsyncMatchView()
		{
			UiCamera( false );
			GameObject root = new GameObject( "AsyncMatchView" );
			RaceCampaign campaign = (RaceCampaign)Resources.Load( c_turnBasedCampaign, typeof( RaceCampaign ) );

			GameObject item;
			using ( EngineHost.CreatingAssets() )
			{
				item = UiObject( "Race", null );
				item.AddComponent<UIListItemContainer>();
				UIButton button = UiControl<UIButton>( "", item, null, "OnSelected" );
				PackedSprite plate = UiObject( "RacePlate", item ).AddComponent<PackedSprite>();
				plate.animations = new[] { new UVAnimation { name = "Track01" } };
				PipeGUI_FreeplayTrackWidget widget = item.AddComponent<PipeGUI_FreeplayTrackWidget>();
				widget.m_plate = plate;
				widget.m_reversedSprite = UiObject( "RaceReversed", item ).AddComponent<PackedSprite>();
				button.scriptWithMethodToInvoke = widget;
				PipeGUI_AsyncTrackWidget async = item.AddComponent<PipeGUI_AsyncTrackWidget>();
				async.m_status = UiText( "RaceStatus", item, "" );
				async.m_raceNumber = UiText( "RaceNumber", item, "" );
				async.m_lapCount = UiText( "RaceLaps", item, "" );
				async.m_replayIndicator = UiText( "RaceReplay", item, "Replay" ).gameObject;
				UiObject( "RacePulse", item ).AddComponent<PipeGUI_Pulse>();
			}

			PipeGUI_AsyncMatchView view = root.AddComponent<PipeGUI_AsyncMatchView>();
			view.m_campaign = campaign;
			view.m_trackList = UiObject( "TrackList", root ).AddComponent<UIScrollList>();
			view.m_trackList.gameObject.AddComponent<NameItemsInTurn>();
			view.m_listItemPrefab = item;
			view.m_title = UiText( "Title", root, "" );
			view.m_alertBank = ScriptableObject.CreateInstance<AudioBank>();
			view.m_alertBank.m_clips = new[] { AudioClip.Create( "Alert", 44100, 1, 44100, false, false ) };
			PackedSprite resignDelete = UiObject( "ResignDeletePlate", root ).AddComponent<PackedSprite>();
			resignDelete.animations = new[] { new UVAnimation { name = "Resign" }, new UVAnimation { name = "Delete" } };
			view.m_resignDeleteSprite = resignDelete;
			UiButton( "ResignDelete", resignDelete.gameObject, view, "OnResignDeleteSelected", "Resign/Delete" );
			view.m_watchReplayButton = UiButton( "WatchReplay", root, view, "OnWatchReplaySelected", "Watch replay" ).gameObject;
			UiButton( "Back", root, view, "OnBackSelected", "Back" );
			root.AddComponent<PipeGUI_AsyncMatchDisconnection>();

			// The standings: a bar and a name for each colour
			GameObject standings = UiObject( "Standings", root );
			TrackLeaderboard leaderboard = standings.AddComponent<TrackLeaderboard>();
			leaderboard.m_campaign = campaign;
			leaderboard.m_sliders = new UISlider[4];
			leaderboard.m_playerNames = new SpriteText[4];
			for ( int i = 0; i < 4; ++i )
			{
				leaderboard.m_sliders[i] = UiSlider( "StandingBar" + ( i + 1 ), standings, null, "" );
				leaderboard.m_playerNames[i] = UiText( "StandingName" + ( i + 1 ), standings, "" );
			}
		}

		// Not the game's: names the list's items by their place, as the host tells them apart
		class NameItemsInTurn : MonoBehaviour
		{
			void LateUpdate()
			{
				UIScrollList list = GetComponent<UIScrollList>();
				for ( int i = 0; i < list.Count; ++i )
				{
					list.GetItem( i ).gameObject.name = "Race" + ( i + 1 );
				}
			}
		}
	}
}

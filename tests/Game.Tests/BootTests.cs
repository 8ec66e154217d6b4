using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	[Fact]
	public void BootScenePlaysIntoTheTitle()
	{
		Example.Stage.Register();
		bool titleBuilt = false;
		EngineHost.RegisterScene( "TitleScreen", () => titleBuilt = true );
		EngineHost.LoadScene( Example.Stage.c_firstScene );
		Frames( 3 );
		Assert.True( titleBuilt );
		Assert.Equal( "TitleScreen", Application.loadedLevelName );
	}

	[Fact]
	public void TouchRegionReportsDownThenUp()
	{
		EngineHost.SetScreen( 1000, 500 );
		TouchRegion region = new TouchRegion( new Rect( 0.0f, 0.0f, 0.5f, 1.0f ) );
		EngineHost.TouchBegin( 100, 100 );
		region.Update();
		Assert.True( region.GetTouchDown() );
		EngineHost.Step();
		region.Update();
		Assert.False( region.GetTouchDown() );
		EngineHost.TouchEnd();
		region.Update();
		Assert.True( region.GetTouchUp() );
	}
}

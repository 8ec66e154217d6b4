/// <summary>
/// The current scene's settings components.
/// </summary>
public static class SceneSettings
{
	public static RenderSettings RenderSettings
	{
		get { return RenderSettings.Get; }
	}
}

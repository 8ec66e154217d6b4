// Stand-in for the game engine's GUILayer (UnityEngine): a camera's layer of GUI elements; there are
// no GUI elements to hit here.
namespace UnityEngine
{
	public sealed class GUILayer : Behaviour
	{
	}
}

// Stand-in for the TouchScript input library: InRacePause imports its namespace and uses nothing
// from it, so the namespace only needs to exist.
namespace TouchScript
{
	public static class TouchManager
	{
	}
}

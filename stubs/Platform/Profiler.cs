// Stand-in for the profiler library's switch: off unless the host turns it on.
namespace LansaTra
{
	public static class Profiler
	{
		public static bool Enabled { get; set; }
	}
}

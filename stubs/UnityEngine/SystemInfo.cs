// Stand-in for the game engine's SystemInfo (UnityEngine): describes the machine the program runs on
// (whether it runs image effects as the host sets it).
using System;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		SystemInfo()
		{
		}

		public static bool supportsImageEffects
		{
			get { return EngineHost.SupportsImageEffects; }
		}

		public static bool supportsRenderTextures
		{
			get { return true; }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string deviceModel
		{
			get { return "PC"; }
		}

		public static string deviceUniqueIdentifier
		{
			get
			{
				// A stable (FNV-1a) hash of the machine and user, the same in every run.
				uint hash = 2166136261;
				foreach ( char c in Environment.MachineName + "/" + Environment.UserName )
				{
					hash = ( hash ^ c ) * 16777619;
				}
				return hash.ToString( "x8" );
			}
		}
	}
}

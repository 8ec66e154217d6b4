// Stand-in for the game engine's StaticBatchingUtility (UnityEngine): nothing is drawn, so combining
// only marks the renderers under the objects as part of a static batch.
namespace UnityEngine
{
	public sealed class StaticBatchingUtility
	{
		public static void Combine( GameObject _staticBatchRoot )
		{
			Combine( new GameObject[] { _staticBatchRoot }, _staticBatchRoot );
		}

		public static void Combine( GameObject[] _gos, GameObject _staticBatchRoot )
		{
			if ( _gos == null )
			{
				return;
			}
			foreach ( GameObject go in _gos )
			{
				if ( go == null )
				{
					continue;
				}
				foreach ( MeshRenderer r in go.GetComponentsInChildren<MeshRenderer>( true ) )
				{
					if ( r.GetComponent<MeshFilter>() != null )
					{
						r.isPartOfStaticBatch = true;
					}
				}
			}
		}
	}
}

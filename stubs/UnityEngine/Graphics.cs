// Stand-in for the game engine's Graphics (UnityEngine): nothing is drawn; the draws asked for in
// the current frame's render pass are kept (mesh, matrix, material) until the next pass.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Graphics
	{
		internal struct Draw
		{
			public Mesh m_mesh;
			public Matrix4x4 m_matrix;
			public Material m_material;
		}

		internal static readonly List<Draw> s_draws = new List<Draw>();

		public static void DrawMeshNow( Mesh _mesh, Matrix4x4 _matrix )
		{
			DrawMeshNow( _mesh, _matrix, -1 );
		}

		public static void DrawMeshNow( Mesh _mesh, Matrix4x4 _matrix, int _materialIndex )
		{
			if ( _mesh == null )
			{
				Debug.LogError( "Graphics.DrawMeshNow: the mesh is null" );
				return;
			}
			s_draws.Add( new Draw { m_mesh = _mesh, m_matrix = _matrix } );
		}

		public static void DrawMeshNow( Mesh _mesh, Vector3 _position, Quaternion _rotation )
		{
			DrawMeshNow( _mesh, Matrix4x4.TRS( _position, _rotation, Vector3.one ) );
		}

		public static void DrawMesh( Mesh _mesh, Matrix4x4 _matrix, Material _material, int _layer )
		{
			if ( _mesh == null )
			{
				Debug.LogError( "Graphics.DrawMesh: the mesh is null" );
				return;
			}
			s_draws.Add( new Draw { m_mesh = _mesh, m_matrix = _matrix, m_material = _material } );
		}
	}
}

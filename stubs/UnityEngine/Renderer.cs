// Stand-in for the game engine's renderers (UnityEngine): Renderer, MeshRenderer,
// SkinnedMeshRenderer, ClothRenderer, LineRenderer. They hold their materials (Renderer.material
// copies the shared material once, as the engine does), lighting and shadow settings and world
// bounds; isVisible is what the cameras saw at the last render pass. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		internal static readonly List<Renderer> s_all = new List<Renderer>();

		Material[] m_materials = new Material[0];
		bool m_enabled = true;
		internal bool m_visible;

		internal override void OnEngineAwake()
		{
			m_visible = false;
			s_all.Add( this );
		}

		internal override void OnEngineDestroy()
		{
			s_all.Remove( this );
		}

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public bool castShadows { get; set; } = true;

		public bool receiveShadows { get; set; } = true;

		public int lightmapIndex { get; set; } = -1;

		public Vector4 lightmapTilingOffset { get; set; } = new Vector4( 1.0f, 1.0f, 0.0f, 0.0f );

		public bool isPartOfStaticBatch { get; internal set; }

		public bool isVisible
		{
			get { return m_visible; }
		}

		public Bounds bounds
		{
			get { return GetWorldBounds(); }
		}

		// A renderer with nothing of its own to bound is a point at its position.
		internal virtual Bounds GetWorldBounds()
		{
			return new Bounds( transform.position, Vector3.zero );
		}

		internal static Bounds TransformBounds( Bounds _local, Matrix4x4 _toWorld )
		{
			Vector3 c = _local.center;
			Vector3 e = _local.extents;
			Bounds world = new Bounds( _toWorld.MultiplyPoint( c ), Vector3.zero );
			for ( int i = 0; i < 8; ++i )
			{
				Vector3 corner = new Vector3( ( i & 1 ) == 0 ? -e.x : e.x, ( i & 2 ) == 0 ? -e.y : e.y, ( i & 4 ) == 0 ? -e.z : e.z );
				world.Encapsulate( _toWorld.MultiplyPoint( c + corner ) );
			}
			return world;
		}

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set
			{
				if ( m_materials.Length == 0 )
				{
					m_materials = new Material[1];
				}
				m_materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public Material material
		{
			get { return m_materials.Length > 0 ? Instance( 0 ) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for ( int i = 0; i < m_materials.Length; ++i )
				{
					Instance( i );
				}
				return (Material[])m_materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		// The first read gives this renderer its own copy of a shared material, named as the
		// engine names it; later reads return that copy.
		Material Instance( int _index )
		{
			Material shared = m_materials[_index];
			if ( shared == null )
			{
				return null;
			}
			if ( shared.m_owner != this )
			{
				Material instance = new Material( shared );
				instance.name = shared.name + " (Instance)";
				instance.m_owner = this;
				m_materials[_index] = instance;
			}
			return m_materials[_index];
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds GetWorldBounds()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			Mesh mesh = filter == null ? null : filter.sharedMesh;
			return mesh == null ? base.GetWorldBounds() : TransformBounds( mesh.bounds, transform.localToWorldMatrix );
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		public Transform[] bones { get; set; } = new Transform[0];

		public Bounds localBounds { get; set; }

		public bool updateWhenOffscreen { get; set; }

		internal override Bounds GetWorldBounds()
		{
			Bounds local = localBounds;
			if ( local.size == Vector3.zero && sharedMesh != null )
			{
				local = sharedMesh.bounds;
			}
			return TransformBounds( local, transform.localToWorldMatrix );
		}
	}

	public class ClothRenderer : Renderer
	{
		public bool pauseWhenNotVisible { get; set; } = true;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[2];

		public bool useWorldSpace { get; set; } = true;

		public Color startColor { get; set; } = Color.white;

		public Color endColor { get; set; } = Color.white;

		public float startWidth { get; set; } = 1.0f;

		public float endWidth { get; set; } = 1.0f;

		public int positionCount
		{
			get { return m_positions.Length; }
			set { Array.Resize( ref m_positions, Math.Max( 0, value ) ); }
		}

		public void SetVertexCount( int _count )
		{
			positionCount = _count;
		}

		public void SetPosition( int _index, Vector3 _position )
		{
			if ( _index < 0 || _index >= m_positions.Length )
			{
				Debug.LogError( "LineRenderer.SetPosition index out of bounds!" );
				return;
			}
			m_positions[_index] = _position;
		}

		public Vector3 GetPosition( int _index )
		{
			return m_positions[_index];
		}

		public void SetColors( Color _start, Color _end )
		{
			startColor = _start;
			endColor = _end;
		}

		public void SetWidth( float _start, float _end )
		{
			startWidth = _start;
			endWidth = _end;
		}

		internal override Bounds GetWorldBounds()
		{
			if ( m_positions.Length == 0 )
			{
				return base.GetWorldBounds();
			}
			Matrix4x4 toWorld = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
			Bounds b = new Bounds( toWorld.MultiplyPoint( m_positions[0] ), Vector3.zero );
			foreach ( Vector3 p in m_positions )
			{
				b.Encapsulate( toWorld.MultiplyPoint( p ) );
			}
			// Bounds here are the box around the points grown by the larger end width on every
			// axis, not the box of the generated line geometry that the engine measures.
			float w = Math.Max( startWidth, endWidth );
			b.size += new Vector3( w, w, w );
			return b;
		}
	}
}

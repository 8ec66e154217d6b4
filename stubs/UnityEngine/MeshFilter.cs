// Stand-in for the game engine's MeshFilter (UnityEngine): holds the mesh of its object; reading
// `mesh` gives this filter its own copy of a shared mesh (or a new mesh) once, as the engine does.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;

		public Mesh sharedMesh
		{
			get { return m_mesh; }
			set { m_mesh = value; }
		}

		public Mesh mesh
		{
			get
			{
				if ( m_mesh == null )
				{
					m_mesh = new Mesh();
					m_mesh.m_owner = this;
				}
				else if ( m_mesh.m_owner != this )
				{
					Mesh instance = new Mesh( m_mesh );
					instance.name = m_mesh.name + " Instance";
					instance.m_owner = this;
					m_mesh = instance;
				}
				return m_mesh;
			}
			set { m_mesh = value; }
		}
	}
}

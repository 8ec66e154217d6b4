/*
 * Queues meshes to be drawn straight after a camera renders. Get finds or attaches the queue on a
 * camera, and Draw and DrawRange append entries during the frame. Update empties the queue.
 * OnPostRender replays every queued entry: it sets the first pass of the entry's material, then
 * draws the mesh's index range with its matrix.
 */
using System;
using UnityEngine;

public class BypassRendererBase : MonoBehaviour
{
	/// <summary>
	/// One queued draw: mesh, transform, material and index range.
	/// </summary>
	protected struct MeshState
	{
		public BypassMesh		mesh;
		public Matrix4x4		matrix;
		public BypassMaterial	material;
		public ushort			startIndex;
		public ushort			indexCount;
		public bool				isIdentityMatrix;
	};

	public static BypassRenderer Get(Camera _camera)
	{
		// Only one BypassRenderer is kept per camera object, and later calls reuse it.
		BypassRenderer renderer = _camera.gameObject.GetComponent<BypassRenderer>();
		if (renderer == null)
		{
			renderer = _camera.gameObject.AddComponent<BypassRenderer>();
		}
		return renderer;
	}

	public void Draw(BypassMesh mesh, BypassMaterial material)
	{
		// The queue doubles when full, starting from 16 entries, so a 17th entry grows it to 32.
		if (m_numActiveMeshes == m_activeMeshes.Length)
		{
			Array.Resize(ref m_activeMeshes, m_numActiveMeshes * 2);
		}
		m_activeMeshes[m_numActiveMeshes].mesh = mesh;
		m_activeMeshes[m_numActiveMeshes].matrix = Matrix4x4.identity;
		m_activeMeshes[m_numActiveMeshes].material = material;
		m_activeMeshes[m_numActiveMeshes].startIndex = 0;
		m_activeMeshes[m_numActiveMeshes].indexCount = (ushort)mesh.NumIndices;
		m_activeMeshes[m_numActiveMeshes].isIdentityMatrix = true;
		m_numActiveMeshes++;
	}

	public void Draw(BypassMesh mesh, Matrix4x4 matrix, BypassMaterial material)
	{
		if (m_numActiveMeshes == m_activeMeshes.Length)
		{
			Array.Resize(ref m_activeMeshes, m_numActiveMeshes * 2);
		}
		m_activeMeshes[m_numActiveMeshes].mesh = mesh;
		m_activeMeshes[m_numActiveMeshes].matrix = matrix;
		m_activeMeshes[m_numActiveMeshes].material = material;
		m_activeMeshes[m_numActiveMeshes].startIndex = 0;
		m_activeMeshes[m_numActiveMeshes].indexCount = (ushort)mesh.NumIndices;
		m_activeMeshes[m_numActiveMeshes].isIdentityMatrix = false;
		m_numActiveMeshes++;
	}

	public void DrawRange(BypassMesh mesh, BypassMaterial material, uint startIndex, uint indexCount)
	{
		if (m_numActiveMeshes == m_activeMeshes.Length)
		{
			Array.Resize(ref m_activeMeshes, m_numActiveMeshes * 2);
		}
		m_activeMeshes[m_numActiveMeshes].mesh = mesh;
		m_activeMeshes[m_numActiveMeshes].matrix = Matrix4x4.identity;
		m_activeMeshes[m_numActiveMeshes].material = material;
		// Start and count are kept in 16 bits, so values above 65535 wrap.
		m_activeMeshes[m_numActiveMeshes].startIndex = (ushort)startIndex;
		// A count of 0 means the rest of the mesh: with 300 indices and start 120, the entry draws
		// 180.
		m_activeMeshes[m_numActiveMeshes].indexCount = (ushort)(indexCount != 0 ? indexCount : (mesh.NumIndices - startIndex));
		m_activeMeshes[m_numActiveMeshes].isIdentityMatrix = true;
		m_numActiveMeshes++;
	}

	public void DrawRange(BypassMesh mesh, Matrix4x4 matrix, BypassMaterial material, uint startIndex, uint indexCount)
	{
		if (m_numActiveMeshes == m_activeMeshes.Length)
		{
			Array.Resize(ref m_activeMeshes, m_numActiveMeshes * 2);
		}
		m_activeMeshes[m_numActiveMeshes].mesh = mesh;
		m_activeMeshes[m_numActiveMeshes].matrix = matrix;
		m_activeMeshes[m_numActiveMeshes].material = material;
		m_activeMeshes[m_numActiveMeshes].startIndex = (ushort)startIndex;
		m_activeMeshes[m_numActiveMeshes].indexCount = (ushort)(indexCount != 0 ? indexCount : (mesh.NumIndices - startIndex));
		m_activeMeshes[m_numActiveMeshes].isIdentityMatrix = false;
		m_numActiveMeshes++;
	}
 
	protected int				m_numActiveMeshes;
	protected MeshState[]		m_activeMeshes = new MeshState[16];

	private void Update()
	{
		// Entries last only until the next Update of this component, so each frame's draws must be
		// queued again.
		m_numActiveMeshes = 0;
	}
};

public class BypassRenderer : BypassRendererBase
{
	private void OnPostRender()
	{
		for (int i = 0; i != m_numActiveMeshes; ++i)
		{
			MeshState meshState = m_activeMeshes[i];
			// SetPass must come before DrawRange because DrawMeshNow draws with the currently
			// active pass.
			meshState.material.m_material.SetPass(0);
			meshState.mesh.DrawRange(meshState.matrix, meshState.startIndex, meshState.indexCount);
		}
	}
};

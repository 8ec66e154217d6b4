using UnityEngine;

/// <summary>
/// Writes one colour into every vertex of this object's mesh when it starts.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[AddComponentMenu("Graphics/Add Colour To Mesh")]
public class AddColourToMesh : MonoBehaviour
{
	public Color m_colour = Color.white;

	private void Start()
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Color[] colours = new Color[mesh.vertexCount];
		for (int i = 0; i < colours.Length; ++i)
		{
			colours[i] = m_colour;
		}
		mesh.colors = colours;
	}
}

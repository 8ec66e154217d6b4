// Stand-in for the sprite UI framework's text label (EZGUI SpriteText): holds its text, colour and
// the camera it is sized for; it is shown by a MeshRenderer (nothing is drawn).
using UnityEngine;

[RequireComponent( typeof( MeshRenderer ) )]
public class SpriteText : MonoBehaviour
{
	[SerializeField]
	string m_text = "";
	[SerializeField]
	Color m_color = Color.white;
	public Camera renderCamera;

	public string Text
	{
		get { return m_text; }
		set { m_text = value ?? ""; }
	}

	public Color Color
	{
		get { return m_color; }
		set { SetColor( value ); }
	}

	public void SetColor( Color _color )
	{
		m_color = _color;
	}

	// The text is sized for renderCamera when drawn; with nothing drawn there is nothing to redo.
	public void UpdateCamera()
	{
	}
}

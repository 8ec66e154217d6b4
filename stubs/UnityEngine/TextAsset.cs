// Stand-in for the game engine's TextAsset (UnityEngine): holds its text (or bytes).
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		[SerializeField]
		string m_text = "";
		byte[] m_bytes;

		public TextAsset()
		{
		}

		public TextAsset( string _text )
		{
			m_text = _text ?? "";
		}

		public string text
		{
			get { return m_bytes != null ? Encoding.UTF8.GetString( m_bytes ) : m_text; }
		}

		public byte[] bytes
		{
			get { return m_bytes != null ? (byte[])m_bytes.Clone() : Encoding.UTF8.GetBytes( m_text ); }
		}

		public override string ToString()
		{
			return text;
		}
	}
}

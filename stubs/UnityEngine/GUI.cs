// Stand-in for the game engine's immediate-mode GUI (UnityEngine): GUI, GUILayout,
// GUILayoutOption, GUIContent, GUIStyle, GUIStyleState, GUISkin, TextAnchor. Nothing is drawn: each
// control records the text it shows in EngineHost.DrawnGUI, and a button, toggle or selection-grid
// cell whose text is EngineHost.PendingGUIClick answers the click (once) in that OnGUI pass, and a
// text field showing the label given to EngineHost.SetGUIText returns the host's text instead.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";

		public GUIContent()
		{
		}

		public GUIContent( string _text )
		{
			text = _text ?? "";
		}

		public GUIContent( Texture _image )
		{
			image = _image;
		}

		public GUIContent( string _text, Texture _image )
		{
			text = _text ?? "";
			image = _image;
		}

		public GUIContent( string _text, string _tooltip )
		{
			text = _text ?? "";
			tooltip = _tooltip ?? "";
		}

		public GUIContent( GUIContent _source )
		{
			text = _source.text;
			image = _source.image;
			tooltip = _source.tooltip;
		}

		/// <summary>
		/// Unity keeps one shared empty GUIContent here; this stub builds a new one on each read.
		/// </summary>
		public static GUIContent none
		{
			get { return new GUIContent( "" ); }
		}
	}

	[Serializable]
	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;
	}

	[Serializable]
	public class GUIStyle
	{
		public string name = "";
		public int fontSize;
		public TextAnchor alignment;
		public bool wordWrap;
		public float fixedWidth;
		public float fixedHeight;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();

		public GUIStyle()
		{
		}

		public GUIStyle( GUIStyle _other )
		{
			name = _other.name;
			fontSize = _other.fontSize;
			alignment = _other.alignment;
			wordWrap = _other.wordWrap;
			fixedWidth = _other.fixedWidth;
			fixedHeight = _other.fixedHeight;
			normal = new GUIStyleState { textColor = _other.normal.textColor, background = _other.normal.background };
			hover = new GUIStyleState { textColor = _other.hover.textColor, background = _other.hover.background };
			active = new GUIStyleState { textColor = _other.active.textColor, background = _other.active.background };
		}

		public static GUIStyle none
		{
			get { return new GUIStyle(); }
		}

		float FontSize
		{
			// A fontSize of 0 is measured as 12 here, whereas Unity then takes the font's own
			// default size.
			get { return fontSize > 0 ? fontSize : 12.0f; }
		}

		// Each character is taken as 0.6 of the font size wide, each line 1.5 of it high.
		public Vector2 CalcSize( GUIContent _content )
		{
			string text = _content == null ? "" : _content.text ?? "";
			string[] lines = text.Split( '\n' );
			int longest = 0;
			foreach ( string line in lines )
			{
				longest = Math.Max( longest, line.Length );
			}
			float w = (float)Math.Ceiling( longest * FontSize * 0.6f );
			float h = (float)Math.Ceiling( lines.Length * FontSize * 1.5f );
			if ( _content != null && _content.image != null )
			{
				w += _content.image.width;
				h = Math.Max( h, _content.image.height );
			}
			return new Vector2( fixedWidth > 0.0f ? fixedWidth : w, fixedHeight > 0.0f ? fixedHeight : h );
		}

		public float CalcHeight( GUIContent _content, float _width )
		{
			if ( fixedHeight > 0.0f )
			{
				return fixedHeight;
			}
			Vector2 size = CalcSize( _content );
			float lines = wordWrap && _width > 0.0f ? (float)Math.Ceiling( size.x / _width ) : 1.0f;
			return size.y * Math.Max( 1.0f, lines );
		}
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle box;
		public GUIStyle label;
		public GUIStyle button;
		public GUIStyle toggle;
		public GUIStyle textField;
		public GUIStyle textArea;
		public GUIStyle window;
		public GUIStyle[] customStyles = new GUIStyle[0];

		static GUIStyle Named( ref GUIStyle _style, string _name )
		{
			if ( _style == null )
			{
				_style = new GUIStyle { name = _name };
			}
			return _style;
		}

		// The built-in styles by name, then the custom ones; a style not found is added.
		public GUIStyle FindStyle( string _name )
		{
			switch ( ( _name ?? "" ).ToLowerInvariant() )
			{
				case "box": return Named( ref box, "box" );
				case "label": return Named( ref label, "label" );
				case "button": return Named( ref button, "button" );
				case "toggle": return Named( ref toggle, "toggle" );
				case "textfield": return Named( ref textField, "textfield" );
				case "textarea": return Named( ref textArea, "textarea" );
				case "window": return Named( ref window, "window" );
			}
			if ( customStyles == null )
			{
				customStyles = new GUIStyle[0];
			}
			foreach ( GUIStyle style in customStyles )
			{
				if ( style != null && string.Equals( style.name, _name, StringComparison.OrdinalIgnoreCase ) )
				{
					return style;
				}
			}
			// Unity's FindStyle gives null for a name it lacks; this stub appends a new style with
			// that name to customStyles, so a second FindStyle for the same name, in any case,
			// finds and returns that added style.
			GUIStyle added = new GUIStyle { name = _name };
			Array.Resize( ref customStyles, customStyles.Length + 1 );
			customStyles[customStyles.Length - 1] = added;
			return added;
		}

		public GUIStyle GetStyle( string _name )
		{
			return FindStyle( _name );
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly string m_type;
		internal readonly float m_value;

		internal GUILayoutOption( string _type, float _value )
		{
			m_type = _type;
			m_value = _value;
		}
	}

	public static class GUI
	{
		static GUISkin s_skin;

		public static GUISkin skin
		{
			get
			{
				// Unity's default skin comes with all its built-in styles set; this one starts
				// with them null until FindStyle fills one in.
				if ( s_skin == null )
				{
					s_skin = ScriptableObject.CreateInstance<GUISkin>();
					s_skin.name = "GameSkin";
				}
				return s_skin;
			}
			set { s_skin = value; }
		}

		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }
		public static int depth { get; set; }

		internal static void Reset()
		{
			s_skin = null;
			color = backgroundColor = contentColor = Color.white;
			matrix = Matrix4x4.identity;
			enabled = true;
			changed = false;
			depth = 0;
		}

		internal static void Show( string _text )
		{
			if ( !string.IsNullOrEmpty( _text ) )
			{
				EngineHost.DrawnGUI.Add( _text );
			}
		}

		// The pending click is taken by the first enabled control showing its text (or the Nth).
		internal static bool Clicked( string _text )
		{
			// The skip counter is only decremented when the text matches: with a skip of 1 the
			// first matching control takes it from 1 to 0 and gets false, the second finds 0 and
			// takes the click.
			if ( enabled && !string.IsNullOrEmpty( _text ) && _text == EngineHost.PendingGUIClick && EngineHost.s_pendingGUIClickSkip-- <= 0 )
			{
				EngineHost.PendingGUIClick = null;
				changed = true;
				return true;
			}
			return false;
		}

		static string Text( GUIContent _content )
		{
			return _content == null ? "" : _content.text;
		}

		/// <summary>
		/// The position and style are ignored here and in the other controls: Unity draws the text,
		/// this stub only records it.
		/// </summary>
		public static void Label( Rect _position, string _text ) { Show( _text ); }
		public static void Label( Rect _position, GUIContent _content ) { Show( Text( _content ) ); }
		public static void Label( Rect _position, string _text, GUIStyle _style ) { Show( _text ); }
		public static void Label( Rect _position, GUIContent _content, GUIStyle _style ) { Show( Text( _content ) ); }

		public static void Box( Rect _position, string _text ) { Show( _text ); }
		public static void Box( Rect _position, GUIContent _content ) { Show( Text( _content ) ); }
		public static void Box( Rect _position, string _text, GUIStyle _style ) { Show( _text ); }

		/// <summary>
		/// Draws and records nothing, where Unity would draw the texture.
		/// </summary>
		public static void DrawTexture( Rect _position, Texture _image )
		{
		}

		public static bool Button( Rect _position, string _text ) { return Button( _text ); }
		public static bool Button( Rect _position, GUIContent _content ) { return Button( Text( _content ) ); }
		public static bool Button( Rect _position, string _text, GUIStyle _style ) { return Button( _text ); }
		public static bool Button( Rect _position, GUIContent _content, GUIStyle _style ) { return Button( Text( _content ) ); }

		internal static bool Button( string _text )
		{
			Show( _text );
			return Clicked( _text );
		}

		public static bool Toggle( Rect _position, bool _value, string _text ) { return Toggle( _value, _text ); }
		public static bool Toggle( Rect _position, bool _value, GUIContent _content ) { return Toggle( _value, Text( _content ) ); }
		public static bool Toggle( Rect _position, bool _value, string _text, GUIStyle _style ) { return Toggle( _value, _text ); }
		public static bool Toggle( Rect _position, bool _value, GUIContent _content, GUIStyle _style ) { return Toggle( _value, Text( _content ) ); }

		internal static bool Toggle( bool _value, string _text )
		{
			Show( _text );
			return Clicked( _text ) ? !_value : _value;
		}

		/// <summary>
		/// _xCount is ignored: the cells are not laid out in rows, only shown in order and checked
		/// for the click.
		/// </summary>
		public static int SelectionGrid( Rect _position, int _selected, string[] _texts, int _xCount ) { return SelectionGrid( _selected, _texts ); }
		public static int SelectionGrid( Rect _position, int _selected, string[] _texts, int _xCount, GUIStyle _style ) { return SelectionGrid( _selected, _texts ); }
		public static int SelectionGrid( Rect _position, int _selected, GUIContent[] _content, int _xCount ) { return SelectionGrid( _selected, Texts( _content ) ); }
		public static int SelectionGrid( Rect _position, int _selected, GUIContent[] _content, int _xCount, GUIStyle _style ) { return SelectionGrid( _selected, Texts( _content ) ); }

		public static int Toolbar( Rect _position, int _selected, string[] _texts ) { return SelectionGrid( _selected, _texts ); }
		public static int Toolbar( Rect _position, int _selected, GUIContent[] _content ) { return SelectionGrid( _selected, Texts( _content ) ); }

		internal static string[] Texts( GUIContent[] _content )
		{
			return _content == null ? new string[0] : Array.ConvertAll( _content, Text );
		}

		internal static int SelectionGrid( int _selected, string[] _texts )
		{
			int result = _selected;
			for ( int i = 0; i < ( _texts == null ? 0 : _texts.Length ); ++i )
			{
				Show( _texts[i] );
				if ( Clicked( _texts[i] ) )
				{
					result = i;
				}
			}
			return result;
		}

		public static string TextField( Rect _position, string _text ) { return TextField( _text ); }
		/// <summary>
		/// Unity cuts the text to _maxLength; here _maxLength is ignored, so the host's text comes
		/// back at any length.
		/// </summary>
		public static string TextField( Rect _position, string _text, int _maxLength ) { return TextField( _text ); }
		public static string TextField( Rect _position, string _text, GUIStyle _style ) { return TextField( _text ); }
		public static string TextField( Rect _position, string _text, int _maxLength, GUIStyle _style ) { return TextField( _text ); }

		// The field showing the host's pending label takes the host's text (once).
		internal static string TextField( string _text )
		{
			Show( _text );
			if ( enabled && !string.IsNullOrEmpty( _text ) && _text == EngineHost.s_pendingGUIText )
			{
				EngineHost.s_pendingGUIText = null;
				changed = true;
				return EngineHost.s_pendingGUITextValue;
			}
			return _text;
		}
	}

	public static class GUILayout
	{
		static int s_groups;

		public static GUILayoutOption Width( float _width ) { return new GUILayoutOption( "Width", _width ); }
		public static GUILayoutOption Height( float _height ) { return new GUILayoutOption( "Height", _height ); }
		public static GUILayoutOption MinWidth( float _minWidth ) { return new GUILayoutOption( "MinWidth", _minWidth ); }
		public static GUILayoutOption MaxWidth( float _maxWidth ) { return new GUILayoutOption( "MaxWidth", _maxWidth ); }
		public static GUILayoutOption MinHeight( float _minHeight ) { return new GUILayoutOption( "MinHeight", _minHeight ); }
		public static GUILayoutOption MaxHeight( float _maxHeight ) { return new GUILayoutOption( "MaxHeight", _maxHeight ); }
		public static GUILayoutOption ExpandWidth( bool _expand ) { return new GUILayoutOption( "ExpandWidth", _expand ? 1.0f : 0.0f ); }
		public static GUILayoutOption ExpandHeight( bool _expand ) { return new GUILayoutOption( "ExpandHeight", _expand ? 1.0f : 0.0f ); }

		public static void Label( string _text, params GUILayoutOption[] _options ) { GUI.Show( _text ); }
		public static void Label( GUIContent _content, params GUILayoutOption[] _options ) { GUI.Show( _content == null ? "" : _content.text ); }
		public static void Label( string _text, GUIStyle _style, params GUILayoutOption[] _options ) { GUI.Show( _text ); }
		public static void Label( GUIContent _content, GUIStyle _style, params GUILayoutOption[] _options ) { GUI.Show( _content == null ? "" : _content.text ); }

		public static void Box( string _text, params GUILayoutOption[] _options ) { GUI.Show( _text ); }

		public static bool Button( string _text, params GUILayoutOption[] _options ) { return GUI.Button( _text ); }
		public static bool Button( GUIContent _content, params GUILayoutOption[] _options ) { return GUI.Button( _content == null ? "" : _content.text ); }
		public static bool Button( string _text, GUIStyle _style, params GUILayoutOption[] _options ) { return GUI.Button( _text ); }
		public static bool Button( GUIContent _content, GUIStyle _style, params GUILayoutOption[] _options ) { return GUI.Button( _content == null ? "" : _content.text ); }

		public static bool Toggle( bool _value, string _text, params GUILayoutOption[] _options ) { return GUI.Toggle( _value, _text ); }
		public static bool Toggle( bool _value, GUIContent _content, params GUILayoutOption[] _options ) { return GUI.Toggle( _value, _content == null ? "" : _content.text ); }

		public static int SelectionGrid( int _selected, string[] _texts, int _xCount, params GUILayoutOption[] _options ) { return GUI.SelectionGrid( _selected, _texts ); }
		public static int SelectionGrid( int _selected, GUIContent[] _content, int _xCount, params GUILayoutOption[] _options ) { return GUI.SelectionGrid( _selected, GUI.Texts( _content ) ); }
		public static int Toolbar( int _selected, string[] _texts, params GUILayoutOption[] _options ) { return GUI.SelectionGrid( _selected, _texts ); }

		public static string TextField( string _text, params GUILayoutOption[] _options ) { return GUI.TextField( _text ); }
		public static string TextField( string _text, int _maxLength, params GUILayoutOption[] _options ) { return GUI.TextField( _text ); }
		public static string TextField( string _text, GUIStyle _style, params GUILayoutOption[] _options ) { return GUI.TextField( _text ); }

		/// <summary>
		/// Adds no space, unlike Unity's layout; nothing is placed.
		/// </summary>
		public static void Space( float _pixels )
		{
		}

		public static void FlexibleSpace()
		{
		}

		public static void BeginHorizontal( params GUILayoutOption[] _options ) { ++s_groups; }
		public static void BeginHorizontal( GUIStyle _style, params GUILayoutOption[] _options ) { ++s_groups; }
		public static void BeginVertical( params GUILayoutOption[] _options ) { ++s_groups; }
		public static void BeginVertical( GUIStyle _style, params GUILayoutOption[] _options ) { ++s_groups; }
		public static void BeginArea( Rect _screenRect ) { ++s_groups; }
		public static void EndHorizontal() { EndGroup( "EndHorizontal" ); }
		public static void EndVertical() { EndGroup( "EndVertical" ); }
		public static void EndArea() { EndGroup( "EndArea" ); }

		static void EndGroup( string _call )
		{
			if ( s_groups == 0 )
			{
				Debug.LogError( "InvalidOperationException: Stack empty. (GUILayout." + _call + " without a matching Begin)" );
				return;
			}
			--s_groups;
		}

		internal static void Reset()
		{
			s_groups = 0;
		}
	}
}

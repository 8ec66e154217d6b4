// Stand-in for the sprite UI framework's sprites (EZGUI SpriteRoot, AutoSpriteBase, PackedSprite,
// UVAnimation): size, colour, hiding and named animations played by index, name or object; drawn
// by a MeshRenderer, as the framework's sprites are.
using System;
using UnityEngine;

[Serializable]
public class UVAnimation
{
	public string name = "";
	public int index;
}

[RequireComponent( typeof( MeshRenderer ) )]
public class SpriteRoot : MonoBehaviour
{
	public float width;
	public float height;
	[SerializeField]
	Color m_color = Color.white;
	[SerializeField]
	bool m_hidden;

	public Color Color
	{
		get { return m_color; }
		set { SetColor( value ); }
	}

	/// <summary>
	/// This only stores the colour in this stub; the framework's sprite also recolours its mesh.
	/// </summary>
	public virtual void SetColor( Color _color )
	{
		m_color = _color;
	}

	public virtual void Hide( bool _hide )
	{
		m_hidden = _hide;
	}

	public bool IsHidden()
	{
		return m_hidden;
	}
}

public class AutoSpriteBase : SpriteRoot
{
	public UVAnimation[] animations = new UVAnimation[0];
	public int defaultAnim;
	UVAnimation m_curAnim;
	bool m_animating;

	protected virtual void Awake()
	{
		for ( int i = 0; i < animations.Length; ++i )
		{
			animations[i].index = i;
		}
	}

	public UVAnimation GetAnim( string _name )
	{
		foreach ( UVAnimation anim in animations )
		{
			if ( anim.name == _name )
			{
				return anim;
			}
		}
		return null;
	}

	/// <summary>
	/// This only records the animation here, so no frames advance and IsAnimating stays true until
	/// StopAnim; the framework's sprite plays the frames.
	/// </summary>
	public void PlayAnim( UVAnimation _anim )
	{
		m_curAnim = _anim;
		m_animating = _anim != null;
	}

	public void PlayAnim( int _index )
	{
		if ( _index < 0 || _index >= animations.Length )
		{
			Debug.LogError( "ERROR: Animation index " + _index + " is out of bounds!" );
			return;
		}
		PlayAnim( animations[_index] );
	}

	public void PlayAnim( string _name )
	{
		UVAnimation anim = GetAnim( _name );
		if ( anim == null )
		{
			Debug.LogWarning( "The specified animation (\"" + _name + "\") could not be found on \"" + name + "\"." );
			return;
		}
		PlayAnim( anim );
	}

	public void StopAnim()
	{
		m_animating = false;
	}

	public UVAnimation GetCurAnim()
	{
		return m_curAnim;
	}

	public bool IsAnimating()
	{
		return m_animating;
	}
}

public class PackedSprite : AutoSpriteBase
{
}

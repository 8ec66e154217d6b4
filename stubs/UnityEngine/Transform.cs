// Stand-in for the game engine's Transform (UnityEngine): a node with local position, rotation
// and scale under its parent; world values are computed through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		Transform m_parent;
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint( m_localPosition ); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint( value ); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse( m_parent.rotation ) * value; }
		}

		public Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.Scale( m_parent.lossyScale, m_localScale ); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler( value ); }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler( value ); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation( value ); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS( m_localPosition, m_localRotation, m_localScale );
				return m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent( value, true ); }
		}

		public void SetParent( Transform _parent, bool _worldPositionStays )
		{
			if ( _parent == m_parent )
			{
				return;
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			if ( m_parent != null )
			{
				m_parent.m_children.Remove( this );
			}
			m_parent = _parent;
			if ( m_parent != null )
			{
				m_parent.m_children.Add( this );
				if ( m_parent.gameObject.m_isAsset )
				{
					Engine.MarkAsset( gameObject );
				}
			}
			if ( _worldPositionStays )
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 parentScale = m_parent == null ? Vector3.one : m_parent.lossyScale;
				m_localScale = new Vector3( Div( worldScale.x, parentScale.x ), Div( worldScale.y, parentScale.y ), Div( worldScale.z, parentScale.z ) );
			}
			Engine.RefreshActive( gameObject );
		}

		static float Div( float _a, float _b )
		{
			return _b == 0.0f ? _a : _a / _b;
		}

		public Transform root
		{
			get { return m_parent == null ? this : m_parent.root; }
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public int GetChildCount()
		{
			return m_children.Count;
		}

		public Transform GetChild( int _index )
		{
			// An index outside the children throws the list's ArgumentOutOfRangeException in this
			// stub, where Unity throws a UnityException for a child out of bounds.
			return m_children[_index];
		}

		public Transform Find( string _name )
		{
			Transform current = this;
			foreach ( string part in _name.Split( '/' ) )
			{
				Transform next = null;
				foreach ( Transform child in current.m_children )
				{
					if ( child.name == part )
					{
						next = child;
						break;
					}
				}
				if ( next == null )
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Transform FindChild( string _name )
		{
			return Find( _name );
		}

		public bool IsChildOf( Transform _parent )
		{
			for ( Transform t = this; t != null; t = t.m_parent )
			{
				if ( t == _parent )
				{
					return true;
				}
			}
			return false;
		}

		public void DetachChildren()
		{
			foreach ( Transform child in m_children.ToArray() )
			{
				child.parent = null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerates a copy of the children taken when enumeration starts, so a child that is
			// added or moved to another parent during a foreach does not change what is visited.
			// Unity's enumerator reads the live child list by index, so there such changes show up
			// as it goes.
			return m_children.ToArray().GetEnumerator();
		}

		public Vector3 TransformPoint( Vector3 _point )
		{
			Vector3 p = m_localPosition + m_localRotation * Vector3.Scale( m_localScale, _point );
			return m_parent == null ? p : m_parent.TransformPoint( p );
		}

		public Vector3 TransformPoint( float _x, float _y, float _z )
		{
			return TransformPoint( new Vector3( _x, _y, _z ) );
		}

		public Vector3 InverseTransformPoint( Vector3 _point )
		{
			Vector3 p = m_parent == null ? _point : m_parent.InverseTransformPoint( _point );
			p = Quaternion.Inverse( m_localRotation ) * ( p - m_localPosition );
			return new Vector3( Div( p.x, m_localScale.x ), Div( p.y, m_localScale.y ), Div( p.z, m_localScale.z ) );
		}

		public Vector3 TransformDirection( Vector3 _direction )
		{
			return rotation * _direction;
		}

		public Vector3 InverseTransformDirection( Vector3 _direction )
		{
			return Quaternion.Inverse( rotation ) * _direction;
		}

		public void Translate( Vector3 _translation )
		{
			Translate( _translation, Space.Self );
		}

		public void Translate( Vector3 _translation, Space _relativeTo )
		{
			position += _relativeTo == Space.World ? _translation : TransformDirection( _translation );
		}

		public void Rotate( Vector3 _eulerAngles )
		{
			Rotate( _eulerAngles, Space.Self );
		}

		public void Rotate( Vector3 _eulerAngles, Space _relativeTo )
		{
			Quaternion q = Quaternion.Euler( _eulerAngles );
			if ( _relativeTo == Space.Self )
			{
				m_localRotation = m_localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate( Vector3 _axis, float _angle )
		{
			m_localRotation = m_localRotation * Quaternion.AngleAxis( _angle, _axis );
		}

		public void LookAt( Vector3 _worldPosition )
		{
			LookAt( _worldPosition, Vector3.up );
		}

		public void LookAt( Vector3 _worldPosition, Vector3 _worldUp )
		{
			Vector3 dir = _worldPosition - position;
			if ( dir != Vector3.zero )
			{
				rotation = Quaternion.LookRotation( dir, _worldUp );
			}
		}

		public void LookAt( Transform _target )
		{
			LookAt( _target.position, Vector3.up );
		}
	}
}

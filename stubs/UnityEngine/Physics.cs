// Stand-in for the game engine's physics (UnityEngine): Physics (raycasts against the colliders'
// shapes: oriented boxes, spheres, mesh triangles; the contact events of each fixed step), Rigidbody
// (holds and integrates its velocity; no collision response), RigidbodyInterpolation,
// RigidbodyConstraints, ForceMode, Collider, BoxCollider, SphereCollider, CapsuleCollider,
// MeshCollider, Collision, ContactPoint, RaycastHit. Overlaps are tested on the colliders' world
// bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1,
		Extrapolate = 2
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezePosition = 14,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }

		public Rigidbody rigidbody
		{
			get { return collider == null ? null : collider.attachedRigidbody; }
		}

		public Transform transform
		{
			get
			{
				Rigidbody body = rigidbody;
				return body != null ? body.transform : collider == null ? null : collider.transform;
			}
		}
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
	}

	// What one side of a contact is told about the other.
	public class Collision
	{
		public Vector3 relativeVelocity { get; set; }
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
		public Vector3 impactForceSum { get; internal set; }
		public Vector3 frictionForceSum { get; internal set; }

		public GameObject gameObject
		{
			get { return collider == null ? null : collider.gameObject; }
		}

		public Transform transform
		{
			get { return rigidbody != null ? rigidbody.transform : collider == null ? null : collider.transform; }
		}
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = -1;

		// The overlapping pairs of the last fixed step (trigger pairs, collision pairs).
		static readonly Dictionary<long, KeyValuePair<Collider, Collider>> s_triggers = new Dictionary<long, KeyValuePair<Collider, Collider>>();
		static readonly Dictionary<long, KeyValuePair<Collider, Collider>> s_collisions = new Dictionary<long, KeyValuePair<Collider, Collider>>();

		public static Vector3 gravity { get; set; } = new Vector3( 0.0f, -9.81f, 0.0f );

		public static bool raycastsHitTriggers { get; set; } = true;

		internal static void Reset()
		{
			s_triggers.Clear();
			s_collisions.Clear();
			gravity = new Vector3( 0.0f, -9.81f, 0.0f );
			raycastsHitTriggers = true;
			Rigidbody.s_all.Clear();
			Collider.s_all.Clear();
		}

		public static bool Raycast( Vector3 _origin, Vector3 _direction, float _distance = float.PositiveInfinity, int _layerMask = DefaultRaycastLayers )
		{
			RaycastHit hit;
			return Raycast( new Ray( _origin, _direction ), out hit, _distance, _layerMask );
		}

		public static bool Raycast( Vector3 _origin, Vector3 _direction, out RaycastHit _hitInfo, float _distance = float.PositiveInfinity, int _layerMask = DefaultRaycastLayers )
		{
			return Raycast( new Ray( _origin, _direction ), out _hitInfo, _distance, _layerMask );
		}

		public static bool Raycast( Ray _ray, float _distance = float.PositiveInfinity, int _layerMask = DefaultRaycastLayers )
		{
			RaycastHit hit;
			return Raycast( _ray, out hit, _distance, _layerMask );
		}

		// The nearest hit along the ray, within the distance, on a collider of a layer in the mask.
		public static bool Raycast( Ray _ray, out RaycastHit _hitInfo, float _distance = float.PositiveInfinity, int _layerMask = DefaultRaycastLayers )
		{
			RaycastHit[] hits = RaycastAll( _ray, _distance, _layerMask );
			_hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll( Vector3 _origin, Vector3 _direction, float _distance = float.PositiveInfinity, int _layerMask = DefaultRaycastLayers )
		{
			return RaycastAll( new Ray( _origin, _direction ), _distance, _layerMask );
		}

		// Every hit, nearest first.
		public static RaycastHit[] RaycastAll( Ray _ray, float _distance = float.PositiveInfinity, int _layerMask = DefaultRaycastLayers )
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if ( _ray.direction == Vector3.zero )
			{
				return hits.ToArray();
			}
			foreach ( Collider c in Collider.Live() )
			{
				if ( ( _layerMask & ( 1 << c.gameObject.layer ) ) == 0 || ( c.isTrigger && !raycastsHitTriggers ) )
				{
					continue;
				}
				RaycastHit hit;
				if ( c.Raycast( _ray, out hit, _distance ) )
				{
					hits.Add( hit );
				}
			}
			// The engine returns RaycastAll hits in no set order. This stub sorts them by
			// distance, so code that reads the first entry as the nearest hit works here but may
			// not in the engine.
			hits.Sort( ( a, b ) => a.distance.CompareTo( b.distance ) );
			return hits.ToArray();
		}

		public static bool Linecast( Vector3 _start, Vector3 _end, int _layerMask = DefaultRaycastLayers )
		{
			RaycastHit hit;
			return Linecast( _start, _end, out hit, _layerMask );
		}

		public static bool Linecast( Vector3 _start, Vector3 _end, out RaycastHit _hitInfo, int _layerMask = DefaultRaycastLayers )
		{
			return Raycast( _start, _end - _start, out _hitInfo, ( _end - _start ).magnitude, _layerMask );
		}

		public static Collider[] OverlapSphere( Vector3 _position, float _radius, int _layerMask = AllLayers )
		{
			// The sphere is tested as its bounding cube, so colliders near the cube's corners
			// count. For example, a collider whose bounds hold the point (0.9, 0.9, 0.9) is about
			// 1.56 from the origin, yet it is found by a sphere of radius 1 at the origin.
			Bounds sphere = new Bounds( _position, Vector3.one * ( _radius * 2.0f ) );
			return Collider.Live().FindAll( c => ( _layerMask & ( 1 << c.gameObject.layer ) ) != 0 && c.bounds.Intersects( sphere ) ).ToArray();
		}

		static long PairKey( Collider _a, Collider _b )
		{
			int a = _a.GetInstanceID();
			int b = _b.GetInstanceID();
			return a < b ? ( (long)a << 32 ) | (uint)b : ( (long)b << 32 ) | (uint)a;
		}

		// Sends a contact message to the collider's object and, if it differs, to its body's object.
		static void Deliver( Collider _to, string _message, object _value )
		{
			if ( _to == null || !_to.gameObject.activeInHierarchy )
			{
				return;
			}
			Messages.Send( _to.gameObject, _message, _value );
			Rigidbody body = _to.attachedRigidbody;
			if ( body != null && body.gameObject != _to.gameObject )
			{
				Messages.Send( body.gameObject, _message, _value );
			}
		}

		// One fixed step: move the bodies, then find the overlaps that began or ended.
		internal static void Step( float _dt )
		{
			foreach ( Rigidbody body in Rigidbody.Live() )
			{
				body.Integrate( _dt );
			}

			List<Collider> colliders = Collider.Live();
			Bounds[] bounds = colliders.ConvertAll( c => c.bounds ).ToArray();
			Dictionary<long, KeyValuePair<Collider, Collider>> triggers = new Dictionary<long, KeyValuePair<Collider, Collider>>();
			Dictionary<long, KeyValuePair<Collider, Collider>> collisions = new Dictionary<long, KeyValuePair<Collider, Collider>>();
			for ( int i = 0; i < colliders.Count; ++i )
			{
				for ( int j = i + 1; j < colliders.Count; ++j )
				{
					Collider a = colliders[i];
					Collider b = colliders[j];
					Rigidbody ra = a.attachedRigidbody;
					Rigidbody rb = b.attachedRigidbody;
					if ( ( ra != null && ra == rb ) || !bounds[i].Intersects( bounds[j] ) )
					{
						continue;
					}
					// This pairing keeps fewer pairs than the engine. A trigger counts only when
					// the other collider has a body, so a trigger carrying its own body never
					// fires against a static collider, though the engine fires it. Collisions need
					// bodies on both sides, so a body landing on a static floor gets no
					// OnCollisionEnter here. Two kinematic bodies do collide here, which the
					// engine never reports.
					if ( ( a.isTrigger && rb != null ) || ( b.isTrigger && ra != null ) )
					{
						triggers[PairKey( a, b )] = new KeyValuePair<Collider, Collider>( a, b );
					}
					else if ( !a.isTrigger && !b.isTrigger && ra != null && rb != null )
					{
						collisions[PairKey( a, b )] = new KeyValuePair<Collider, Collider>( a, b );
					}
				}
			}

			// Only Enter and Exit messages are sent. The engine also sends OnTriggerStay and
			// OnCollisionStay on every step while a pair overlaps; those never arrive here.
			foreach ( KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in triggers )
			{
				if ( !s_triggers.ContainsKey( pair.Key ) )
				{
					Deliver( pair.Value.Key, "OnTriggerEnter", pair.Value.Value );
					Deliver( pair.Value.Value, "OnTriggerEnter", pair.Value.Key );
				}
			}
			foreach ( KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in s_triggers )
			{
				if ( !triggers.ContainsKey( pair.Key ) && Live( pair.Value ) )
				{
					Deliver( pair.Value.Key, "OnTriggerExit", pair.Value.Value );
					Deliver( pair.Value.Value, "OnTriggerExit", pair.Value.Key );
				}
			}
			foreach ( KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in collisions )
			{
				if ( !s_collisions.ContainsKey( pair.Key ) )
				{
					Collider a = pair.Value.Key;
					Collider b = pair.Value.Value;
					Deliver( a, "OnCollisionEnter", MakeCollision( a, b ) );
					Deliver( b, "OnCollisionEnter", MakeCollision( b, a ) );
				}
			}
			foreach ( KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in s_collisions )
			{
				if ( !collisions.ContainsKey( pair.Key ) && Live( pair.Value ) )
				{
					Collider a = pair.Value.Key;
					Collider b = pair.Value.Value;
					Deliver( a, "OnCollisionExit", MakeCollision( a, b ) );
					Deliver( b, "OnCollisionExit", MakeCollision( b, a ) );
				}
			}
			s_triggers.Clear();
			foreach ( KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in triggers )
			{
				s_triggers[pair.Key] = pair.Value;
			}
			s_collisions.Clear();
			foreach ( KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in collisions )
			{
				s_collisions[pair.Key] = pair.Value;
			}
		}

		// A pair whose collider was destroyed, disabled or deactivated ends without a message.
		static bool Live( KeyValuePair<Collider, Collider> _pair )
		{
			return _pair.Key != null && _pair.Value != null && _pair.Key.IsLive && _pair.Value.IsLive;
		}

		// What _self is told about _other: their relative velocity, one contact at the middle of
		// the overlap with its normal along the axis of least penetration (pointing at _self).
		static Collision MakeCollision( Collider _self, Collider _other )
		{
			Rigidbody self = _self.attachedRigidbody;
			Rigidbody other = _other.attachedRigidbody;
			Vector3 relative = ( other == null ? Vector3.zero : other.velocity ) - ( self == null ? Vector3.zero : self.velocity );
			Bounds a = _self.bounds;
			Bounds b = _other.bounds;
			Vector3 lo = Vector3.Max( a.min, b.min );
			Vector3 hi = Vector3.Min( a.max, b.max );
			Vector3 depth = hi - lo;
			Vector3 away = a.center - b.center;
			Vector3 normal;
			if ( depth.x <= depth.y && depth.x <= depth.z )
			{
				normal = new Vector3( away.x < 0.0f ? -1.0f : 1.0f, 0.0f, 0.0f );
			}
			else if ( depth.y <= depth.z )
			{
				normal = new Vector3( 0.0f, away.y < 0.0f ? -1.0f : 1.0f, 0.0f );
			}
			else
			{
				normal = new Vector3( 0.0f, 0.0f, away.z < 0.0f ? -1.0f : 1.0f );
			}
			float selfMass = self == null || self.isKinematic ? 0.0f : self.mass;
			float otherMass = other == null || other.isKinematic ? 0.0f : other.mass;
			float reduced = selfMass > 0.0f && otherMass > 0.0f ? selfMass * otherMass / ( selfMass + otherMass ) : Math.Max( selfMass, otherMass );
			Collision collision = new Collision();
			collision.relativeVelocity = relative;
			collision.collider = _other;
			collision.rigidbody = other;
			collision.contacts = new ContactPoint[] { new ContactPoint { point = ( lo + hi ) * 0.5f, normal = normal, thisCollider = _self, otherCollider = _other } };
			collision.impactForceSum = relative * reduced;
			return collision;
		}
	}

	public class Rigidbody : Component
	{
		internal static readonly List<Rigidbody> s_all = new List<Rigidbody>();

		Vector3 m_force;
		Vector3 m_torque;
		Vector3? m_movePosition;
		Quaternion? m_moveRotation;

		internal override void OnEngineAwake()
		{
			s_all.Add( this );
			m_force = m_torque = Vector3.zero;
			m_movePosition = null;
			m_moveRotation = null;
		}

		internal override void OnEngineDestroy()
		{
			s_all.Remove( this );
		}

		internal static List<Rigidbody> Live()
		{
			return s_all.FindAll( b => !b.m_destroyed && b.gameObject.activeInHierarchy );
		}

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1.0f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		/// <summary>
		/// detectCollisions is stored but never read. Step pairs the body's colliders whatever its
		/// value, while the engine turns off all of the body's collisions and triggers when it is
		/// false.
		/// </summary>
		public bool detectCollisions { get; set; } = true;
		public bool freezeRotation { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		/// <summary>
		/// interpolation is stored only. The transform moves in whole fixed steps, where the engine
		/// with Interpolate or Extrapolate smooths the pose between steps.
		/// </summary>
		public RigidbodyInterpolation interpolation { get; set; }
		public float maxAngularVelocity { get; set; } = 7.0f;
		/// <summary>
		/// centerOfMass stays at the object's origin unless a script sets it. The engine computes
		/// it from the body's colliders until it is set. This changes the torque from
		/// AddForceAtPosition and the result of GetPointVelocity.
		/// </summary>
		public Vector3 centerOfMass { get; set; }

		public Vector3 worldCenterOfMass
		{
			get { return transform.TransformPoint( centerOfMass ); }
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		// Taken at the next physics step, as the engine moves a body.
		public void MovePosition( Vector3 _position )
		{
			m_movePosition = _position;
		}

		public void MoveRotation( Quaternion _rotation )
		{
			m_moveRotation = _rotation;
		}

		public void AddForce( Vector3 _force, ForceMode _mode = ForceMode.Force )
		{
			if ( isKinematic )
			{
				return;
			}
			switch ( _mode )
			{
				case ForceMode.Force:
					m_force += _force;
					break;
				case ForceMode.Acceleration:
					m_force += _force * mass;
					break;
				case ForceMode.Impulse:
					velocity += _force / mass;
					break;
				case ForceMode.VelocityChange:
					velocity += _force;
					break;
			}
		}

		public void AddForce( float _x, float _y, float _z, ForceMode _mode = ForceMode.Force )
		{
			AddForce( new Vector3( _x, _y, _z ), _mode );
		}

		public void AddRelativeForce( Vector3 _force, ForceMode _mode = ForceMode.Force )
		{
			AddForce( transform.TransformDirection( _force ), _mode );
		}

		public void AddForceAtPosition( Vector3 _force, Vector3 _position, ForceMode _mode = ForceMode.Force )
		{
			AddForce( _force, _mode );
			AddTorque( Vector3.Cross( _position - worldCenterOfMass, _force ), _mode );
		}

		// The inertia is taken as the mass about every axis.
		public void AddTorque( Vector3 _torque, ForceMode _mode = ForceMode.Force )
		{
			if ( isKinematic )
			{
				return;
			}
			switch ( _mode )
			{
				case ForceMode.Force:
					m_torque += _torque;
					break;
				case ForceMode.Acceleration:
					m_torque += _torque * mass;
					break;
				case ForceMode.Impulse:
					angularVelocity += _torque / mass;
					break;
				case ForceMode.VelocityChange:
					angularVelocity += _torque;
					break;
			}
		}

		public void AddRelativeTorque( Vector3 _torque, ForceMode _mode = ForceMode.Force )
		{
			AddTorque( transform.TransformDirection( _torque ), _mode );
		}

		public Vector3 GetPointVelocity( Vector3 _worldPoint )
		{
			return velocity + Vector3.Cross( angularVelocity, _worldPoint - worldCenterOfMass );
		}

		/// <summary>
		/// Sleep only zeroes the velocities, so the next step's gravity and forces move the body
		/// again. The engine keeps a sleeping body still until something wakes it, which is why
		/// WakeUp has nothing to do in this stub.
		/// </summary>
		public void Sleep()
		{
			velocity = Vector3.zero;
			angularVelocity = Vector3.zero;
		}

		public void WakeUp()
		{
		}

		public bool IsSleeping()
		{
			return velocity == Vector3.zero && angularVelocity == Vector3.zero;
		}

		// Forces, gravity and drag change the velocity; the velocity moves the body.
		internal void Integrate( float _dt )
		{
			if ( m_movePosition.HasValue )
			{
				transform.position = m_movePosition.Value;
				m_movePosition = null;
			}
			if ( m_moveRotation.HasValue )
			{
				transform.rotation = m_moveRotation.Value;
				m_moveRotation = null;
			}
			if ( isKinematic )
			{
				m_force = m_torque = Vector3.zero;
				return;
			}
			Vector3 v = velocity + m_force / mass * _dt;
			if ( useGravity )
			{
				v += Physics.gravity * _dt;
			}
			v *= Mathf.Clamp01( 1.0f - drag * _dt );
			Vector3 w = freezeRotation ? Vector3.zero : ( angularVelocity + m_torque / mass * _dt ) * Mathf.Clamp01( 1.0f - angularDrag * _dt );
			if ( w.magnitude > maxAngularVelocity )
			{
				w = w.normalized * maxAngularVelocity;
			}
			RigidbodyConstraints c = constraints;
			v = new Vector3( ( c & RigidbodyConstraints.FreezePositionX ) != 0 ? 0.0f : v.x, ( c & RigidbodyConstraints.FreezePositionY ) != 0 ? 0.0f : v.y, ( c & RigidbodyConstraints.FreezePositionZ ) != 0 ? 0.0f : v.z );
			w = new Vector3( ( c & RigidbodyConstraints.FreezeRotationX ) != 0 ? 0.0f : w.x, ( c & RigidbodyConstraints.FreezeRotationY ) != 0 ? 0.0f : w.y, ( c & RigidbodyConstraints.FreezeRotationZ ) != 0 ? 0.0f : w.z );
			velocity = v;
			angularVelocity = w;
			m_force = m_torque = Vector3.zero;
			transform.position += v * _dt;
			float angle = w.magnitude * _dt * Mathf.Rad2Deg;
			if ( angle > 0.0f )
			{
				transform.rotation = Quaternion.AngleAxis( angle, w.normalized ) * transform.rotation;
			}
		}
	}

	public class Collider : Component
	{
		internal static readonly List<Collider> s_all = new List<Collider>();

		internal override void OnEngineAwake()
		{
			s_all.Add( this );
		}

		internal override void OnEngineDestroy()
		{
			s_all.Remove( this );
		}

		internal bool IsLive
		{
			get { return !m_destroyed && enabled && gameObject.activeInHierarchy; }
		}

		internal static List<Collider> Live()
		{
			return s_all.FindAll( c => c.IsLive );
		}

		public bool enabled { get; set; } = true;

		public bool isTrigger { get; set; }

		// The body on this object or the nearest parent.
		public Rigidbody attachedRigidbody
		{
			get { return (Rigidbody)gameObject.GetComponentInParent( typeof( Rigidbody ) ); }
		}

		public Bounds bounds
		{
			get { return GetWorldBounds(); }
		}

		internal virtual Bounds GetWorldBounds()
		{
			return new Bounds( transform.position, Vector3.zero );
		}

		public Vector3 ClosestPointOnBounds( Vector3 _position )
		{
			Bounds b = bounds;
			return Vector3.Min( Vector3.Max( _position, b.min ), b.max );
		}

		// The ray against this collider's shape; a ray starting inside does not hit it.
		public bool Raycast( Ray _ray, out RaycastHit _hitInfo, float _distance )
		{
			float t;
			Vector3 normal;
			if ( Intersect( _ray, out t, out normal ) && t >= 0.0f && t <= _distance )
			{
				_hitInfo = new RaycastHit { point = _ray.GetPoint( t ), normal = normal, distance = t, collider = this };
				return true;
			}
			_hitInfo = new RaycastHit();
			return false;
		}

		internal virtual bool Intersect( Ray _ray, out float _t, out Vector3 _normal )
		{
			return IntersectBox( _ray, new Bounds( Vector3.zero, Vector3.zero ), Matrix4x4.TRS( transform.position, Quaternion.identity, Vector3.one ), out _t, out _normal );
		}

		// Slab test in the box's own space, so rotated and scaled boxes are tested exactly.
		internal static bool IntersectBox( Ray _ray, Bounds _local, Matrix4x4 _toWorld, out float _t, out Vector3 _normal )
		{
			Matrix4x4 toLocal = _toWorld.inverse;
			Vector3 o = toLocal.MultiplyPoint( _ray.origin );
			Vector3 d = toLocal.MultiplyVector( _ray.direction );
			Vector3 lo = _local.min;
			Vector3 hi = _local.max;
			float tMin = float.NegativeInfinity;
			float tMax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0.0f;
			for ( int i = 0; i < 3; ++i )
			{
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
				float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
				float li = i == 0 ? lo.x : i == 1 ? lo.y : lo.z;
				float hiI = i == 0 ? hi.x : i == 1 ? hi.y : hi.z;
				if ( Math.Abs( di ) < 1e-12f )
				{
					if ( oi < li || oi > hiI )
					{
						_t = 0.0f;
						_normal = Vector3.zero;
						return false;
					}
					continue;
				}
				float t1 = ( li - oi ) / di;
				float t2 = ( hiI - oi ) / di;
				float entrySign = -1.0f;
				if ( t1 > t2 )
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
					entrySign = 1.0f;
				}
				if ( t1 > tMin )
				{
					tMin = t1;
					axis = i;
					sign = entrySign;
				}
				tMax = Math.Min( tMax, t2 );
			}
			_t = tMin;
			if ( axis < 0 || tMax < tMin || tMin < 0.0f )
			{
				_normal = Vector3.zero;
				return false;
			}
			Vector3 localNormal = new Vector3( axis == 0 ? sign : 0.0f, axis == 1 ? sign : 0.0f, axis == 2 ? sign : 0.0f );
			_normal = toLocal.transpose.MultiplyVector( localNormal ).normalized;
			return true;
		}

		internal Vector3 LocalToWorldScale( float _length )
		{
			Vector3 s = transform.lossyScale;
			return new Vector3( Math.Abs( s.x ), Math.Abs( s.y ), Math.Abs( s.z ) ) * _length;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds GetWorldBounds()
		{
			return Renderer.TransformBounds( new Bounds( center, size ), transform.localToWorldMatrix );
		}

		internal override bool Intersect( Ray _ray, out float _t, out Vector3 _normal )
		{
			return IntersectBox( _ray, new Bounds( center, size ), transform.localToWorldMatrix, out _t, out _normal );
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max( Math.Abs( s.x ), Math.Max( Math.Abs( s.y ), Math.Abs( s.z ) ) );
			}
		}

		internal override Bounds GetWorldBounds()
		{
			return new Bounds( transform.TransformPoint( center ), Vector3.one * ( WorldRadius * 2.0f ) );
		}

		internal override bool Intersect( Ray _ray, out float _t, out Vector3 _normal )
		{
			Vector3 c = transform.TransformPoint( center );
			float r = WorldRadius;
			Vector3 oc = _ray.origin - c;
			float b = Vector3.Dot( oc, _ray.direction );
			float disc = b * b - ( Vector3.Dot( oc, oc ) - r * r );
			_t = disc < 0.0f ? 0.0f : -b - Mathf.Sqrt( disc );
			_normal = disc < 0.0f ? Vector3.zero : ( _ray.GetPoint( _t ) - c ).normalized;
			return disc >= 0.0f && _t >= 0.0f;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2.0f;
		// The axis of the capsule: 0 x, 1 y, 2 z.
		public int direction { get; set; } = 1;

		Bounds LocalBox
		{
			get
			{
				float half = Math.Max( height * 0.5f, radius );
				Vector3 extents = new Vector3( direction == 0 ? half : radius, direction == 1 ? half : radius, direction == 2 ? half : radius );
				return new Bounds( center, extents * 2.0f );
			}
		}

		internal override Bounds GetWorldBounds()
		{
			return Renderer.TransformBounds( LocalBox, transform.localToWorldMatrix );
		}

		/// <summary>
		/// Rays test the capsule's bounding box, not its rounded ends. A ray that clips a corner of
		/// the box hits here but would miss the real capsule in the engine.
		/// </summary>
		internal override bool Intersect( Ray _ray, out float _t, out Vector3 _normal )
		{
			return IntersectBox( _ray, LocalBox, transform.localToWorldMatrix, out _t, out _normal );
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// convex and smoothSphereCollisions are stored only. Rays always test the triangles, where
		/// the engine tests a convex mesh collider against the mesh's convex hull.
		/// </summary>
		public bool convex { get; set; }
		public bool smoothSphereCollisions { get; set; }

		// Takes the mesh of its object's mesh filter, as the engine does when it is added.
		internal override void OnEngineAwake()
		{
			base.OnEngineAwake();
			if ( sharedMesh == null )
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				sharedMesh = filter == null ? null : filter.sharedMesh;
			}
		}

		internal override Bounds GetWorldBounds()
		{
			return sharedMesh == null ? base.GetWorldBounds() : Renderer.TransformBounds( sharedMesh.bounds, transform.localToWorldMatrix );
		}

		// Against the triangles (both faces), nearest first.
		internal override bool Intersect( Ray _ray, out float _t, out Vector3 _normal )
		{
			_t = float.PositiveInfinity;
			_normal = Vector3.zero;
			if ( sharedMesh == null )
			{
				return false;
			}
			Matrix4x4 toWorld = transform.localToWorldMatrix;
			Vector3[] v = sharedMesh.vertices;
			int[] tri = sharedMesh.triangles;
			for ( int i = 0; i + 2 < tri.Length; i += 3 )
			{
				Vector3 a = toWorld.MultiplyPoint( v[tri[i]] );
				Vector3 b = toWorld.MultiplyPoint( v[tri[i + 1]] );
				Vector3 c = toWorld.MultiplyPoint( v[tri[i + 2]] );
				Vector3 e1 = b - a;
				Vector3 e2 = c - a;
				Vector3 p = Vector3.Cross( _ray.direction, e2 );
				float det = Vector3.Dot( e1, p );
				if ( Math.Abs( det ) < 1e-12f )
				{
					continue;
				}
				float inv = 1.0f / det;
				Vector3 s = _ray.origin - a;
				float u = Vector3.Dot( s, p ) * inv;
				if ( u < 0.0f || u > 1.0f )
				{
					continue;
				}
				Vector3 q = Vector3.Cross( s, e1 );
				float w = Vector3.Dot( _ray.direction, q ) * inv;
				if ( w < 0.0f || u + w > 1.0f )
				{
					continue;
				}
				float t = Vector3.Dot( e2, q ) * inv;
				if ( t >= 0.0f && t < _t )
				{
					_t = t;
					Vector3 n = Vector3.Cross( e1, e2 ).normalized;
					// Back faces are hit too, with their normal flipped to face the ray. By
					// default the engine's rays skip the back faces of a mesh collider.
					_normal = Vector3.Dot( n, _ray.direction ) > 0.0f ? -n : n;
				}
			}
			return !float.IsPositiveInfinity( _t );
		}
	}
}

// Stand-in for the game engine's legacy particles (UnityEngine): Particle, ParticleEmitter (holds,
// emits and ages its particles each frame), ParticleAnimator (colour animation, damping, growth,
// force, autodestruct), ParticleRenderer (its settings) and ParticleRenderMode. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleRenderMode
	{
		Billboard = 0,
		Stretch = 3,
		SortedBillboard = 2,
		HorizontalBillboard = 4,
		VerticalBillboard = 5
	}

	public struct Particle
	{
		Vector3 m_position;
		Vector3 m_velocity;
		float m_size;
		float m_rotation;
		float m_angularVelocity;
		float m_energy;
		float m_startEnergy;
		Color m_color;

		public Vector3 position { get { return m_position; } set { m_position = value; } }
		public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; } }
		public float size { get { return m_size; } set { m_size = value; } }
		public float rotation { get { return m_rotation; } set { m_rotation = value; } }
		public float angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }
		public float energy { get { return m_energy; } set { m_energy = value; } }
		public float startEnergy { get { return m_startEnergy; } set { m_startEnergy = value; } }
		public Color color { get { return m_color; } set { m_color = value; } }
	}

	public class ParticleEmitter : Component
	{
		internal static readonly List<ParticleEmitter> s_all = new List<ParticleEmitter>();
		// Particles draw from their own sequence, so they leave the scripts' Random untouched.
		internal static System.Random s_random = new System.Random( 1 );

		List<Particle> m_particles = new List<Particle>();
		float m_emitAccumulator;
		bool m_hadParticles;

		internal override void OnEngineAwake()
		{
			s_all.Add( this );
		}

		internal override void OnEngineDestroy()
		{
			s_all.Remove( this );
		}

		public bool enabled { get; set; } = true;
		public bool emit { get; set; } = true;
		public float minSize { get; set; } = 0.1f;
		public float maxSize { get; set; } = 0.1f;
		public float minEnergy { get; set; } = 3.0f;
		public float maxEnergy { get; set; } = 3.0f;
		public float minEmission { get; set; } = 50.0f;
		public float maxEmission { get; set; } = 50.0f;
		public float emitterVelocityScale { get; set; } = 0.05f;
		public Vector3 worldVelocity { get; set; }
		public Vector3 localVelocity { get; set; }
		public Vector3 rndVelocity { get; set; }
		public bool useWorldSpace { get; set; } = true;
		public bool rndRotation { get; set; }
		public float angularVelocity { get; set; }
		public float rndAngularVelocity { get; set; }

		public int particleCount
		{
			get { return m_particles.Count; }
		}

		public Particle[] particles
		{
			get { return m_particles.ToArray(); }
			set { m_particles = value == null ? new List<Particle>() : new List<Particle>( value ); }
		}

		public void ClearParticles()
		{
			m_particles.Clear();
		}

		static float Range( float _min, float _max )
		{
			return _min + (float)s_random.NextDouble() * ( _max - _min );
		}

		// Emits the number of particles one second of emission gives.
		public void Emit()
		{
			Emit( (int)Math.Round( Range( minEmission, maxEmission ) ) );
		}

		public void Emit( int _count )
		{
			for ( int i = 0; i < _count; ++i )
			{
				EmitOne();
			}
		}

		public void Emit( Vector3 _pos, Vector3 _velocity, float _size, float _energy, Color _color )
		{
			Emit( _pos, _velocity, _size, _energy, _color, 0.0f, 0.0f );
		}

		public void Emit( Vector3 _pos, Vector3 _velocity, float _size, float _energy, Color _color, float _rotation, float _angularVelocity )
		{
			Particle p = new Particle();
			p.position = _pos;
			p.velocity = _velocity;
			p.size = _size;
			p.energy = _energy;
			p.startEnergy = _energy;
			p.color = _color;
			p.rotation = _rotation;
			p.angularVelocity = _angularVelocity;
			Add( p );
		}

		void EmitOne()
		{
			Vector3 rnd = new Vector3( Range( -1.0f, 1.0f ), Range( -1.0f, 1.0f ), Range( -1.0f, 1.0f ) );
			Vector3 velocity = worldVelocity + ( useWorldSpace ? transform.TransformDirection( localVelocity ) : localVelocity ) + Vector3.Scale( rnd, rndVelocity );
			Rigidbody body = (Rigidbody)gameObject.GetComponentInParent( typeof( Rigidbody ) );
			if ( body != null )
			{
				velocity += body.velocity * emitterVelocityScale;
			}
			float energy = Range( minEnergy, maxEnergy );
			Particle p = new Particle();
			p.position = useWorldSpace ? transform.position : Vector3.zero;
			p.velocity = velocity;
			p.size = Range( minSize, maxSize );
			p.energy = energy;
			p.startEnergy = energy;
			p.color = Color.white;
			p.rotation = rndRotation ? Range( 0.0f, 360.0f ) : 0.0f;
			p.angularVelocity = angularVelocity + Range( -1.0f, 1.0f ) * rndAngularVelocity;
			Add( p );
		}

		void Add( Particle _p )
		{
			if ( _p.energy > 0.0f )
			{
				m_particles.Add( _p );
				m_hadParticles = true;
			}
		}

		internal static void TickAll( float _dt )
		{
			foreach ( ParticleEmitter e in s_all.ToArray() )
			{
				if ( !e.m_destroyed && e.gameObject.activeInHierarchy )
				{
					e.Tick( _dt );
				}
			}
		}

		// Ages and moves the particles, then emits this frame's share of the emission rate.
		void Tick( float _dt )
		{
			ParticleAnimator animator = GetComponent<ParticleAnimator>();
			for ( int i = m_particles.Count - 1; i >= 0; --i )
			{
				Particle p = m_particles[i];
				p.energy -= _dt;
				if ( p.energy <= 0.0f )
				{
					m_particles.RemoveAt( i );
					continue;
				}
				if ( animator != null )
				{
					animator.Animate( ref p, _dt );
				}
				p.position += p.velocity * _dt;
				p.rotation += p.angularVelocity * _dt;
				m_particles[i] = p;
			}
			if ( enabled && emit )
			{
				m_emitAccumulator += _dt * Range( minEmission, maxEmission );
				int count = (int)m_emitAccumulator;
				m_emitAccumulator -= count;
				Emit( count );
			}
			else
			{
				m_emitAccumulator = 0.0f;
			}
			if ( animator != null && animator.autodestruct && m_hadParticles && m_particles.Count == 0 )
			{
				Destroy( gameObject );
			}
		}

		internal Bounds ParticleBounds()
		{
			Matrix4x4 toWorld = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
			if ( m_particles.Count == 0 )
			{
				return new Bounds( transform.position, Vector3.zero );
			}
			Bounds b = new Bounds( toWorld.MultiplyPoint( m_particles[0].position ), Vector3.zero );
			float size = 0.0f;
			foreach ( Particle p in m_particles )
			{
				b.Encapsulate( toWorld.MultiplyPoint( p.position ) );
				size = Math.Max( size, p.size );
			}
			b.size += new Vector3( size, size, size );
			return b;
		}
	}

	public sealed class ParticleAnimator : Component
	{
		public bool doesAnimateColor { get; set; } = true;
		public Color[] colorAnimation { get; set; } = { Color.white, Color.white, Color.white, Color.white, Color.white };
		public Vector3 worldRotationAxis { get; set; }
		public Vector3 localRotationAxis { get; set; }
		public float sizeGrow { get; set; }
		public Vector3 rndForce { get; set; }
		public Vector3 force { get; set; }
		public float damping { get; set; } = 1.0f;
		public bool autodestruct { get; set; }

		/// <summary>
		/// Only the colour ramp, force, damping and sizeGrow are applied. rndForce,
		/// worldRotationAxis and localRotationAxis are stored but never used, whereas the engine
		/// pushes each particle by a random force within rndForce and turns the particles about
		/// those axes.
		/// </summary>
		internal void Animate( ref Particle _p, float _dt )
		{
			if ( doesAnimateColor && colorAnimation != null && colorAnimation.Length > 0 )
			{
				float t = Mathf.Clamp01( 1.0f - _p.energy / Math.Max( _p.startEnergy, 1e-6f ) ) * ( colorAnimation.Length - 1 );
				int i = Math.Min( (int)t, colorAnimation.Length - 1 );
				int j = Math.Min( i + 1, colorAnimation.Length - 1 );
				_p.color = Color.Lerp( colorAnimation[i], colorAnimation[j], t - i );
			}
			_p.velocity = ( _p.velocity + force * _dt ) * Mathf.Pow( damping, _dt );
			_p.size *= Mathf.Pow( 1.0f + sizeGrow, _dt );
		}
	}

	public sealed class ParticleRenderer : Renderer
	{
		public ParticleRenderMode particleRenderMode { get; set; } = ParticleRenderMode.Billboard;
		public float lengthScale { get; set; } = 2.0f;
		public float velocityScale { get; set; }
		public float cameraVelocityScale { get; set; }
		public float maxParticleSize { get; set; } = 0.25f;
		public int uvAnimationXTile { get; set; } = 1;
		public int uvAnimationYTile { get; set; } = 1;
		public float uvAnimationCycles { get; set; } = 1.0f;

		internal override Bounds GetWorldBounds()
		{
			ParticleEmitter emitter = GetComponent<ParticleEmitter>();
			return emitter == null ? base.GetWorldBounds() : emitter.ParticleBounds();
		}
	}
}

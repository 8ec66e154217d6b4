// Stand-in for the game engine's (Shuriken) ParticleSystem (UnityEngine): plays for its duration
// (or loops), emits at its rate, ages its particles by their lifetime; Play/Stop/Pause/Clear act on
// its child systems too, as the engine does. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public float size { get; set; }
			public float rotation { get; set; }
			public float angularVelocity { get; set; }
			public Color32 color { get; set; }
		}

		internal static readonly List<ParticleSystem> s_all = new List<ParticleSystem>();

		List<Particle> m_particles = new List<Particle>();
		bool m_playing;
		bool m_paused;
		float m_time;
		float m_emitAccumulator;

		internal override void OnEngineAwake()
		{
			s_all.Add( this );
			m_particles.Clear();
			m_playing = false;
			m_paused = false;
			m_time = 0.0f;
			if ( playOnAwake )
			{
				Play( false );
			}
		}

		internal override void OnEngineDestroy()
		{
			s_all.Remove( this );
		}

		public float duration { get; set; } = 5.0f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5.0f;
		public float startSpeed { get; set; } = 5.0f;
		public float startSize { get; set; } = 1.0f;
		public float startRotation { get; set; }
		public Color startColor { get; set; } = Color.white;
		public float gravityModifier { get; set; }
		public float emissionRate { get; set; } = 10.0f;
		public bool enableEmission { get; set; } = true;
		public int maxParticles { get; set; } = 1000;
		public float playbackSpeed { get; set; } = 1.0f;
		public float time { get { return m_time; } set { m_time = value; } }
		/// <summary>
		/// randomSeed is stored only. Emission here draws from the legacy emitters' shared
		/// generator, so setting a seed repeats nothing, while the engine derives the system's
		/// random values from its seed.
		/// </summary>
		public int randomSeed { get; set; }

		public int particleCount
		{
			get { return m_particles.Count; }
		}

		public bool isPlaying
		{
			get { return m_playing && !m_paused; }
		}

		public bool isPaused
		{
			get { return m_paused; }
		}

		public bool isStopped
		{
			get { return !m_playing && !m_paused; }
		}

		public bool IsAlive()
		{
			return IsAlive( true );
		}

		public bool IsAlive( bool _withChildren )
		{
			foreach ( ParticleSystem ps in Systems( _withChildren ) )
			{
				if ( ps.m_playing || ps.m_particles.Count > 0 )
				{
					return true;
				}
			}
			return false;
		}

		IEnumerable<ParticleSystem> Systems( bool _withChildren )
		{
			return _withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}

		public void Play()
		{
			Play( true );
		}

		public void Play( bool _withChildren )
		{
			foreach ( ParticleSystem ps in Systems( _withChildren ) )
			{
				if ( !ps.m_playing || ps.m_paused )
				{
					if ( !ps.m_paused )
					{
						ps.m_time = 0.0f;
						ps.m_emitAccumulator = 0.0f;
					}
					ps.m_playing = true;
					ps.m_paused = false;
				}
			}
		}

		// Stops emitting; the particles alive live out their lifetime.
		public void Stop()
		{
			Stop( true );
		}

		public void Stop( bool _withChildren )
		{
			foreach ( ParticleSystem ps in Systems( _withChildren ) )
			{
				ps.m_playing = false;
				ps.m_paused = false;
			}
		}

		public void Pause()
		{
			Pause( true );
		}

		public void Pause( bool _withChildren )
		{
			foreach ( ParticleSystem ps in Systems( _withChildren ) )
			{
				ps.m_paused = true;
			}
		}

		public void Clear()
		{
			Clear( true );
		}

		public void Clear( bool _withChildren )
		{
			foreach ( ParticleSystem ps in Systems( _withChildren ) )
			{
				ps.m_particles.Clear();
			}
		}

		public void Emit( int _count )
		{
			System.Random random = ParticleEmitter.s_random;
			for ( int i = 0; i < _count; ++i )
			{
				// Out along a random direction of the unit sphere, as the default (sphere) shape emits.
				Vector3 dir = new Vector3( (float)random.NextDouble() * 2.0f - 1.0f, (float)random.NextDouble() * 2.0f - 1.0f, (float)random.NextDouble() * 2.0f - 1.0f ).normalized;
				// Particles start at the transform's world position and then move on their own, as
				// in the engine's world simulation space. The engine's default, local space, would
				// carry them along when the object moves; here they stay behind.
				Emit( transform.position, transform.rotation * dir * startSpeed, startSize, startLifetime, startColor );
			}
		}

		public void Emit( Vector3 _position, Vector3 _velocity, float _size, float _lifetime, Color32 _color )
		{
			if ( m_particles.Count >= maxParticles || _lifetime <= 0.0f )
			{
				return;
			}
			Particle p = new Particle();
			p.position = _position;
			p.velocity = _velocity;
			p.size = _size;
			p.lifetime = _lifetime;
			p.startLifetime = _lifetime;
			p.rotation = startRotation;
			p.color = _color;
			m_particles.Add( p );
		}

		public int GetParticles( Particle[] _particles )
		{
			int n = Math.Min( _particles.Length, m_particles.Count );
			m_particles.CopyTo( 0, _particles, 0, n );
			return n;
		}

		public void SetParticles( Particle[] _particles, int _size )
		{
			m_particles = new List<Particle>( _particles );
			m_particles.RemoveRange( Math.Min( _size, m_particles.Count ), m_particles.Count - Math.Min( _size, m_particles.Count ) );
			m_particles.RemoveAll( p => p.lifetime <= 0.0f );
		}

		internal static void TickAll( float _dt )
		{
			foreach ( ParticleSystem ps in s_all.ToArray() )
			{
				if ( !ps.m_destroyed && ps.gameObject.activeInHierarchy && !ps.m_paused )
				{
					ps.Tick( _dt * ps.playbackSpeed );
				}
			}
		}

		void Tick( float _dt )
		{
			Vector3 gravity = Physics.gravity * gravityModifier;
			for ( int i = m_particles.Count - 1; i >= 0; --i )
			{
				Particle p = m_particles[i];
				p.lifetime -= _dt;
				if ( p.lifetime <= 0.0f )
				{
					m_particles.RemoveAt( i );
					continue;
				}
				p.velocity += gravity * _dt;
				p.position += p.velocity * _dt;
				p.rotation += p.angularVelocity * _dt;
				m_particles[i] = p;
			}
			if ( !m_playing )
			{
				return;
			}
			float before = m_time;
			m_time += _dt;
			float emitting = Math.Max( 0.0f, ( loop ? m_time : Math.Min( m_time, startDelay + duration ) ) - Math.Max( before, startDelay ) );
			if ( enableEmission && emitting > 0.0f )
			{
				m_emitAccumulator += emitting * emissionRate;
				int count = (int)m_emitAccumulator;
				m_emitAccumulator -= count;
				Emit( count );
			}
			if ( loop && duration > 0.0f && m_time >= startDelay + duration )
			{
				m_time -= duration;
			}
			// A system that played once stops when its last particle dies.
			if ( !loop && m_time >= startDelay + duration && m_particles.Count == 0 )
			{
				m_playing = false;
			}
		}
	}
}

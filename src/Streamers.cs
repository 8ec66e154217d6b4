/*
 * Emits a burst of coloured ribbons from the object's starting position, steps them as chains of
 * particles at a fixed rate, and draws them as one quad-strip mesh through the Bypass renderer.
 * Start builds each ribbon's colour, spin and launch velocity, fills both particle buffers, and
 * lays out the fixed UVs, colours and triangle indices. Each LateUpdate picks a camera, runs at
 * most two steps, and builds vertices by blending the previous and current buffers by the leftover
 * fraction of a step.
 */
using System.Runtime.InteropServices;
using UnityEngine;

[AddComponentMenu( "Graphics/Streamers" )]
public class Streamers : MonoBehaviour
{
	Camera			m_streamerCamera;
	Camera			m_camera;
	BypassRenderer	m_renderer;
	BypassMaterial	m_material;
	BypassMesh		m_mesh;
	uint			m_numIndices;

	StreamerStructs.Streamer[]			m_streamers;
	StreamerStructs.StreamerParticle[] 	m_particles;
	StreamerStructs.StreamerParticle[] 	m_particlesOld;
	Vector3[] 							m_vertices;
	Vector3[] 							m_normals;

	/// <summary>
	/// Replaced in Start by 1 / m_updateRate; m_timeLeft accumulates frame time and m_renderLerp is
	/// the leftover fraction of a step used to blend buffers.
	/// </summary>
	float m_fixedTimeStep				= 1.0f / 30.0f;	
	float	m_timeLeft;
	float	m_renderLerp;

	public int		m_numStreamers				= 16;
	public int		m_numParticlesPerStreamer	= 16;

	public float	m_segmentDistance			= 2.0f;
	public float	m_streamerWidth				= 2.0f;

	public float	m_updateRate				= 30.0f;

	public Vector3	m_velocityRandomEllipse		= Vector3.zero;		// compute a random velocity per streamer
	public float	m_velocityYAdd				= 20.0f;
	public bool		m_absVelZ					= false;
	public float	m_particleVelocityDistributionPower = 2.0f;

	public float	m_spinRate					= 360.0f;			// deg / sec
	public float	m_spinRandom				= 0.0f;				// deg / sec

	public float	m_constraintScale			= 1.0f;
	public float	m_normalLerp				= 0.15f;
	public bool		m_incompressibleConstraint  = false;

	public Color[]	m_streamerColours;

	public float	m_gravity					= -30.0f;
	public float	m_tailGravityScale			= 1.0f;

	public Vector3	m_wind						= Vector3.zero;

	public float	m_renderNormalBend			= 0.5f;

	public bool		m_renderInGUI				= true;

	[DllImport( "GrappleRacerNative" )]
	static extern void Streamers_UpdateParticles( out StreamerStructs.StreamerParticle o_particles,
		ref StreamerStructs.StreamerParticle particles,
		ref StreamerStructs.Streamer streamers,
		ref StreamerStructs.UpdateParticlesParams p );

	[DllImport( "GrappleRacerNative" )]
	static extern void Streamers_BuildVertices( out Vector3 o_vertices,
 		out Vector3 o_normals,
		ref StreamerStructs.StreamerParticle particles,
		ref StreamerStructs.StreamerParticle particlesOld,
		ref StreamerStructs.BuildVerticesParams p );

	void	Start()
	{
		GameObject streamerCamera = GameObject.Find( "Streamer Camera" );
		if ( streamerCamera == null )
		{
			streamerCamera = new GameObject( "Streamer Camera" );
			streamerCamera.AddComponent< Camera >();
		}

		m_streamerCamera = streamerCamera.GetComponent< Camera >();

		Renderer renderer = GetComponent< Renderer >();
		if ( renderer != null )
		{	
			Material material = renderer.sharedMaterial;
			m_material = (material) ? new BypassMaterial( material ) : null;
		}

		// Particles start at the object's position, and the object itself is then reset to the
		// origin with no rotation.
		Vector3 initialPosition = transform.position;
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		
		m_fixedTimeStep	= 1.0f / m_updateRate;

		m_streamers			= new StreamerStructs.Streamer[ m_numStreamers ];
		m_particles			= new StreamerStructs.StreamerParticle[ m_numStreamers * m_numParticlesPerStreamer ];
		m_particlesOld		= new StreamerStructs.StreamerParticle[ m_numStreamers * m_numParticlesPerStreamer ];

		for ( int i = 0; i < m_streamers.Length; ++i )
		{
			bool pickedAColour = false;
			if ( m_streamerColours != null && m_streamerColours.Length > 0 )
			{
				m_streamers[i].m_colour = m_streamerColours[ Random.Range( 0, m_streamerColours.Length ) ];
				pickedAColour = true;
			}

			if ( !pickedAColour )
			{
				// Fallback colour whose channels sum to 2: red 0.4 leaves 1.6, a random 0.5 gives
				// green 0.8, and blue takes the remaining 0.8.
				float bucketRemainder = 2.0f;
				float red = Random.value;
				bucketRemainder -= red;
				float green = Random.value * bucketRemainder;
				bucketRemainder -= green;
				float blue = bucketRemainder;
				m_streamers[i].m_colour = new Color( red, green, blue, 1.0f );
			}

			// Spin rate
			{
				m_streamers[i].m_spinRate = m_spinRate;
				// The spread is centred: a spin random of 90 varies the rate by up to 45 deg/sec
				// either way.
				m_streamers[i].m_spinRate += ( Random.value - 0.5f ) * m_spinRandom;
			}

			// Compute random velocity
			Vector3 velocity = Vector3.zero;
			{
				// Stratify x across streamers: with 16 streamers, streamer 0 draws from [0, 1/16),
				// which the next line maps to [-1, -0.875), so launch directions fan out evenly.
				float lowerBound = (float)i / (float)m_streamers.Length;
				float upperBound = (float)( i + 1 ) / (float)m_streamers.Length;

				velocity.x	= Random.value * ( upperBound - lowerBound ) + lowerBound;
				velocity.x = velocity.x * 2.0f - 1.0f;
				
				bool pickedVelocity = false;
				int attempts = 6;
				do
				{
					// Choosing y and z inside a circle of radius sqrt(1 - x squared) keeps the
					// direction within the unit sphere; after six misses the last draw is kept
					// even if it fails the check.
					float currentRadius = Mathf.Sqrt( Mathf.Max( 1.0f - ( velocity.x * velocity.x ), 0.000001f ) );
					
					Vector2 random = Random.insideUnitCircle * currentRadius;
					velocity.y = random.x;
					velocity.z = random.y;

					// Make sure it's not pointing straight up or down
					Vector2 checkDir = new Vector2( velocity.x, velocity.z );
					if ( checkDir.magnitude > 0.05f )
					{
						pickedVelocity = true;
					}

					attempts--;
				}
				while ( !pickedVelocity && attempts > 0 );

				if ( m_absVelZ )
				{
					velocity.z = -Mathf.Abs( velocity.z );
				}

				// Scaling by the ellipse comes after the direction is picked; with the default
				// zero ellipse every streamer starts at (0, m_velocityYAdd, 0).
				velocity.x *= m_velocityRandomEllipse.x;
				velocity.y *= m_velocityRandomEllipse.y;
				velocity.z *= m_velocityRandomEllipse.z;
				velocity.y += m_velocityYAdd;
			}

			// Compute initial normal and tangent
			Vector3 normalUp;
			Vector3 normalRight;
			Vector3 normal;
			{
				normalUp	= Vector3.Cross( velocity.normalized, Vector3.right ).normalized;
				normalRight = Vector3.Cross( normalUp, velocity.normalized ).normalized;

				Vector2 randomNormal	= Random.insideUnitCircle.normalized;
				normal					= normalUp * randomNormal.x + normalRight * randomNormal.y;
			}

			// The spatial streamer
			{
				int particleIndex = i * m_numParticlesPerStreamer;
				for ( int j = 0; j != m_numParticlesPerStreamer; ++j )
				{
					float t = (float)j / (float)( m_numParticlesPerStreamer - 1 );

					m_particles[particleIndex].m_pos		= initialPosition;
					// Velocity fades along the ribbon as (1 - t)^power: with 16 particles and
					// power 2, particle 8 has t = 8/15 and keeps about 0.22 of the launch
					// velocity, and the tail starts at rest.
					m_particles[particleIndex].m_vel		= velocity * Mathf.Pow( 1.0f - t, m_particleVelocityDistributionPower );
					m_particles[particleIndex].m_normal		= normal;
					m_particles[particleIndex].m_tangent	= Vector3.zero;

					// Both buffers start equal so the first blended frame has no jump.
					m_particlesOld[particleIndex] = m_particles[particleIndex];
					++particleIndex;
				}
			}
		}

		// Build indices
		uint numQuadsPerStreamer		= (uint)( m_numParticlesPerStreamer - 1 );
		// The vertex count for all streamers: two per particle.
		uint numVertices				= (uint)( m_numStreamers * m_numParticlesPerStreamer * 2 );
		uint numQuads					= (uint)m_numStreamers * numQuadsPerStreamer;
		
		// Two triangles per quad; the defaults give 16 x 15 = 240 quads, 1440 indices and 512
		// vertices. Indices are ushort, so the vertex total must stay within 65536.
		m_numIndices = numQuads * 6;

		m_mesh		= new BypassMesh();
		m_vertices	= new Vector3[ numVertices ];
		m_normals	= new Vector3[ numVertices ];

		Vector2[] uv = new Vector2[ numVertices ];
		
		uint uvIndex = 0;
		for ( int i = 0; i < m_streamers.Length; ++i )
		{
			for ( int j = 0; j < m_numParticlesPerStreamer; ++j )
			{
				float t = (float)j / (float)( m_numParticlesPerStreamer - 1 );
						
				uv[ uvIndex ].x		= 0.0f;
				uv[ uvIndex ].y		= t;
				++uvIndex;

				uv[ uvIndex ].x		= 1.0f;
				uv[ uvIndex ].y		= t;
				++uvIndex;
			}
		}

		m_mesh.uv = uv;

		ColourRGBA32[] colours = new ColourRGBA32[ numVertices ];

		uvIndex = 0;
		for ( int i = 0; i < m_streamers.Length; ++i )
		{			
			ColourRGBA32 vertexColour = (ColourRGBA32)m_streamers[i].m_colour;
			for ( int j = 0; j < m_numParticlesPerStreamer; ++j )
			{
				colours[ uvIndex ]			= vertexColour;
				colours[ uvIndex + 1 ]		= vertexColour;

				uvIndex += 2;
			}
		}

		m_mesh.colors32 = colours;

		ushort[] indices = new ushort[ m_numIndices ];
		int indexCounter = 0;
		int vertexCounter = 0;
		for ( int i = 0; i < m_numStreamers; ++i )
		{
			for ( uint j = 0; j != numQuadsPerStreamer; ++j )
			{
				// Each particle owns two vertices, left then right; a quad joins pair v, v+1 to
				// the next pair v+2, v+3 with the winding shown.
				indices[ indexCounter ]		= (ushort)vertexCounter;
				indexCounter++;
				indices[ indexCounter ]		= (ushort)( vertexCounter + 2 );
				indexCounter++;
				indices[ indexCounter ] 	= (ushort)( vertexCounter + 1 );
				indexCounter++;
				indices[ indexCounter ]		= (ushort)( vertexCounter + 1 );
				indexCounter++;
				indices[ indexCounter ]		= (ushort)( vertexCounter + 2 );
				indexCounter++;
				indices[ indexCounter ] 	= (ushort)( vertexCounter + 3 );
				indexCounter++;

				vertexCounter += 2;
			}
			// Skip the last pair of this streamer so no quad bridges to the next one.
			vertexCounter += 2;
		}

		m_mesh.triangles = indices;
	}

	void	LateUpdate()
	{
		Camera camera = null;
		
		if ( m_renderInGUI )
		{
			// Diverts the rendering into our custom camera
			if ( UIManager.Exists() && UIManager.instance.uiCameras.Length > 0 && m_streamerCamera )
			{
				// The copy matches the first UI camera, culling mask 0 keeps it from rendering
				// scene layers, and lowering depth after each copy puts it one below that UI
				// camera.
				m_streamerCamera.CopyFrom( UIManager.instance.uiCameras[0].camera );
				m_streamerCamera.cullingMask = 0;
				m_streamerCamera.depth--;

				camera = m_streamerCamera;
			}
		}
		else
		{
			camera = Camera.main;
			if ( camera == null && Camera.allCameras != null )
			{
				camera = ( Camera.allCameras.Length > 0 ) ? Camera.allCameras[0] : null;
			}
		}

		if ( camera != m_camera )
		{
			m_camera	= camera;
			m_renderer	= BypassRenderer.Get( m_camera );
		}

		if ( m_material != null && m_camera != null )
		{
			float deltaTime = Time.deltaTime;
			m_timeLeft += deltaTime;
			int iterationCount = 0;
			// At most two fixed steps per frame; further whole steps are dropped below. With a
			// step of 1/30 and a frame of 0.12, two steps leave 0.0533, one more step is dropped,
			// and 0.02 remains, giving a blend of 0.6.
			while( m_timeLeft >= m_fixedTimeStep && iterationCount < 2 )
			{
				LateUpdate_UpdateParticles();
				m_timeLeft -= m_fixedTimeStep;
				iterationCount++;
			}

			if ( m_timeLeft >= m_fixedTimeStep )
			{
				int numSkippedSteps = Mathf.FloorToInt( m_timeLeft / m_fixedTimeStep );
				m_timeLeft -= ( numSkippedSteps * m_fixedTimeStep );
			}

			m_renderLerp = m_timeLeft / m_fixedTimeStep;

			if ( m_streamers.Length > 0 )
			{
				LateUpdate_BuildVertices();
				m_mesh.vertices = m_vertices;
				m_mesh.normals = m_normals;

				m_renderer.DrawRange( m_mesh, m_material, 0, m_numIndices );
			}
		}
	}

	void	LateUpdate_UpdateParticles()
	{
		float deltaTime = m_fixedTimeStep;

		Vector3 gravityForces		= new Vector3( 0.0f, m_gravity * deltaTime, 0.0f );
		Vector3 tailGravityForces	= gravityForces * m_tailGravityScale;

		Vector3 wind				= m_wind * deltaTime;
		Vector3 windNormalized		= m_wind.normalized;

		float invDeltaTime				= 1.0f / deltaTime;
		// Results go into the older buffer while the current one is only read, so each particle is
		// computed from one consistent state.
		StreamerStructs.StreamerParticle[] old	= m_particlesOld;
		
		float normalLerp				= m_normalLerp;

		{
			for ( int i = 0; i < m_streamers.Length; ++i )
			{
				float spinRate			= m_streamers[i].m_spinRate;
				spinRate *= deltaTime;

				int particleIndex = m_numParticlesPerStreamer * i;

				// Update head particle
				{
					Vector3 normal		= m_particles[particleIndex].m_normal;
					
					// Wind grows with how squarely the ribbon faces it, from none when edge-on to
					// full when the normal lines up with the wind.
					Vector3 headWind	= wind * Mathf.Abs( Vector3.Dot( normal, windNormalized ) );
					
					Vector3 headVelocity = m_particles[particleIndex].m_vel + headWind + gravityForces;

					Vector3 headPos		= m_particles[particleIndex].m_pos + headVelocity * deltaTime;
					
					Vector3 headVelDir	= headVelocity.normalized;
					// Spin turns the normal about the direction of travel by spinRate times the
					// step, in degrees; removing the velocity component and renormalising keeps it
					// at right angles to the motion.
					Quaternion spinQ	= Quaternion.AngleAxis( spinRate, headVelDir );
					
					normal				= spinQ * normal;
					normal				= normal - ( Vector3.Dot( normal, headVelDir ) * headVelDir ); // project onto plane defined by velocity
					normal.Normalize();

					old[particleIndex].m_vel		= headVelocity;
					old[particleIndex].m_pos		= headPos;
					old[particleIndex].m_normal		= normal;
					old[particleIndex].m_tangent	= Vector3.Cross( normal, headVelDir );
					particleIndex++;
				}

				// Update the rest
				float segmentDistance = m_segmentDistance;
				for ( int j = 1; j < m_numParticlesPerStreamer; ++j )
				{
					Vector3 normal				= m_particles[particleIndex].m_normal;
					
					Vector3 tailWind			= wind * Mathf.Abs( Vector3.Dot( normal, windNormalized ) );
					
					Vector3 tailVelocity		= m_particles[particleIndex].m_vel + tailWind + tailGravityForces;

					Vector3 tailPos				= m_particles[particleIndex].m_pos + tailVelocity * deltaTime;

					// Keep particles pack into the segment distance
					Vector3 moveVector			= tailPos - old[particleIndex-1].m_pos;
					// The distance is to the predecessor's new position, already written this
					// step, so corrections run head to tail in one pass.
					float currentSegment		= moveVector.magnitude;
					if ( currentSegment > segmentDistance || m_incompressibleConstraint )
					{
						Vector3 newTailPos = tailPos;
						
						// Pull back by the excess: with a segment distance of 2, a gap of 3 and
						// scale 1, the particle moves 1 unit toward its predecessor and its
						// velocity becomes that shift times 30 steps a second. When
						// incompressible, a short gap gives a negative excess and pushes outward.
						tailPos -= moveVector * ( ( currentSegment - segmentDistance ) / currentSegment ) * m_constraintScale;

						Vector3 deltaTailPos = ( tailPos - newTailPos );
						tailVelocity = deltaTailPos * invDeltaTime;
					}
					
					// Blending toward the predecessor's normal lets twist from the head travel
					// down the ribbon.
					normal = Vector3.Lerp( normal, old[particleIndex-1].m_normal, normalLerp );

					Vector3 tailVelocityDir = tailVelocity.normalized;
					normal = normal - ( Vector3.Dot( normal, tailVelocityDir ) * tailVelocityDir ); // project onto plane defined by velocity
					normal.Normalize();

					old[particleIndex].m_vel		= tailVelocity;
					old[particleIndex].m_pos		= tailPos;
					old[particleIndex].m_normal		= normal;
					old[particleIndex].m_tangent	= Vector3.Cross( normal, tailVelocityDir );

					particleIndex++;
				}
			}
		}

		// Swap buffers
		StreamerStructs.StreamerParticle[] tmp = m_particlesOld;
		// After the swap m_particles holds the new state and m_particlesOld the previous one, as
		// LateUpdate_BuildVertices expects.
		m_particlesOld = m_particles;
		m_particles = tmp;
	}

	void	LateUpdate_BuildVertices()
	{
		float halfWidth = m_streamerWidth * 0.5f;

		// Compute vertices
		{
			int vertexCounter = 0;
			for ( int i = 0; i < m_particles.Length; ++i )
			{
				Vector3 pos = Vector3.Lerp( m_particlesOld[i].m_pos, m_particles[i].m_pos, m_renderLerp );
				Vector3 normal = Vector3.Lerp( m_particlesOld[i].m_normal, m_particles[i].m_normal, m_renderLerp );
				Vector3 tangent = Vector3.Lerp( m_particlesOld[i].m_tangent, m_particles[i].m_tangent, m_renderLerp );
				
				Vector3 tangentBased	= tangent * halfWidth;

				// The left and right vertices sit half the width either side along the tangent,
				// matching the pair order used by the indices.
				m_vertices[vertexCounter]			= pos - tangentBased;
				m_vertices[vertexCounter + 1]		= pos + tangentBased;

				tangent *= m_renderNormalBend;

				m_normals[vertexCounter]			= normal - tangent;
				m_normals[vertexCounter + 1]		= normal + tangent;

				vertexCounter += 2;
			}
		}
	}
}

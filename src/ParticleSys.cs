/*
 * Runs a CPU particle simulation whose settings come from the legacy ParticleEmitter,
 * ParticleAnimator and ParticleRenderer, found either on this object or on a referenced prefab,
 * and draws the particles as one quad mesh. Start sizes fixed buffers for the whole capacity: one
 * particle slot, four vertices and six indices per particle. Each LateUpdate picks a camera, emits
 * on a timer, ages and moves particles, then rebuilds vertex positions and, when needed, UV frames
 * and animated colours. Dead particles are removed by moving the last live particle into their
 * slot, so live particles always fill slots 0 to m_numParticles-1 and only that leading range of
 * indices is drawn. ParticleUtils holds helpers that feed randomised particles straight into a
 * legacy ParticleEmitter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;


[AddComponentMenu("Graphics/Particle System")]
public class ParticleSys : MonoBehaviour
{
	[DllImport("GrappleRacerNative")]
	private static extern void ParticleSys_BuildVertices_Billboard(out Vector3 o_vertices, ref ParticleSysParticle particles, uint numParticles, ref Vector3 cameraRight, ref Vector3 cameraUp);
	[DllImport("GrappleRacerNative")]
	private static extern void ParticleSys_BuildVertices_Stretch(out Vector3 o_vertices, ref ParticleSysParticle particles, uint numParticles, ref Vector3 cameraForward, ref float velocityScale, ref float lengthScale);
	[DllImport("GrappleRacerNative")]
	private static extern void ParticleSys_BuildColours(out Color o_colours, ref ParticleSysParticle _particles, uint _numParticles, ref Color _colourAnimation);
	[DllImport("GrappleRacerNative")]
	private static extern uint ParticleSys_UpdateParticles(ref ParticleSysParticle _particles, uint numParticles, float timeStep, float velScale, float sizeScale);

	//--------------------------------
	// PUBLIC VARIABLES
	//--------------------------------

	public GameObject m_unityParticlePrefab;
	/// <summary>
	/// Buffer capacity; when zero or less, Start derives it as ceil(maxEnergy * maxEmission) + 1,
	/// e.g. maxEnergy 2 and maxEmission 10.5 give 22.
	/// </summary>
	public int m_maxParticles;
	/// <summary>
	/// When true, the colour passed to Emit is stored on the particle and multiplied into the
	/// animated colour; when false the particle stores white.
	/// </summary>
	public bool m_combineColours;
	public OverrideRenderMode m_overrideRenderMode;
	/// <summary>
	/// Base spin in degrees per second for timer-emitted particles, before the emitter's random
	/// angular velocity is added.
	/// </summary>
	public float m_angularVelocity;
	/// <summary>
	/// Per-axis radii that scale a random point in the unit sphere around the transform, giving an
	/// ellipsoidal spawn volume.
	/// </summary>
	public Vector3 m_ellipsoid;

	//--------------------------------
	// ENUMERATIONS
	//--------------------------------

	public enum OverrideRenderMode
	{
		NoOverride			= 0,
		/// <summary>
		/// The value 100 lies apart from the ParticleRenderMode values, because both kinds of mode
		/// are compared as one integer in LateUpdate_BuildVertices.
		/// </summary>
		SolidStretch		= 100
	}

	//--------------------------------
	// PRIVATE VARIABLES
	//--------------------------------
	
	private BypassRenderer m_renderer;
	private BypassMaterial m_material;
	private BypassMesh m_mesh;
	/// <summary>
	/// Copy of the capacity that Emit compares against to reject particles when the buffer is full.
	/// </summary>
	private int m_maxParticlesCheck;
	/// <summary>
	/// Slot i owns vertices 4i to 4i+3 and indices 6i to 6i+5.
	/// </summary>
	private ParticleSysParticle[] m_particles;
	private int m_numParticles;
	private bool m_maintainIds;
	/// <summary>
	/// Maps each id returned by Emit to the particle's current slot; entries are repointed when
	/// compaction moves a particle.
	/// </summary>
	private Dictionary<int, int> m_idToIndexMap;
	/// <summary>
	/// Increments on every emit, so ids are not handed out twice.
	/// </summary>
	private int m_nextId;

	private ParticleEmitter m_particleEmitter;
	private ParticleAnimator m_particleAnimator;
	private ParticleRenderer m_particleRenderer;
	private Rigidbody m_rigidbody;

	private bool m_animateColour;
	/// <summary>
	/// Five colour keys; LateUpdate_BuildColours reads indices 0 to 4.
	/// </summary>
	private Color[] m_colourAnimation;

	private float m_emitTime;
	private Camera m_camera;

	/// <summary>
	/// Dirty flag, so the colour array is uploaded to the mesh only on frames where it changed.
	/// </summary>
	private bool m_coloursUpdated;
	private Vector3[] m_vertices;
	private Vector2[] m_texCoords;
	private Color[] m_colours;

	/// <summary>
	/// Defaults describe a single frame covering the whole texture, which keeps the fixed UVs
	/// written in Start.
	/// </summary>
	private int m_numFramesX = 1;
	private int m_numFrames = 1;
	private float m_frameScale = 1;
	private float m_numFramesXRecip = 1;
	private float m_numFramesYRecip = 1;


	void Start()
	{
		// particle components can be in a prefab referenced by this
		if (m_unityParticlePrefab != null)
		{
			// On the prefab path the components only supply settings and are left enabled.
			m_particleEmitter = m_unityParticlePrefab.GetComponent<ParticleEmitter>();
			m_particleAnimator = m_unityParticlePrefab.GetComponent<ParticleAnimator>();
			m_particleRenderer = m_unityParticlePrefab.GetComponent<ParticleRenderer>();
		}
		else
		{
			m_particleEmitter = GetComponent<ParticleEmitter>();
			m_particleAnimator = GetComponent<ParticleAnimator>();
			m_particleRenderer = GetComponent<ParticleRenderer>();

			if (m_particleEmitter != null)
			{
				// Disabled so the legacy system does not emit or draw its own copy of the
				// particles.
				m_particleEmitter.enabled = false;
			}
			if(m_particleRenderer != null)
			{
				m_particleRenderer.enabled = false;
			}
		}

		Transform parent = this.transform; // find parent rigidbody
		// Climbs the parents until one has a rigidbody; that body's velocity is later added to
		// emitted particles.
		m_rigidbody = parent.rigidbody;
		while (m_rigidbody == null && parent.parent != null)
		{
			parent = parent.parent;
			m_rigidbody = parent.rigidbody;
		}
		
		if (m_particleAnimator != null && m_particleAnimator.doesAnimateColor)
		{
			m_animateColour = true;
			m_colourAnimation = m_particleAnimator.colorAnimation;
		}

		if (m_particleRenderer != null)
		{
			m_numFramesX = m_particleRenderer.uvAnimationXTile;
			// Example: X tile 4, Y tile 2, cycles 1 give 8 frames, a frame scale of 8 and
			// reciprocals 0.25 and 0.5.
			m_numFrames = m_particleRenderer.uvAnimationXTile * m_particleRenderer.uvAnimationYTile;			// relies on neither being 0!
			m_frameScale = m_numFrames * m_particleRenderer.uvAnimationCycles;
			m_numFramesXRecip = 1.0f / m_numFramesX;
			m_numFramesYRecip = 1.0f / m_particleRenderer.uvAnimationYTile;
		}


		if (m_particleRenderer != null)
		{
			Material unityMaterial = m_particleRenderer.sharedMaterial;
			// With no shared material m_material stays null and LateUpdate neither simulates nor
			// draws.
			m_material = unityMaterial ? new BypassMaterial(unityMaterial) : null;
		}
		
		if (m_maxParticles <= 0 && m_particleEmitter != null)
		{
			m_maxParticles = Mathf.CeilToInt(m_particleEmitter.maxEnergy * m_particleEmitter.maxEmission) + 1;	// adding one to the max for good measure for the func which checks it
		}
		m_particles = new ParticleSysParticle[m_maxParticles];
		
		if (m_maintainIds)
		{
			// Created only if MaintainIds was already called; Emit and SetParticleData rely on
			// this map whenever ids are maintained.
			m_idToIndexMap = new Dictionary<int, int>();
		}
		
		uint maxParticlesU32 = (uint)m_maxParticles;
		// Indices are stored as ushort, so vertex numbers must stay within 0 to 65535, which
		// allows at most 16384 particles.
		uint numVertices = maxParticlesU32 * 4;

		m_mesh = new BypassMesh();

		m_vertices = new Vector3[numVertices];
		m_texCoords = new Vector2[numVertices];
		m_colours = new Color[numVertices];

		if (m_numFrames == 1)
		{
			uint idx = 0;
			for (int i = 0; i < m_maxParticles; i++)
			{
				// Corners go top-left, top-right, bottom-left, bottom-right, the same order
				// LateUpdate_BuildVertices and LateUpdate_BuildUVs use.
				m_texCoords[idx].x = 0;
				m_texCoords[idx].y = 1;
				++idx;
				m_texCoords[idx].x = 1;
				m_texCoords[idx].y = 1;
				++idx;
				m_texCoords[idx].x = 0;
				m_texCoords[idx].y = 0;
				++idx;
				m_texCoords[idx].x = 1;
				m_texCoords[idx].y = 0;
				++idx;
			}
			m_mesh.uv = m_texCoords;
		}

		// indices are common across all instances
		ushort[] indices = new ushort[(maxParticlesU32) * 6];
		// Each quad becomes triangles (0,1,2) and (2,1,3); particle 2, for example, uses vertices
		// 8 to 11 and gets indices 8,9,10,10,9,11.
		for (uint i = 0; i != maxParticlesU32; ++i)
		{
			indices[i * 6] = (ushort)(i * 4);
			indices[i * 6 + 1] = (ushort)(i * 4 + 1);
			indices[i * 6 + 2] = (ushort)(i * 4 + 2);
			indices[i * 6 + 3] = (ushort)(i * 4 + 2);
			indices[i * 6 + 4] = (ushort)(i * 4 + 1);
			indices[i * 6 + 5] = (ushort)(i * 4 + 3);
		}
		m_mesh.triangles = indices;

		m_maxParticlesCheck = m_maxParticles;		// we check this often

	}

	/// <summary>
	/// Writes the particle into the first free slot, takes angles in degrees, and returns a new id
	/// only when ids are maintained, otherwise -1; a full buffer also returns -1 and drops the
	/// particle.
	/// </summary>
	public int Emit(Vector3 _pos, Vector3 _vel, float _size, float _energy, Color _colour, float _rotation, float _angularVelocity)
	{
		if (m_numParticles >= m_maxParticlesCheck)
		{
			return -1;
		}
		
		int idx = m_numParticles;

		m_particles[idx].m_pos = _pos;
		m_particles[idx].m_vel = _vel;
		m_particles[idx].m_energy = _energy;
		m_particles[idx].m_rotation = _rotation * Mathf.Deg2Rad;
		m_particles[idx].m_angularVelocity = _angularVelocity * Mathf.Deg2Rad;
		m_particles[idx].m_colour = m_combineColours ? _colour : Color.white;
		// The reciprocal lets age be computed as 1 - energy * recip, running from 0 at birth
		// towards 1 at death.
		m_particles[idx].m_startEnergyRecip = 1.0f / _energy;
		m_particles[idx].m_halfSize = _size * 0.5f;
		// Cached cosine and negated sine of the rotation, used to rotate the billboard corners
		// without per-frame trigonometry.
		m_particles[idx].m_rightX = Mathf.Cos(m_particles[idx].m_rotation);
		m_particles[idx].m_rightY = -Mathf.Sin(m_particles[idx].m_rotation);

		if (!m_animateColour)
		{
			// Without animation, each particle's colour is written once into its four vertices
			// here; they follow the particle when it is moved into a dead particle's slot.
			uint vertexIdx = (uint)(idx * 4);
			// Without colour animation these vertex colours are written only here and are moved
			// along with the particle during compaction.
			m_colours[vertexIdx] = _colour;
			++vertexIdx;
			m_colours[vertexIdx] = _colour;
			++vertexIdx;
			m_colours[vertexIdx] = _colour;
			++vertexIdx;
			m_colours[vertexIdx] = _colour;
			m_coloursUpdated = true;
		}
		
		m_numParticles++;
		
		if (m_maintainIds)
		{
			int id = m_nextId;
			m_idToIndexMap.Add(id, idx);
			m_nextId++;
			return id;
		}

		return -1;
	}

	/// <summary>
	/// Moves a live particle by its id and returns false when the id has no entry, as happens once
	/// the particle has died; it requires ids to be maintained.
	/// </summary>
	public bool SetParticleData(int _id, Vector3 _pos)
	{
		int idx = -1;
		if (m_idToIndexMap.TryGetValue(_id, out idx) && idx != -1)
		{
			m_particles[idx].m_pos = _pos;
			return true;
		}

		return false;
	}

	void LateUpdate()
	{
		// Falls back to the first camera in Camera.allCameras when no main camera is available.
		Camera camera = MainCamera.Get;
		if (camera == null)
		{
			Camera[] cameras = Camera.allCameras;
			if (cameras.Length > 0)
			{
				camera = cameras[0];
			}
		}

		// update renderer when the camera changes
		if (camera != m_camera)
		{
			m_camera = camera;
			// The renderer is fetched per camera and refreshed only when the chosen camera
			// changes.
			m_renderer = BypassRendererBase.Get(m_camera);
		}

		// Without a material or camera nothing advances: particles freeze and the emission timer
		// stops.
		if (m_material != null && m_camera != null)
		{
			float timeStep = Time.deltaTime;

			// Order matters: updating compacts the array before vertices, UVs and colours are
			// built from the same leading slots.
			LateUpdate_EmitParticles(timeStep);
			LateUpdate_UpdateParticles(timeStep);
			LateUpdate_BuildVertices();

			if (m_numFrames != 1)
			{
				LateUpdate_BuildUVs();
			}

			if (m_animateColour)
			{
				LateUpdate_BuildColours();
				// Animated colours are rebuilt every frame, so they are always uploaded.
				m_coloursUpdated = true;
			}

			if (m_numParticles > 0)
			{
				m_mesh.vertices = m_vertices;
				if (m_numFrames != 1)
				{
					m_mesh.uv = m_texCoords;
				}

				if (m_coloursUpdated)
				{
					m_mesh.colors = m_colours;
					m_coloursUpdated = false;
				}

				// Vertices beyond the live range keep old data, but only the first m_numParticles
				// * 6 indices are drawn, so they never appear.
				m_renderer.DrawRange(m_mesh, m_material, 0, (uint)(m_numParticles * 6));
			}
		}
	}

	/// <summary>
	/// Counts down a timer and emits once per interval of 1 / average emission rate; with min 8 and
	/// max 12 one particle is due every 0.1 s, so a 0.25 s frame emits 2 or 3 depending on the
	/// leftover time.
	/// </summary>
	void LateUpdate_EmitParticles(float timeStep)
	{
		// emit
		if (m_particleEmitter != null && m_particleEmitter.emit)
		{
			m_emitTime -= timeStep;
			while (m_emitTime <= 0)
			{
				// position
				Vector3 pos = transform.position;
				Vector3 ellipsoid = UnityEngine.Random.insideUnitSphere;
				ellipsoid.x *= m_ellipsoid.x;
				ellipsoid.y *= m_ellipsoid.y;
				ellipsoid.z *= m_ellipsoid.z;
				pos += ellipsoid;

				// calulate velocity
				Vector3 vel = m_particleEmitter.worldVelocity;
				vel += transform.TransformDirection(m_particleEmitter.localVelocity);
				Vector3 rndVel = UnityEngine.Random.insideUnitSphere;
				rndVel.x *= m_particleEmitter.rndVelocity.x;
				rndVel.y *= m_particleEmitter.rndVelocity.y;
				rndVel.z *= m_particleEmitter.rndVelocity.z;
				vel += rndVel;
				if (m_rigidbody != null)
				{
					// m_emitTime is zero or negative here, the time past the due moment, so this
					// moves the spawn back along the body's path and spreads particles emitted in
					// one frame along the distance travelled.
					pos += m_rigidbody.velocity * m_emitTime;
					vel += m_rigidbody.velocity * m_particleEmitter.emitterVelocityScale;
				}

				// additional properties
				float size = UnityEngine.Random.Range(m_particleEmitter.minSize, m_particleEmitter.maxSize);
				float energy = UnityEngine.Random.Range(m_particleEmitter.minEnergy, m_particleEmitter.maxEnergy);
				float rotation = 0;
				if (m_particleEmitter.rndRotation)
				{
					rotation = UnityEngine.Random.Range(0.0f, 360.0f);
				}

				float angularVelocity = m_angularVelocity;
				angularVelocity += UnityEngine.Random.Range(-m_particleEmitter.rndAngularVelocity, m_particleEmitter.rndAngularVelocity);

				// emit particle
				Emit(pos, vel, size, energy, Color.white, rotation, angularVelocity);

				// prepare for next
				m_emitTime += 1.0f / ((m_particleEmitter.minEmission + m_particleEmitter.maxEmission)/2.0f);
			}
		}
	}


	void LateUpdate_UpdateParticles(float timeStep)
	{
		// nothing to do if no particles
		if (m_numParticles == 0)
		{
			return;
		}

		// animation
		float damping = 1.0f;
		float growth = 1.0f;
		if (m_particleAnimator != null)
		{
			// Raising the per-second factors to timeStep keeps them frame-rate independent, e.g.
			// damping 0.5 over a 0.5 s step gives about 0.707.
			damping = Mathf.Pow(m_particleAnimator.damping, timeStep);
			growth = Mathf.Pow(1.0f + m_particleAnimator.sizeGrow, timeStep);
		}
		
		// animate particles
		for (int i = 0; i < m_numParticles; ++i)
		{
			m_particles[i].m_energy -= timeStep;
			if (m_particles[i].m_energy <= 0)
			{
				if (m_maintainIds)
				{
					// A dead particle is replaced by the last live one, including its four vertex
					// colours, and i is decremented so the moved particle is still processed this
					// frame.
					if (i < m_numParticles-1)
					{
						int lastIdx = m_numParticles-1;
						m_particles[i] = m_particles[lastIdx]; // copy data from last particle to this
						Array.Copy(m_colours, lastIdx * 4, m_colours, i * 4, 4); // and its vertex colours
						m_coloursUpdated = true;
						
						// Each dictionary scan breaks right after changing the dictionary, because
						// continuing a foreach over a modified Dictionary throws.
						foreach (KeyValuePair<int, int> idxPair in m_idToIndexMap)
						{
							if (idxPair.Value == i)
							{
								int valueToDelete = idxPair.Key;
								m_idToIndexMap.Remove(valueToDelete); // delete dictionary entry which "deleted" particle maps to
								break;
							}
						}
						
						// The id that pointed at the last slot is repointed to slot i so
						// SetParticleData keeps finding the moved particle.
						foreach (KeyValuePair<int, int> idxPair in m_idToIndexMap)
						{
							if (idxPair.Value == lastIdx)
							{
								int valueForMove = idxPair.Key;
								m_idToIndexMap.Remove(valueForMove); // delete dictionary entry mapping last particle
								m_idToIndexMap.Add(valueForMove, i); // create new dictionary entry mapping moved particle
								break;
							}
						}
						
						// adjust i so that we don't miss particles with higher values
						--i;
					}
					else
					{
						// The dead particle is already the last one, so only its id entry is
						// removed.
						foreach (KeyValuePair<int, int> idxPair in m_idToIndexMap)
						{
							if (idxPair.Value == i)
							{
								int valueToDelete = idxPair.Key;
								m_idToIndexMap.Remove(valueToDelete); // delete dictionary entry which "deleted" particle maps to
								break;
							}
						}
					}
					
					m_numParticles--;
				}
				else
				{
					if (i < m_numParticles-1)
					{
						m_particles[i] = m_particles[m_numParticles - 1]; // copy data from last particle to this
						Array.Copy(m_colours, (m_numParticles - 1) * 4, m_colours, i * 4, 4); // and its vertex colours
						m_coloursUpdated = true;
						--i; // adjust i so that we don't miss particles with higher values
					}
					m_numParticles--;
				}
			}
			else
			{
				m_particles[i].m_vel *= damping;
				m_particles[i].m_pos += m_particles[i].m_vel * timeStep;
				m_particles[i].m_halfSize *= growth;

				// Rotation and the cached cosine and sine are recomputed only for spinning
				// particles.
				if (m_particles[i].m_angularVelocity != 0.0f)
				{
					m_particles[i].m_rotation += m_particles[i].m_angularVelocity * timeStep;
					m_particles[i].m_rightX = Mathf.Cos(m_particles[i].m_rotation);
					m_particles[i].m_rightY = -Mathf.Sin(m_particles[i].m_rotation);
				}
			}
		}
	}
	
	/// <summary>
	/// The mode is chosen by the override first, then the legacy renderer's Stretch or
	/// HorizontalBillboard; every other legacy mode falls back to Billboard (0).
	/// </summary>
	void LateUpdate_BuildVertices()
	{
		int renderMode = 0;
		if (m_overrideRenderMode != OverrideRenderMode.NoOverride)
		{
			renderMode = (int)m_overrideRenderMode;
		}
		else if (m_particleRenderer != null)
		{
			if (m_particleRenderer.particleRenderMode == ParticleRenderMode.Stretch || m_particleRenderer.particleRenderMode == ParticleRenderMode.HorizontalBillboard)
			{
				renderMode = (int)m_particleRenderer.particleRenderMode;
			}
		}

		if (renderMode == (int)ParticleRenderMode.Billboard || renderMode == (int)ParticleRenderMode.HorizontalBillboard)
		{
			bool bHorizontal = (renderMode == (int)ParticleRenderMode.HorizontalBillboard);

			// Horizontal mode keeps the world X and Y axes; other billboards rotate both axes by
			// the camera orientation so quads face the view.
			Vector3 cameraRight = Vector3.right;
			Vector3 cameraUp = Vector3.up;
			if (!bHorizontal)
			{
				Quaternion orientation = m_camera.transform.rotation;
				QuaternionUtils.QuaternionMul(ref cameraRight, ref orientation);
				QuaternionUtils.QuaternionMul(ref cameraUp, ref orientation);
			}

			uint idx = 0;
			for(int i = 0; i < m_numParticles; ++i)
			{
				// Example: rotation 0 and half size 1 give right 1, rightPerp 0, up 0 and upPerp
				// 1, so vertex 0 is pos - cameraRight + cameraUp (top-left) and vertex 3 is pos +
				// cameraRight - cameraUp (bottom-right).
				float right = m_particles[i].m_rightX * m_particles[i].m_halfSize;
				float rightPerp = m_particles[i].m_rightY * m_particles[i].m_halfSize;
				float up = -rightPerp;	// components of rotation matrix are just negated and swapped
				float upPerp = right;
				
				m_vertices[idx+0] = m_particles[i].m_pos + cameraRight * (-right + up) + cameraUp * (-rightPerp + upPerp);
				m_vertices[idx+1] = m_particles[i].m_pos + cameraRight * (right + up) + cameraUp * (rightPerp + upPerp);
				m_vertices[idx+2] = m_particles[i].m_pos + cameraRight * (-right - up) + cameraUp * (-rightPerp - upPerp);
				m_vertices[idx+3] = m_particles[i].m_pos + cameraRight * (right - up) + cameraUp * (rightPerp - upPerp);
				idx += 4;
			}
		}
		else if (renderMode == (int)ParticleRenderMode.Stretch)
		{
			// Stretched quads run along the velocity with half-length speed * velocityScale / 2 +
			// lengthScale * halfSize; speed 10, velocityScale 0.2, lengthScale 2 and half size 0.5
			// give half-length 2 and half-width 0.5.
			float velocityScale = m_particleRenderer.velocityScale * 0.5f;
			float lengthScale = m_particleRenderer.lengthScale;

			Vector3 camForward = Vector3.forward;
			Quaternion camRot = m_camera.transform.rotation;
			QuaternionUtils.QuaternionMul(ref camForward, ref camRot);

			uint idx = 0;
			for (int i = 0; i < m_numParticles; ++i)
			{
				Vector3 vel = m_particles[i].m_vel;
				float speed = vel.magnitude;
				vel *= 1.0f / speed;
				float dis = speed * velocityScale + lengthScale * m_particles[i].m_halfSize;
				Vector3 right = Vector3.Normalize(Vector3.Cross(vel, camForward)) * m_particles[i].m_halfSize;
				
				vel *= dis;

				m_vertices[idx+0] = m_particles[i].m_pos + right + vel;
				m_vertices[idx+1] = m_particles[i].m_pos + right - vel;
				m_vertices[idx+2] = m_particles[i].m_pos - right + vel;
				m_vertices[idx+3] = m_particles[i].m_pos - right - vel;
				idx += 4;
			}
		}
		else if (renderMode == (int)OverrideRenderMode.SolidStretch)
		{
			float velocityScale = m_particleRenderer.velocityScale * 0.5f;
			float lengthScale = m_particleRenderer.lengthScale;

			Vector3 camPos = m_camera.transform.position;

			uint ix = 0;
			for (int i = 0; i < m_numParticles; ++i)
			{
				// Uses the direction from the camera to each particle rather than one camera
				// forward, so each quad's width is perpendicular to its own line of sight.
				Vector3 camForward = Vector3.Normalize(m_particles[i].m_pos - camPos);

				Vector3 vel = m_particles[i].m_vel;
				float speed = vel.magnitude;
				vel *= 1.0f / speed;
				float dis = speed * velocityScale + lengthScale * m_particles[i].m_halfSize;
				Vector3 right = Vector3.Normalize(Vector3.Cross(vel, camForward));
				vel *= dis;
				// perp is the on-screen direction of the velocity, so dist is the visible
				// half-length; it is raised to at least halfSize so a particle moving towards or
				// away from the camera still shows as a quad at least as long as it is wide.
				Vector3 perp = Vector3.Cross(camForward, right);
				float dist = Vector3.Dot(vel, perp);
				if (dist < m_particles[i].m_halfSize)
				{
					vel += perp * (m_particles[i].m_halfSize - dist);
				}
				// Scaled only now, because perp needed the unit-length right vector.
				right *= m_particles[i].m_halfSize;

				m_vertices[ix+0] = m_particles[i].m_pos + right + vel;
				m_vertices[ix+1] = m_particles[i].m_pos + right - vel;
				m_vertices[ix+2] = m_particles[i].m_pos - right + vel;
				m_vertices[ix+3] = m_particles[i].m_pos - right - vel;
				ix += 4;
			}
		}
	}

	/// <summary>
	/// Picks each particle's atlas frame from its age; with a 4 x 2 grid and one cycle, age 0.6
	/// gives floor(4.8) = 4, so column 0 of row 1 with U 0 to 0.25 and V 0.5 to 0.
	/// </summary>
	void LateUpdate_BuildUVs()
	{
		uint idx = 0;
		for (int i = 0; i < m_numParticles; ++i)
		{
			// uv animation
			float frame = 1.0f - m_particles[i].m_energy * m_particles[i].m_startEnergyRecip;
			int frameIndex = Mathf.FloorToInt(frame * m_frameScale);
			// The modulo wraps frames when more than one cycle is set; with 2 cycles, age 0.6
			// gives floor(9.6) % 8 = 1.
			frameIndex %= m_numFrames;
			int ix = frameIndex % m_numFramesX;
			int iy = frameIndex / m_numFramesX;
			float uvX1 = ix * m_numFramesXRecip;
			// Rows are counted from the top, since V starts at 1 and decreases.
			float uvY1 = 1.0f - iy * m_numFramesYRecip;
			float uvX2 = uvX1 + m_numFramesXRecip;
			float uvY2 = uvY1 - m_numFramesYRecip;

			m_texCoords[idx].x = uvX1;
			m_texCoords[idx].y = uvY1;
			m_texCoords[idx+1].x = uvX2;
			m_texCoords[idx+1].y = uvY1;
			m_texCoords[idx+2].x = uvX1;
			m_texCoords[idx+2].y = uvY2;
			m_texCoords[idx+3].x = uvX2;
			m_texCoords[idx+3].y = uvY2;
			idx += 4;
		}
	}

	/// <summary>
	/// Splits life into quarters between the five colour keys; age 0.6 blends key 2 towards key 3
	/// with a factor of 0.4.
	/// </summary>
	void LateUpdate_BuildColours()
	{
		uint idx = 0;
		for (int i = 0; i < m_numParticles; ++i)
		{
			float time = 1.0f - m_particles[i].m_energy * m_particles[i].m_startEnergyRecip;
			
			float lerp = 0.0f;
			int p1;
			int p2;
			if (time < 0.5f)
			{
				if (time < 0.25f)
				{
					p1 = 0;
					p2 = 1;
					lerp = time * 4.0f;
				}
				else
				{
					p1 = 1;
					p2 = 2;
					lerp = time * 4.0f - 1.0f;
				}
			}
			else
			{
				if (time < 0.75f)
				{
					p1 = 2;
					p2 = 3;
					lerp = time * 4.0f - 2.0f;
				}
				else
				{
					p1 = 3;
					p2 = 4;
					lerp = time * 4.0f - 3.0f;
				}
			}
			
			Color colour = Color.Lerp(m_colourAnimation[p1], m_colourAnimation[p2], lerp);
			if (m_combineColours)
			{
				// Multiplies every channel, alpha included, by the colour stored at emit time.
				Color colorB = m_particles[i].m_colour;
				colour.r *= colorB.r;
				colour.g *= colorB.g;
				colour.b *= colorB.b;
				colour.a *= colorB.a;
			}

			m_colours[idx] = colour;
			m_colours[idx+1] = colour;
			m_colours[idx+2] = colour;
			m_colours[idx+3] = colour;
			idx += 4;
		}
	}


	/// <summary>
	/// Must be called before Start, since Start creates the id map only when this flag is already
	/// set.
	/// </summary>
	public void MaintainIds()
	{
		m_maintainIds = true;
	}
}







/// <summary>
/// Helpers that compute randomised particles and pass them to a legacy ParticleEmitter's own Emit.
/// </summary>
public static class ParticleUtils
{
	/// <summary>
	/// The count is the emitter's min to max emission rounded, e.g. min 3 and max 6 give 3 to 6
	/// particles.
	/// </summary>
	public static void Emit(ParticleEmitter _emitter, Transform _transform, float _radius)
	{
		int numParticles = Mathf.RoundToInt(UnityEngine.Random.Range(_emitter.minEmission, _emitter.maxEmission));
		Emit(_emitter, _transform, _radius, Color.white, numParticles);
	}

	public static void Emit(ParticleEmitter _emitter, Vector3 _position, Quaternion _rotation, float _radius)
	{
		int numParticles = Mathf.RoundToInt(UnityEngine.Random.Range(_emitter.minEmission, _emitter.maxEmission));
		Emit(_emitter, _position, _rotation, _radius, Color.white, numParticles);
	}

	public static void Emit(ParticleEmitter _emitter, Transform _transform, float _radius, Color _colour)
	{
		int numParticles = Mathf.RoundToInt(UnityEngine.Random.Range(_emitter.minEmission, _emitter.maxEmission));
		Emit(_emitter, _transform, _radius, _colour, numParticles);
	}

	public static void Emit(ParticleEmitter _emitter, Vector3 _position, Quaternion _rotation, float _radius, Color _colour)
	{
		int numParticles = Mathf.RoundToInt(UnityEngine.Random.Range(_emitter.minEmission, _emitter.maxEmission));
		Emit(_emitter, _position, _rotation, _radius, _colour, numParticles);
	}

	public static void Emit(ParticleEmitter _emitter, Transform _transform, float _radius, Color _colour, int _numParticles)
	{
		Emit(_emitter, _transform.position, _transform.rotation, _radius, _colour, _numParticles);
	}

	/// <summary>
	/// Spawns within a sphere of the given radius; velocity sums world velocity, the rotated local
	/// velocity and random velocity scaled per axis.
	/// </summary>
	public static void Emit(ParticleEmitter _emitter, Vector3 _position, Quaternion _rotation, float _radius, Color _colour, int _numParticles)
	{
		for (int i = 0; i < _numParticles; ++i)
		{
			// calculate position
			Vector3 pos = _position;
			pos += UnityEngine.Random.insideUnitSphere * _radius;

			// calulate velocity
			Vector3 vel = _emitter.worldVelocity;
			vel += _rotation * _emitter.localVelocity;
			vel += Vector3.Scale(UnityEngine.Random.insideUnitSphere, _emitter.rndVelocity);
			
			// additional properties
			float size = UnityEngine.Random.Range(_emitter.minSize, _emitter.maxSize);
			float energy = UnityEngine.Random.Range(_emitter.minEnergy, _emitter.maxEnergy);

			// emit particle
			if (!_emitter.useWorldSpace)
			{
				// Emitters that do not simulate in world space take local coordinates, so position
				// and velocity are converted into the emitter's space.
				pos = _emitter.transform.InverseTransformPoint(pos);
				vel = _emitter.transform.InverseTransformDirection(vel);
			}
			
			_emitter.Emit(pos, vel, size, energy, _colour);
		}
	}

	/// <summary>
	/// Uses the given position and velocity as-is, adding only the emitter's random velocity.
	/// </summary>
	public static void Emit(ParticleEmitter _emitter, Vector3 _position, Vector3 _velocity)
	{
		int numParticles = Mathf.RoundToInt(UnityEngine.Random.Range(_emitter.minEmission, _emitter.maxEmission));
		
		for (int i = 0; i < numParticles; ++i)
		{
			// calculate position
			Vector3 pos = _position;

			// calulate velocity
			Vector3 vel = _velocity;
			vel += Vector3.Scale(UnityEngine.Random.insideUnitSphere, _emitter.rndVelocity);
			
			// additional properties
			float size = UnityEngine.Random.Range(_emitter.minSize, _emitter.maxSize);
			float energy = UnityEngine.Random.Range(_emitter.minEnergy, _emitter.maxEnergy);

			// emit particle
			_emitter.Emit(pos, vel, size, energy, Color.white);
		}
	}
}

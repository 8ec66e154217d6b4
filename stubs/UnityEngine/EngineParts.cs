// Stand-in machinery (not part of the engine's API): joins the stand-in's rendering, particles,
// animation, audio, physics and networking to the frame loop (EngineHooks), and runs the render
// pass of a frame: particles age, each renderer learns whether a camera sees it
// (OnBecameVisible/OnBecameInvisible), and the cameras' scripts get OnPreCull, OnPreRender and
// OnPostRender. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static partial class EngineHooks
	{
		static partial void FrameStart()
		{
			Network.Update();
			AudioSource.TickAll( Time.deltaTime );
			Animation.TickAll( Time.deltaTime );
		}

		static partial void FixedStep()
		{
			Physics.Step( Time.fixedDeltaTime );
		}

		static partial void Render()
		{
			EngineParts.Render();
		}

		static partial void ResetRendering()
		{
			Renderer.s_all.Clear();
			Camera.s_enabled.Clear();
			Camera.current = null;
			ParticleEmitter.s_all.Clear();
			ParticleEmitter.s_random = new System.Random( 1 );
			ParticleSystem.s_all.Clear();
			Animation.s_all.Clear();
			Graphics.s_draws.Clear();
			Shader.Reset();
			LightmapSettings.Reset();
			RenderSettings.Reset();
			QualitySettings.Reset();
			RenderTexture.active = null;
			GUI.Reset();
			GUILayout.Reset();
		}

		static partial void ResetAudio()
		{
			AudioSource.s_all.Clear();
			AudioListener.Reset();
		}

		static partial void ResetPhysics()
		{
			Physics.Reset();
		}

		static partial void ResetNetwork()
		{
			Network.Reset();
		}
	}

	internal static class EngineParts
	{
		internal static void Render()
		{
			GUILayout.Reset();
			Graphics.s_draws.Clear();
			float dt = Time.deltaTime;
			ParticleEmitter.TickAll( dt );
			ParticleSystem.TickAll( dt );

			List<Camera> cameras = Camera.s_enabled.FindAll( c => c != null && c.isActiveAndEnabled );
			cameras.Sort( ( a, b ) => a.depth.CompareTo( b.depth ) );

			foreach ( Renderer r in Renderer.s_all.ToArray() )
			{
				if ( r.m_destroyed )
				{
					continue;
				}
				// a renderer whose object is deactivated is told it became invisible too
				bool visible = r.gameObject.activeInHierarchy && r.enabled && cameras.Exists( c => c.Sees( r.gameObject.layer, r.bounds ) );
				if ( visible != r.m_visible )
				{
					r.m_visible = visible;
					Messages.Send( r.gameObject, visible ? "OnBecameVisible" : "OnBecameInvisible", null );
				}
			}

			foreach ( Camera camera in cameras )
			{
				if ( camera.m_destroyed || !camera.isActiveAndEnabled )
				{
					continue;
				}
				Camera.current = camera;
				foreach ( string message in new string[] { "OnPreCull", "OnPreRender", "OnPostRender" } )
				{
					foreach ( Component c in camera.gameObject.m_components.ToArray() )
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if ( mb != null && mb.m_enabled && !mb.m_destroyed && mb.m_awoken )
						{
							Messages.CallLifeCycle( mb, message );
						}
					}
				}
			}
			Camera.current = null;
		}
	}
}

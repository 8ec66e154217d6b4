/*
 * Keeps a ribbon of m_pointCount vertex pairs: slots 0 and 1 are a live head moved on every
 * update, and each committed point shifts the older pairs one place toward the end. The update
 * methods commit points every _segmentSize of travel or every _segmentTime of time, placing them
 * along the line from the last committed position, pass the leftover fraction to SetUVSlide, and
 * deactivate the GameObject when its bounding sphere leaves the camera. NoWidth variants collapse
 * pairs to a line and, after m_pointCount such points in a row, stop editing vertices until a
 * widthed point resets the count.
 */
using System;
using UnityEngine;

[AddComponentMenu("Graphics/Trail Mesh")]
public class TrailMesh : LineMeshBase
{
	 //----

	Vector3		m_position;
	/// <summary>
	/// Last committed head pair and colour, kept apart from slots 0 and 1 because TweakHead
	/// overwrites those; the next commit moves them into slots 2 and 3.
	/// </summary>
	Vector3		m_headPoint0;
	Vector3		m_headPoint1;
	Vector2		m_headColour;
	float		m_time;
	int			m_pointCount;
	/// <summary>
	/// Count of no-width points added since the last widthed one.
	/// </summary>
	int			m_noWidthThreshold;

	//----

	 public static TrailMesh Create(Vector3 _initialPoint, Rect _uvRect, Color _initialColour, int _pointCount)
	 {
		 return Create(_initialPoint, _initialPoint, Vector3.zero, _uvRect, _initialColour, _pointCount);
	 }

	 public static TrailMesh Create(Vector3 _initialHead, Vector3 _initialTail, Vector3 _halfWidth, Rect _uvRect, Color _initialColour, int _pointCount)
	 {
		 GameObject go					= new GameObject("TrailMesh");
		 TrailMesh mesh					= go.AddComponent<TrailMesh>();;

		 mesh.m_position				= _initialHead;
		 mesh.m_pointCount				= _pointCount;

		 mesh.Initialise(_initialHead, _initialTail, _halfWidth, _uvRect, (PackedColour)_initialColour, _pointCount, null);

		 mesh.m_headPoint0				= mesh.m_vertices[0];
		 mesh.m_headPoint1				= mesh.m_vertices[1];
		 mesh.m_headColour				= mesh.m_colours[0];

		 return mesh;
	 }

	//----
	
	public void UpdateHeadSpatial( DynamicCamera _camera, Vector3 _point, Vector3 _halfWidth, PackedColour _colour, float _segmentSize )
	{
		Vector3 lastPosition		= m_position;
		Vector3 offset				= _point - lastPosition;
		float length				= offset.magnitude;

		float offsetCorrection;
		// Example: segment 1 and a move of 3.4 add points 1, 2 and 3 units along; m_position ends
		// at the third, so the remaining 0.4 carries into the next update and becomes the UV
		// slide.
		if (length > _segmentSize)
		{
			float invLength			= 1.0f / length;
			float numSegments		= length / _segmentSize;

			int iterCount			= Mathf.FloorToInt(numSegments);
			// Only the last m_pointCount + 1 samples can stay on the ribbon, so earlier ones are
			// skipped: with 8 points and 20 segments, sampling starts at 12.
			int startIndex			= Math.Max(1, iterCount - m_pointCount);

			for (int i = startIndex; i <= iterCount; i++)
			{
				float ratio			= i * _segmentSize * invLength;
				AddParticle(lastPosition + offset * ratio, _halfWidth, _colour);
			}

			offsetCorrection		= numSegments - iterCount;
		}
		else
		{
			offsetCorrection		= length / _segmentSize;
		}

		bool keepAlive				= IsVisible(ref _point, _camera);

		// Off-screen trails are switched off but still advanced, since the commits above have
		// already happened.
		gameObject.active			= keepAlive;

		if (keepAlive)
		{
			SetUVSlide(offsetCorrection);
			TweakHead(ref _point, ref _halfWidth, _colour);
		}
	}
	
	//----

	public void UpdateHeadSpatialNoWidth( DynamicCamera _camera, Vector3 _point, PackedColour _colour, float _segmentSize )
	{
		if (m_noWidthThreshold <= m_pointCount)
		{
			Vector3 lastPosition		= m_position;
			Vector3 offset				= _point - lastPosition;
			float length				= offset.magnitude;

			float offsetCorrection;
			if (length > _segmentSize)
			{
				float invLength			= 1.0f / length;
				float numSegments		= length / _segmentSize;

				int iterCount			= Mathf.FloorToInt(numSegments);
				int startIndex			= Math.Max(1, iterCount - m_pointCount);

				for (int i = startIndex; i <= iterCount; i++)
				{
					float ratio				= i * _segmentSize * invLength;
					AddParticleNoWidth(lastPosition + offset * ratio, _colour);
				}

				offsetCorrection		= numSegments - iterCount;
			}
			else
			{
				offsetCorrection		= length / _segmentSize;
			}

			bool keepAlive				= IsVisible(ref _point, _camera);

			gameObject.active			= keepAlive;

			if (keepAlive)
			{
				SetUVSlide(offsetCorrection);
				TweakHeadNoWidth(ref _point, _colour);
			}
		}
		else
		{
			// heads
			m_headPoint0				= _point;
			// Past the limit only the head and position follow the point, and the trail stays
			// inactive.
			m_headPoint1				= _point;
			m_headColour				= _colour;

			m_position					= _point;

			gameObject.active			= false;
		}
	}

	//---

	public void UpdateHeadTemporal( DynamicCamera _camera, Vector3 _point, Vector3 _halfWidth, PackedColour _colour, float _segmentTime, float _deltaTime )
	{
		Vector3 lastPosition		= m_position;
		m_time						+= _deltaTime;

		float offsetCorrection;
		if (m_time > _segmentTime)
		{
			Vector3 offset			= _point - lastPosition;
			// Points spread by time share: segment time 0.1 and 0.25 accumulated give ratios 0.4
			// and 0.8, leave 0.05 in m_time, and slide 0.5.
			float invTime			= 1.0f / m_time;
			float numSegments		= m_time / _segmentTime;

			int iterCount			= Mathf.FloorToInt(numSegments);
			int startIndex			= Math.Max(1, iterCount - m_pointCount);

			for (int i = startIndex; i <= iterCount; i++)
			{
				float ratio			= i * _segmentTime * invTime;
				AddParticle(lastPosition + offset * ratio, _halfWidth, _colour);
			}

			m_time					-= iterCount * _segmentTime;
			offsetCorrection		= numSegments - iterCount;
		}
		else
		{
			offsetCorrection		= m_time / _segmentTime;
		}

		bool keepAlive				= IsVisible(ref _point, _camera);

		gameObject.active			= keepAlive;

		if (keepAlive)
		{
			SetUVSlide(offsetCorrection);
			TweakHead(ref _point, ref _halfWidth, _colour);
		}
	}

	//---

	public void UpdateHeadTemporalNoWidth( DynamicCamera _camera, Vector3 _point, PackedColour _colour, float _segmentTime, float _deltaTime )
	{
		if (m_noWidthThreshold <= m_pointCount)
		{
			Vector3 lastPosition		= m_position;
			m_time						+= _deltaTime;

			float offsetCorrection;
			if (m_time > _segmentTime)
			{
				Vector3 offset			= _point - lastPosition;
				float invTime			= 1.0f / m_time;
				float numSegments		= m_time / _segmentTime;

				int iterCount			= Mathf.FloorToInt(numSegments);
				int startIndex			= Math.Max(1, iterCount - m_pointCount);

				for (int i = startIndex; i <= iterCount; i++)
				{
					float ratio				= i * _segmentTime * invTime;
					AddParticleNoWidth(lastPosition + offset * ratio, _colour);
				}

				m_time					-= iterCount * _segmentTime;
				offsetCorrection		= numSegments - iterCount;
			}
			else
			{
				offsetCorrection		= m_time / _segmentTime;
			}

			bool keepAlive				= IsVisible(ref _point, _camera);

			gameObject.active			= keepAlive;

			if (keepAlive)
			{
				SetUVSlide(offsetCorrection);
				TweakHeadNoWidth(ref _point, _colour);
			}
		}
		else
		{
			// heads
			m_headPoint0				= _point;
			m_headPoint1				= _point;
			m_headColour				= _colour;

			m_position					= _point;

			gameObject.active			= false;
		}
	}

	//---

	void	AddParticle( Vector3 _point, Vector3 _halfWidth, Vector2 _colour )
	{
		// After a run of no-width points the whole body collapses to the new point instead of
		// shifting, so the trail restarts from here.
		if (m_noWidthThreshold > m_pointCount)
		{
			for (int c = m_pointCount * 2, i = 2; i != c; ++i)
			{
				m_vertices[i]			= _point;
				m_colours[i]			= _colour;
			}
		}
		else
		{
			BubbleVertices();					// shunt points up the queue
		}

		m_noWidthThreshold			= 0;

		m_headPoint0				= (_point - _halfWidth);
		m_headPoint1				= (_point + _halfWidth);
		m_headColour				= _colour;
		
		// Head slots get the widthed pair; TweakHead later moves them without committing.
		m_vertices[0]				= m_headPoint0;
		m_vertices[1]				= m_headPoint1;
		m_colours[0]				= m_headColour;
		m_colours[1]				= m_headColour;
		
		MarkDirty(DirtyFlags.Group0);

		m_position					= _point;
	}

	//---

	void	AddParticleNoWidth( Vector3 _point, Vector2 _colour )
	{
		// The count rises before the check: with 8 points the first 8 calls shift vertices and the
		// ninth only moves m_position.
		if (++m_noWidthThreshold <= m_pointCount)
		{
			BubbleVertices();					// shunt points up the queue

			m_headPoint0				= _point;
			m_headPoint1				= _point;
			m_headColour				= _colour;
			
			m_vertices[0]				= m_headPoint0;
			m_vertices[1]				= m_headPoint1;
			m_colours[0]				= m_headColour;
			m_colours[1]				= m_headColour;
			
			MarkDirty(DirtyFlags.Group1);
		}

		m_position					= _point;
	}

	//---

	void	BubbleVertices()
	{
		int i = m_pointCount * 2;
		// Walk down from the last slot to slot 4, copying each pair two slots on; the oldest pair
		// is dropped and the saved head fills slots 2 and 3.
		while ((i -= 1) >= 4)
		{
			m_vertices[i]			= m_vertices[i - 2];
			m_colours[i]			= m_colours[i - 2];
		}

		m_vertices[2]				= m_headPoint0;
		m_vertices[3]				= m_headPoint1;
		m_colours[2]				= m_headColour;
		m_colours[3]				= m_headColour;
	}

	//---

	void	TweakHead( ref Vector3 _point, ref Vector3 _halfWidth, Vector2 _colour )
	{
		 m_vertices[0]				= (_point - _halfWidth);
		 m_vertices[1]				= (_point + _halfWidth);
		 m_colours[0]				= _colour;
		 m_colours[1]				= _colour;
		 MarkDirty(DirtyFlags.Group1);
	}		

	//---

	void	TweakHeadNoWidth( ref Vector3 _point, Vector2 _colour )
	{
		 m_vertices[0]				= _point;
		 m_vertices[1]				= _point;
		 m_colours[0]				= _colour;
		 m_colours[1]				= _colour;
		 MarkDirty(DirtyFlags.Group1);
	}	

	//---

	public void	SetAlpha( float _alpha )
	{
		for (int c = m_pointCount * 2, i = 0; i < c; ++i)
		{
			// Only alpha changes; each colour passes through PackedColour and is stored back.
			PackedColour colour		= (PackedColour)m_colours[i];
			colour.a				= _alpha;
			m_colours[i]			= colour;
		}
		MarkDirty(DirtyFlags.Colours);
	}

	//---

	public void	Set( Vector3 _head, Vector3 _tail, float _halfWidth, PackedColour _colour )
	{
		 Vector3 diff				= (_head - _tail);
		 // Width lies across the head-to-tail line in the horizontal plane, from the cross product
		 // with world up.
		 Vector3 offset				= Vector3.Cross(Vector3.up, diff).normalized * _halfWidth;

		int vertIndex				= 0;
		for (int i = 0; i < m_pointCount; ++i)
		{
			 // Evenly spaced from head to tail: 5 points give factors 0, 0.25, 0.5, 0.75 and 1.
			 float factor			= (float)i / (float)(m_pointCount - 1);

			 Vector3 segment		= Vector3.Lerp(_head, _tail, factor);

			 m_vertices[vertIndex]	= segment - offset;
			 m_colours[vertIndex]	= _colour;
			 ++vertIndex;

			 m_vertices[vertIndex]	= segment + offset;
			 m_colours[vertIndex]	= _colour;
			 ++vertIndex;
		}

		m_headPoint0				= m_vertices[0];
		m_headPoint1				= m_vertices[1];
		m_headColour				= m_colours[0];

		m_position					= _head;

		MarkDirty(DirtyFlags.Group0);
	}

	//---

	bool IsVisible( ref Vector3 _head, DynamicCamera _camera )
	{
		if (_camera != null)
		{
			// The sphere is centred between the head and the last pair's midpoint, with a radius
			// equal to the full distance between them, twice what would just reach both ends. With
			// no camera the trail counts as visible.
			Vector3 last			= (m_vertices[m_pointCount * 2 - 2] + m_vertices[m_pointCount * 2 - 1]) * 0.5f;
			Vector3 centre			= (_head + last) * 0.5f;
			float radius			= (_head - last).magnitude;
			return _camera.IsSphereInClipFrustum(centre, radius);
		}
		return true;
	}

	//------
	// properties

	 public Vector3 Position
	 {
		get { return m_position; }
	 }

	 public int PointCount
	 {
		get { return m_pointCount; }
	 }
}

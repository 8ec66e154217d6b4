/*
 * Shows a SpriteText popup that grows in, holds for m_duration, shrinks out and then deactivates
 * its object. Popup activates it, and on the first call it captures the camera's orientation once.
 * Changing the text while visible shrinks out at double rate, swaps the text at zero, then grows
 * back. Each LateUpdate places the text on the ray from the camera to the target at a fixed depth,
 * so its size on screen does not depend on the target's distance.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class PositionPopup : MonoBehaviour
{
	public float m_fadeInRate = 4;
	public float m_fadeOutRate = 4;
	public float m_duration = 1.0f;
	public float m_offset = 4.0f;
	public bool m_trackTarget = true;
	public float m_drag = 0.25f;
	public float m_velocityScale = 0.8f;
	public float m_upVelocityScale = 0.0f;
	public float m_depth = 2;

	//--------------------------------
	// PRIVATE VARIABLES
	//--------------------------------

	private GameObject m_gameObject;
	private SpriteText m_spriteText;
	private Transform m_transform;
	
	private Camera m_camera;
	private Camera m_customCamera;
	private Transform m_cameraTransform;

	private Transform m_target;
	private Vector3 m_offsetVec;
	private Vector3 m_camForward;
	private Vector3 m_position;
	private Vector3 m_velocity;

	private float m_ttl;
	private float m_scale;
	private string m_pendingText;
	private float m_fadeRateScale;

	void Awake()
	{
		m_gameObject = gameObject;
		m_transform = transform;
		m_spriteText = GetComponent<SpriteText>();

		m_gameObject.active = false;
	}

	void LateUpdate()
	{
		float timeStep = Time.smoothDeltaTime;

		// Shrinks when a text swap is pending or the hold time is used up; at zero it either swaps
		// the text and grows back, or deactivates.
		if (m_pendingText != null || m_ttl < 0)
		{
			// down
			m_scale -= m_fadeRateScale * m_fadeOutRate * timeStep;
			if (m_scale <= 0)
			{
				m_scale = 0;
				if (m_pendingText != null)
				{
					m_spriteText.Text = m_pendingText;
					m_pendingText = null;
				}
				else
				{
					m_gameObject.active = false;
					return;
				}
			}
		}
		else if (m_scale < 1)
		{
			// fade in
			m_scale += m_fadeRateScale * m_fadeInRate * timeStep;
			if (m_scale > 1)
			{
				m_scale = 1;
				m_fadeRateScale = 1;
			}
		}
		else
		{
			// constant
			m_ttl -= timeStep;
		}


		if (m_trackTarget)
		{
			// track target
			if (m_target != null)
			{
				m_position = m_target.position;
			}
		}
		else
		{
			// use velocity
			m_position += m_velocity * timeStep;
			m_velocity *= Mathf.Pow(m_drag, timeStep);
		}

		// adjust placement so that it always appears same size
		if (m_cameraTransform)
		{
			// Placing the point at forward depth m_depth / m_scale makes the scale visible: depth
			// 2 and scale 0.5 put the text at depth 4, half its full size on screen; the 0.001
			// floor avoids dividing by zero.
			float scale = m_depth / Mathf.Max(m_scale, 0.001f);

			Vector3 cameraPos = m_cameraTransform.position;
			Vector3 toPos = m_position - cameraPos;
			Vector3 pos = cameraPos + m_offsetVec * scale + toPos * (scale / Vector3.Dot(toPos, m_camForward));

			m_transform.position = pos;
		}
	}

	public void Popup(string _text)
	{
		m_gameObject.active = true;
		if (m_camera == null)
		{
			m_camera = (m_customCamera != null) ? m_customCamera : MainCamera.Get;
			m_cameraTransform = m_camera.transform;
			m_camForward = m_cameraTransform.forward;
			Quaternion cameraRot = m_cameraTransform.rotation;
			m_offsetVec = cameraRot * Vector3.up * m_offset;
			m_transform.rotation = cameraRot;
			m_transform.position = m_cameraTransform.position + m_camForward * m_depth;
			m_spriteText.renderCamera = m_camera;
			m_spriteText.UpdateCamera();
		}

		// A different text on a visible popup is deferred until the shrink finishes.
		if (m_scale > 0 && m_spriteText.Text != _text)
		{
			m_fadeRateScale = 2.0f;
			m_pendingText = _text;
		}
		else
		{
			m_fadeRateScale = 1.0f;
			m_spriteText.Text = _text;
			m_pendingText = null;
		}

		if (!m_trackTarget)
		{
			// velocity
			Vector3 toCamera = m_cameraTransform.up;
			// When not tracking, the target must have a rigidbody; its velocity, plus an upward
			// part scaled by its speed, launches the popup.
			Vector3 objVel = m_target.rigidbody.velocity;
			m_velocity = (toCamera * m_upVelocityScale * objVel.magnitude) + (objVel * m_velocityScale);
			m_position = m_target.position;
		}

		m_ttl = m_duration;
	}

	//--------------------------------
	// PROPERTIES
	//--------------------------------

	public Transform Target
	{
		set
		{
			m_target = value;
		}
	}

	public Color Colour
	{
		set
		{
			m_spriteText.Color = value;
		}
	}

	public Camera CustomCamera
	{
		set
		{
			m_customCamera = value;
		}
	}
}

using System.Collections;
using UnityEngine;

//------------------------------------------------------------------------------
//	A pickup object which responds to contacts by destroying itself and
//	notifying self + parent(s) of the contact.
//------------------------------------------------------------------------------
[AddComponentMenu("Gameplay/Pickups/Pickup")]
public class Pickup : MonoBehaviour
{	
	//Properties.
	public GameObject m_visualsPrefab;
	public GameObject m_dropShadowPrefab;
	public AudioBank  m_audioBank;
	
	//Init.
	IEnumerator Start()
	{
		//Let colliders initialise.
		yield return null;

		//Sample the height to find the ground.
		Vector3 rootPos = transform.position;
		Vector3 floorPos = rootPos;
		// Only the Track layer is hit, and the ray reaches 10 units below the pickup.
		int layerMask = 1 << LayerMask.NameToLayer("Track");

		RaycastHit hitInfo;
		bool hit = Physics.Raycast(transform.position, -Vector3.up, out hitInfo, 10f, layerMask);
		if (hit)
		{
			floorPos = hitInfo.point;
			// The offset keeps the shadow from z-fighting with the track surface.
			floorPos.y += 0.05f; //Just a tiny bit above the ground.
		}

		// If no hit occurs, floorPos stays at the pickup's own position, so the shadow sits there
		// too.
		if(!m_suppressHeightSample)
		{
			//Localise to the ground (only if it's not suppressed).
			rootPos = floorPos;
			transform.position = rootPos;
		}
		
		//Setup our visuals.
		GameObject visuals = Instantiate(m_visualsPrefab) as GameObject;
		// Needs a child named "Visuals". The prefab's own local scale is multiplied by
		// m_visualsScale.
		AddChild(transform.FindChild("Visuals"), visuals);

		//Setup the drop shadow as a child of the root
		if (m_dropShadowPrefab != null)
		{
			GameObject shadow = Instantiate(m_dropShadowPrefab) as GameObject;
			AddChild(transform, shadow);

			//Which will be at the floor position.
			shadow.transform.position = floorPos;
		}
	}

	public Quaternion CollectedRotation { get; private set;}

	public float m_visualsScale = 1f;

	public bool m_suppressHeightSample = false;
	
	/// <summary>
	/// Called by name through PickupManager's BroadcastMessage, so it must keep this signature even
	/// though it is private.
	/// </summary>
	private void SetScale(Vector3 _scale)
	{
		transform.localScale = _scale;
	}
	
	//------------------------------------------------------------------------------
	//	Called on contact with a rigidbody.
	//------------------------------------------------------------------------------
	void OnTriggerEnter(Collider other)
	{
		//Disable and destroy.
		if (!m_triggered)
		{
			//Sacrifice our rotation to the gods of the visual effects.
			Quaternion auxRot = transform.rotation;
			// The collider's rigidbody rotation is used if it has one. Otherwise the pickup's own
			// rotation is used.
			if (other.attachedRigidbody)
			{
				//Take the hitting object or the hit object as the (slightly) more accurate rotation.
				auxRot = other.attachedRigidbody.transform.rotation;
			}
			
			CollectedRotation = auxRot;
			
			//Notify our parent(s).
			SendMessageUpwards("OnCollected", this, SendMessageOptions.RequireReceiver);
			
			// Destroy is deferred to the end of the frame, so the flag still blocks more trigger
			// contacts in this frame.
			Destroy(gameObject);
			m_triggered = true;
		}
	}

	void PlayCollected()
	{
		//Play a collected sound (if there is an AudioPlayer attached to this object).
		AudioPlayer player = GetComponent<AudioPlayer>();

		if (player != null)
		{
			player.PlayRandomClip(m_audioBank, 1f, 1f);
		}
	}

	void PlayCollectedFinal()
	{
		AudioPlayer player = GetComponent<AudioPlayer>();
		if (player != null)
		{
			// Same clip bank as PlayCollected, with a different final argument for the last
			// pickup.
			player.PlayRandomClip(m_audioBank, 1f, 0.25f);
		}
	}
	
	/// <summary>
	/// Keeps _go's local rotation and scales it by m_visualsScale, centred on the parent.
	/// </summary>
	void AddChild(Transform _parent, GameObject _go)
	{
		Vector3 scale = _go.transform.localScale;
		Quaternion rot = _go.transform.localRotation;
		
		_go.transform.parent = _parent;
		_go.transform.localPosition = Vector3.zero;
		_go.transform.localRotation = rot;
		_go.transform.localScale = scale * m_visualsScale;
	}

	private bool m_triggered = false;
}

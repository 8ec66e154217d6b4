/*
 * Each frame, sizes the child BoxCollider to the sprite and offsets its centre back onto this
 * object.
 */
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/OverlayButton")]
public class PipeGUI_OverlayButton : MonoBehaviour
{
	void Update ()
	{
		BoxCollider collider = GetComponentInChildren<BoxCollider>();
		PackedSprite sprite = GetComponent<PackedSprite>();
		
		collider.center = -collider.transform.localPosition;
		collider.size = new Vector3(sprite.width, sprite.height, 0.0f);
	}
}

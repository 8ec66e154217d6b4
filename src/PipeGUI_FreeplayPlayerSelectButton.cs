/*
 * One player slot whose toggle overlay holds its state as inactive, AI or human. Toggling it asks
 * the selection controller, which must already be set, to refresh.
 */
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/FreeplayPlayerSelectionPlate")]
public class PipeGUI_FreeplayPlayerSelectButton : MonoBehaviour
{
	public enum State
	{
		Inactive = 0,
		AI = 1,
		Human = 2,
	}

	private PipeGUI_FreeplayPlayerSelection m_controller = null;

	public UIStateToggleBtn m_overlay;
	
	public State StateNum
	{
		get { return (State)m_overlay.StateNum; }
		set { m_overlay.SetToggleState((int)value); }
	}
	
	void Start()
	{
	}

	void Update()
	{
		// Make sure the collider is spot on
		BoxCollider	collider = m_overlay.GetComponent<BoxCollider>();
		PackedSprite parentSprite = GetComponent<PackedSprite>();
		// Each frame the overlay's collider is moved back to the parent's origin and sized to the
		// parent sprite, so the whole plate responds to touches.
		collider.center = -m_overlay.transform.localPosition;
		collider.size = new Vector3(parentSprite.width, parentSprite.height, 0.0f);
	}

	void OnToggleActive()
	{
		 m_controller.Refresh();
	}

	public PipeGUI_FreeplayPlayerSelection Controller
	{
		set { m_controller = value; }
	}
}

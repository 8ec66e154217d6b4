using UnityEngine;

// Component to deactivate parts of the scene when the fill rate setting is below the required one.
[AddComponentMenu("Graphics/Enable For Fill Rate")]
public class EnableForFillRate : MonoBehaviour
{
	#region Monobehaviour functions
	private void Start()
	{
		if (RenderSettings.s_fillRate < m_fillRate)
		{
			gameObject.SetActiveRecursively(false);
		}
	}
	#endregion

	#region Public member data
	public RenderSettings.FillRate m_fillRate;
	#endregion
}

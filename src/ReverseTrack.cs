/*
 * Reverses the track once on wake, then destroys its own GameObject at Start.
 */
using UnityEngine;

public class ReverseTrack : MonoBehaviour
{
	private void Awake()
	{
		TrackUtils.ReverseTrack();
	}

	private void Start()
	{
		Destroy(this.gameObject);
	}
}

using UnityEngine;

// Marks a grapple point for the AI (GrapplePoint.AIGrapplePoint); it carries nothing of its own
public class AIGrapplePoint : MonoBehaviour
{
}

// Stand-in for the profiler library's reporter component: the stand-in profiler records nothing,
// so there is nothing to report.
using UnityEngine;

public class ProfileReporter : MonoBehaviour
{
}

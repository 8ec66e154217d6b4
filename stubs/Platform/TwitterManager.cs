// Stand-in for the Twitter plug-in's manager, the object that would receive its answers: none come.
using UnityEngine;

public class TwitterManager : MonoBehaviour
{
}

/*
 * Waits one frame after Start begins, then loads the scene named by m_nextScene.
 */
using System.Collections;
using UnityEngine;

public class MoviePlayer : MonoBehaviour
{
    public string[] m_movies;

    public string m_nextScene;

    IEnumerator Start()
    {
        yield return null;

        Application.LoadLevel( m_nextScene );
    }
}

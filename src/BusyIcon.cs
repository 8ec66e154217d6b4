/*
 * Shows a spinning busy indicator that fades in, stays while busy, then fades out and deactivates
 * itself. ShowIcon restarts the display coroutine, which starts a separate spin coroutine
 * alongside the alpha fade. HideIcon only clears the busy flag, so the running fade-out still
 * plays. HideImmediate stops both coroutines and hides the object at once.
 */
using UnityEngine;
using System.Collections;
using Singletonhood;

[AddComponentMenu("GUI/Busy Icon")]
public class BusyIcon : MonoBehaviour
{
    public Color m_colour;

    bool m_busy;

    public void ShowIcon()
    {
        StopAllCoroutines();
        gameObject.active = true;
        StartCoroutine(IconDisplay());
    }

    public void HideIcon()
    {
        m_busy = false;
    }

    public void HideImmediate()
    {
        StopAllCoroutines();
        gameObject.SetActiveRecursively(false);
        m_busy = false;
    }

    IEnumerator IconDisplay()
    {
        m_busy = true;

        gameObject.SetActiveRecursively(true);

        StartCoroutine("IconAnimate");

        // Reciprocal of a 0.25 second fade, so alpha changes by 4 per second; at 60 frames per
        // second each frame moves it by about 0.067.
        float fadeTimeRecip = 1.0f / 0.25f;

        float alpha = 0.0f;
        Color colour = m_colour;

        while(alpha < 1.0f)
        {
            alpha += Time.deltaTime * fadeTimeRecip;
            colour.a = Mathf.Min(alpha,1.0f);
            renderer.material.color = colour;
            yield return null;
        }

        // Holds full opacity until HideIcon or HideImmediate clears m_busy.
        while(m_busy)
        {
            yield return null;
        }

        while(alpha > 0.0f)
        {
            alpha -= Time.deltaTime * fadeTimeRecip;
            colour.a = Mathf.Max(alpha,0.0f);
            renderer.material.color = colour;
            yield return null;
        }

        StopCoroutine("IconAnimate");

        gameObject.SetActiveRecursively(false);
    }
    
    IEnumerator IconAnimate()
    {
        while(true)
        {
            transform.Rotate(Vector3.up * Time.deltaTime * 350.0f);
            yield return null;
        }
    }

    void Start()
    {
        gameObject.SetActiveRecursively(false);
        renderer.material.color = m_colour;
    }

}

/*
 * Hands the race to the help panel and, if an instructor speech panel is set, waits until its
 * tap-to-race prompt completes. HideImmediate stops that wait and hides the speech panel at once.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("GUI/In Race Help")]
public class InRaceHelp : MonoBehaviour
{
    public PipeGUI_InstructorSpeech m_instructorSpeech;
    public PipeGUI_RaceHelp m_help;

    public IEnumerator DisplayHelp(RaceEvent _race)
    {
        if(m_help)
        {
            m_help.SetRace(_race);
        }

        if(m_instructorSpeech != null)
        {
            yield return StartCoroutine(m_instructorSpeech.DisplayAndWait(string.Empty,
                Localisation.Strings.GetString("ID_TapToRace"), false));
        }
    }
    
    public void HideImmediate()
    {
        StopAllCoroutines();

        if(m_instructorSpeech != null)
        {
            m_instructorSpeech.HideImmediate();
        }
    }
}

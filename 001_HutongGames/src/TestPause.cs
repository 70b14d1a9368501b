/*
 * Draws one immediate-mode button that pauses the game controller, or resumes it when it is
 * already paused.
 */
using UnityEngine;

public class TestPause : MonoBehaviour
{
    void OnGUI()
    {
        if(GameController.Instance.paused)
        {
            if(GUILayout.Button("Resume"))
            {
                GameController.Instance.Resume();
            }
        }
        else
        {
            if(GUILayout.Button("Pause"))
            {
                GameController.Instance.Pause();
            }
        }
    }
}

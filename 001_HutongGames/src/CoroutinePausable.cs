/*
 * Gives callers a coroutine to yield on. It waits while GameController.Instance.paused is set,
 * checking each fixed step, then waits for the end of the frame.
 */
using UnityEngine;
using System.Collections;

public class CoroutinePausable : MonoBehaviour
{
    public Coroutine _sync()
    {
        return StartCoroutine(PauseRoutine());
    }

    public IEnumerator PauseRoutine()
    {
        while (GameController.Instance.paused)
        {
            yield return new WaitForFixedUpdate();
        }

        yield return new WaitForEndOfFrame();
    }
}

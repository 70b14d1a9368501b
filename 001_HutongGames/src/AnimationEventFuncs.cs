using UnityEngine;

/// <summary>
/// Called from animation events.
/// </summary>
public class AnimationEventFuncs : MonoBehaviour
{
    /// <summary>
    ///     Disables game object on execution if playing is true.
    /// </summary>
    public void DisableGameObject()
    {
        // Guards against edit-mode animation preview deactivating the object.
        if (Application.isPlaying)
        {
            gameObject.SetActive(false);
        }
    }
}

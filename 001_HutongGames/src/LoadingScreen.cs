/*
 * Shows or hides a loading curtain by moving a KeyPoseAnimator between pose 1 (shown) and pose 0
 * (hidden). OnLoadingScreenShown is raised when the show animation completes.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(KeyPoseAnimator))]
public class LoadingScreen : MonoBehaviour
{
    private bool _isCurtainShown = false;
    public Action OnLoadingScreenShown;

    private KeyPoseAnimator _keyPoseAnimator;

    void Start()
    {
        _keyPoseAnimator = GetComponent<KeyPoseAnimator>();
    }

    public void ShowLoadingScreen(bool value)
    {
        // A repeated request for the current state is ignored, so the animation is not restarted.
        if(_isCurtainShown == value)
        {
            return;
        }

        _isCurtainShown = value;

        _keyPoseAnimator.AnimateToPose(value ? 1 : 0);
        // Replaces the previous handler. Only finishing at pose 1 raises the event.
        _keyPoseAnimator.OnAnimationComplete = (index) =>
            {
                if (index == 1 && OnLoadingScreenShown != null)
                {
                    OnLoadingScreenShown();
                }
            };
    }
}

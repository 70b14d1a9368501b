/*
 * On each tap-down this stops the key-pose animator and animates it to keyPoseIndexTarget. With
 * togglePose set, the target then becomes the pose that was current, so repeated taps swap between
 * two poses.
 */
using UnityEngine;

[RequireComponent(typeof(EventReceiverInput))]
public class EventSendKeyPose : MonoBehaviour
{
    public KeyPoseAnimator keyPoseAnimator;
    public int keyPoseIndexTarget = 1;
    public bool togglePose = true;

    private int _keyPoseIndexTargetPrevious;

    private void Start()
    {
        GetComponent<EventReceiverInput>().OnEventReceiveTapDown += OnEventInput;
    }

    private void OnEventInput()
    {
        keyPoseAnimator.Stop();

        _keyPoseIndexTargetPrevious = keyPoseAnimator.KeyPoseIndex;

        keyPoseAnimator.AnimateToPose(keyPoseIndexTarget);

        if (togglePose)
        {
            keyPoseIndexTarget = _keyPoseIndexTargetPrevious;
        }
    }
}

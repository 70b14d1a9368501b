/*
 * Plays alternating toggle sounds whenever this object's EventSendAnimator toggles, registers
 * itself with the level controller while enabled, and lets Reset return the switch and triggered
 * animations to their starting state.
 */
using UnityEngine;

public class Switch : MonoBehaviour
{
    public EventSendAnimator switchAnim;
    public EventSendAnimator triggeredAnim;

    public AudioClip sfxToggle1;
    public AudioClip sfxToggle2;

    public int counter;

    // Use this for initialization
    void Start()
    {
        // The counter's parity picks the sound: the first toggle makes it 1 and plays sfxToggle2,
        // the second plays sfxToggle1, and so on.
        GetComponent<EventSendAnimator>().OnEventToggle += () => {
            counter++;
            if ((counter % 2) == 0) {
                OneShotAudioManager.inst.PlayOn(sfxToggle1, transform, Vector3.zero, false, 0.25f, 1.0f);
            } else {
                OneShotAudioManager.inst.PlayOn(sfxToggle2, transform, Vector3.zero, false, 0.25f, 1.0f);
            }
        };
    }

    void OnEnable()
    {
        // The level controller is told about the switch on every enable and disable, so it only
        // tracks active switches.
        GameController.Instance.LevelController.SetSwitchEventAnimatorActive(this);
    }

    void OnDisable()
    {
        GameController.Instance.LevelController.SetSwitchEventAnimatorInactive(this);
    }

    public void Reset()
    {
        if (switchAnim) {
            // With no animationTarget, the clip is queued on the animator's track through
            // LevelController.ANQueueClip; otherwise the legacy Animation plays it directly from
            // normalised time 0.
            if (switchAnim.animationTarget == null) {
                GameController.Instance.LevelController.ANQueueClip(switchAnim.track, switchAnim.clipData, true);
                switchAnim.hasBeenSwitched = false;
            } else {
                AnimationState s = switchAnim.animationTarget[switchAnim.clipData.name];
                s.speed = 1;
                s.normalizedTime = 0.0f;
                switchAnim.animationTarget.Play(switchAnim.clipData.name);
            }
            switchAnim.toggle = false;
        }

        if (triggeredAnim) {
            if (triggeredAnim.animationTarget == null) {
                GameController.Instance.LevelController.ANQueueClip(triggeredAnim.track, triggeredAnim.clipData, true, true);
                triggeredAnim.hasBeenSwitched = false;
            } else {
                AnimationState s = triggeredAnim.animationTarget[triggeredAnim.clipData.name];
                // Unlike the switch clip, the triggered clip plays at speed -1.
                s.speed = -1;
                s.normalizedTime = 0.0f;
                triggeredAnim.animationTarget.Play(triggeredAnim.clipData.name);
            }
            triggeredAnim.toggle = false;
        }
    }

    public bool IsInStartingPosition {
        get {
            // Reads only switchAnim, which must be assigned; Reset sets toggle false, so this
            // reads true after a reset.
            return !switchAnim.toggle;
        }
    }
}

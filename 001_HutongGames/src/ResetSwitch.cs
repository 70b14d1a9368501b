/*
 * Drives a reset button: input events from the required EventReceiverInput switch among three
 * child lights (unlit, focused, clicked), and a tap resets the level's puzzle when the level
 * controller allows it. The clicked flag blocks focus changes and repeat taps until a coroutine
 * clears it half a second later. Update keeps the unlit light's flash animation playing only while
 * flashing is on and a reset is possible.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(EventReceiverInput))]
public class ResetSwitch : MonoBehaviour
{
	private bool _flash = true;
	private bool clicked = false;
	private bool focused = false;

	public AudioClip sfxPressed;
	public AudioClip sfxFailed;

	private GameObject buttonLightUnlit;
	private GameObject buttonLightFocused;
	private GameObject buttonLightClicked;

	public bool Flash {
		get { return _flash; }
		set { _flash = value; }
	}

	private void Start() {
		buttonLightUnlit = transform.Find("ButtonLight_Unlit").gameObject;
		buttonLightFocused = transform.Find("ButtonLight_Focused").gameObject;
		buttonLightClicked = transform.Find("ButtonLight_Clicked").gameObject;
		
		buttonLightFocused.SetActive(false);
		buttonLightClicked.SetActive(false);
		
		EventReceiverInput eventReceiver = GetComponent<EventReceiverInput>();
		// Assigned with = rather than +=, so this replaces any tap handler already set on the
		// receiver, while the focus handlers below are added to theirs.
		eventReceiver.OnEventReceiveTapDown = OnEventTap;
		eventReceiver.OnEventReceiveFocusEnter += () =>
		{
			if (!clicked && GameController.Instance.LevelController.CanPuzzleReset) {
				focused = true;
				buttonLightUnlit.SetActive(false);
				buttonLightFocused.SetActive(true);
				buttonLightClicked.SetActive(false);
			}
		};
		eventReceiver.OnEventReceiveFocusStay += () =>
		{
			// Covers hovering that began while a reset was not allowed: once it becomes allowed,
			// the focused light comes on, and the focused check stops this from repeating every
			// frame.
			if (!clicked && GameController.Instance.LevelController.CanPuzzleReset && !focused) {
				focused = true;
				buttonLightUnlit.SetActive(false);
				buttonLightFocused.SetActive(true);
				buttonLightClicked.SetActive(false);
			}
		};
		eventReceiver.OnEventReceiveFocusExit += () =>
		{
			focused = false;
			if (!clicked) {
				buttonLightUnlit.SetActive(true);
				buttonLightFocused.SetActive(false);
				buttonLightClicked.SetActive(false);
			}
		};
	}

	private void Update() {
		if (_flash && GameController.Instance.LevelController.CanPuzzleReset) {
			if (!buttonLightUnlit.GetComponent<Animation>().isPlaying) {
				buttonLightUnlit.GetComponent<Animation>().Play();
			}
		}
		else {
			// Stops the flash and samples its first frame so the unlit light rests in its starting
			// look rather than wherever playback stopped; the clip state is enabled only for the
			// sample.
			buttonLightUnlit.GetComponent<Animation>().Stop();
			buttonLightUnlit.GetComponent<Animation>()["AN_ResetButton_Flash"].enabled = true;
			buttonLightUnlit.GetComponent<Animation>()["AN_ResetButton_Flash"].time = 0;
			buttonLightUnlit.GetComponent<Animation>().Sample();
			buttonLightUnlit.GetComponent<Animation>()["AN_ResetButton_Flash"].enabled = false;
		}
	}

	private void OnEventTap()
	{
		if (!clicked && GameController.Instance.LevelController.CanPuzzleReset) {
			clicked = true;
			buttonLightUnlit.SetActive(false);
			buttonLightFocused.SetActive(false);
			buttonLightClicked.SetActive(true);
			StartCoroutine(OnClickComplete());

			GameController.Instance.LevelController.ResetPuzzle();
			OneShotAudioManager.inst.PlayOn(sfxPressed, transform, Vector3.zero, false, 0.2723810f);
		}
		else {
			OnClickFailed();
		}
	}

	private void OnClickFailed() {
		OneShotAudioManager.inst.PlayOn(sfxFailed, transform, Vector3.zero, false, 0.1f);
	}

	/// <summary>
	/// Runs 0.5 s after a successful tap, then shows the focused or unlit light depending on
	/// whether the pointer is still over the button.
	/// </summary>
	private IEnumerator OnClickComplete() {
		yield return new WaitForSeconds(0.5f);
		clicked = false;
		if (focused) {
			buttonLightUnlit.SetActive(false);
			buttonLightFocused.SetActive(true);
			buttonLightClicked.SetActive(false);
		}
		else {
			buttonLightUnlit.SetActive(true);
			buttonLightFocused.SetActive(false);
			buttonLightClicked.SetActive(false);
		}
	}
}

/*
 * PlayMaker action that queues a voice-over clip on a LevelController layer, choosing the clip by
 * input device: the Gear VR controller clip first, then the joystick clip, then the default clip.
 * With OnlyIfPuzzleWasOutOfSequence set, it finishes without queuing while the puzzle is in
 * sequence. It finishes at once, or, with finishOnAudioComplete, when LevelController invokes
 * OnClipComplete.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Audio)] 
	[Tooltip("Play a specific VO clip")] 
	public class QueueVOClip : FsmStateAction
	{
		[RequiredField]
		public string layer = "Track1";
		[Tooltip("Audio Clip data"), RequiredField] 
		public AudioClip clipData;
		[Tooltip("Controller Audio Clip data")]
		public AudioClip controllerClipData;
		[Tooltip("Gear VR/Oculus Go Audio Clip data")]
		public AudioClip gearGoClipData;
		[Tooltip("Animation type")] 
		public LevelController.VOType voType = LevelController.VOType.Sequence;
		[Tooltip("If all other animations on this layer ")] 
		public bool playImmediately = false;
		[Tooltip("Whether to fire the finish event when the audio completes")] 
		public bool finishOnAudioComplete = false;
		public bool dontPlayIfAudioQueued = false;
		public bool OnlyIfPuzzleWasOutOfSequence = false;
		public float delay = 0;
		
		public override void Reset() {
			layer = "Track1";
			clipData = null;
			voType = LevelController.VOType.Sequence;
			playImmediately = false;
			finishOnAudioComplete = false;
		}
		
		public override void OnEnter() {
			if (OnlyIfPuzzleWasOutOfSequence)
			{
				if (GameController.Instance.LevelController.IsPuzzleInSequence)
				{
					Finish();
					return;
				}
			}

			LevelController levelController = GameController.Instance.LevelController;
			bool controllerConnected = false;

			// Empty entries in Input.GetJoystickNames are skipped, so an array holding only empty
			// names still counts as no controller connected.
			string[] controllerNames = Input.GetJoystickNames();
			for (int i = 0; i < controllerNames.Length; ++i) {
				if (string.IsNullOrEmpty(controllerNames[i])) continue;
				controllerConnected = true;
				break;
			}

			// Each branch also needs its own clip to be set, so a missing alternative falls back
			// to clipData.
			if (PlayerController.controlInputType == PlayerController.InputType.GearVRController && gearGoClipData != null) {
				levelController.VOQueueClip(layer, gearGoClipData, playImmediately, voType, delay, OnClipComplete, dontPlayIfAudioQueued);
			} else if (controllerConnected && controllerClipData != null) {
				levelController.VOQueueClip(layer, controllerClipData, playImmediately, voType, delay, OnClipComplete, dontPlayIfAudioQueued);
			} else {
				levelController.VOQueueClip(layer, clipData, playImmediately, voType, delay, OnClipComplete, dontPlayIfAudioQueued);
			}

			if (!finishOnAudioComplete) {
				Finish();
			}
		}

		void OnClipComplete() {
			Finish();
		}

		/// <summary>
		/// Editor validation: a non-empty string reports that the required clip is missing.
		/// </summary>
		public override string ErrorCheck() {
			return (clipData == null) ? "Clip cannot be null" : string.Empty;
		}
	}
}

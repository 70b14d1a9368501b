/*
 * Counts how many of the listed shape detectors are currently filled, from their enter and exit
 * events. Once the count reaches the list length, it marks the puzzle complete a single time,
 * tells the level and voice-over state machines, and marks each detector complete. SetActive
 * rearms the detectors; SetInactive disables them and ejects what they hold.
 */
using UnityEngine;

public class ShapeTargetsComplete : MonoBehaviour
{
	private bool _complete = false;
	public bool complete { get { return _complete; } }

	public TKShapeDetector[] detectorsRequiredToComplete;
	private int _numberComplete = 0;

	private void Start() {
		foreach (TKShapeDetector detector in detectorsRequiredToComplete) {
			detector.OnDetectorEnter += OnDetectorComplete;
			detector.OnDetectorExit += OnDetectorIncomplete;
		}
	}

	private void OnDisable() {
		_numberComplete = 0;
	}

	public void SetActive() {
		_complete = false;
		foreach (TKShapeDetector detector in detectorsRequiredToComplete) {
			detector.Active = true;
		}
	}

	public void SetInactive() {

		foreach (TKShapeDetector detector in detectorsRequiredToComplete) {
			detector.Active = false;
			detector.EjectConsume();
		}
	}

	private void OnDetectorComplete(Collider other) {
		_numberComplete ++;
		if(_numberComplete == detectorsRequiredToComplete.Length && !_complete) {
			_complete = true;
			PuzzleComplete();
			foreach (TKShapeDetector detector in detectorsRequiredToComplete) {
				detector.SetComplete();
			}
		}
	}

	public void PuzzleComplete() {
		GameController.Instance.LevelFSM.SendEvent("OnPuzzleComplete");
		if (GameController.Instance.VOFSM) {
			GameController.Instance.VOFSM.SendEvent("OnPuzzleComplete");
		}
	}
	
	private void OnDetectorIncomplete(Collider other) {
		// Clamped so extra exit events cannot drive the count below zero.
		_numberComplete = Mathf.Max(_numberComplete - 1, 0);
	}
}

/*
 * Rotates this camera from raw mouse movement each frame, only on Windows and never in Oculus
 * mode. F toggles cursor lock. Start destroys any copy that is not the instance GameController
 * refers to.
 */
using UnityEngine;

public class CameraController : MonoBehaviour {
	
	private Vector3 mousePositionDelta;
	
	private float kCameraRotationSpeed = 200.0f;
	
	private void Start() {
		if (GameController.Instance.CameraController != this) {
			Debug.LogWarning("CameraController already exists, destroying clone!");
			GameObject.Destroy(this.gameObject);
			return;
		}
		
		if (Platform.IsOculusModeEnabled) {
			Screen.lockCursor = true;
		}
	}

	private void Update() {
		TrackMouseMovement();
		UpdateCameraMovement();
	}

	private void TrackMouseMovement() {
		// Mouse Y is negated, so moving the mouse up lowers the X Euler angle and pitches the view
		// upward.
		mousePositionDelta = new Vector3(Input.GetAxisRaw("Mouse X"), -Input.GetAxisRaw("Mouse Y"), 0.0f);
	}

	private void UpdateCameraMovement() {
		if (IsCameraRotationAllowed) {
			transform.localEulerAngles += new Vector3(mousePositionDelta.y * kCameraRotationSpeed * Time.deltaTime, mousePositionDelta.x * kCameraRotationSpeed * Time.deltaTime, 0.0f);
		}
		
		if (Input.GetKeyDown(KeyCode.F)) {
			Screen.lockCursor = !Screen.lockCursor;
		}
	}
	
	private bool IsCameraRotationAllowed {
		get {
			if (Platform.IsOculusModeEnabled) {
				return false;
			}
			// Rotation runs when the cursor is locked and the right button is up, or unlocked and
			// the right button is held, so holding the right button reverses the effect of the
			// lock.
			if (Platform.IsWindowsPlatform && Screen.lockCursor && !Input.GetMouseButton(1)) return true;
			if (Platform.IsWindowsPlatform && !Screen.lockCursor && Input.GetMouseButton(1)) return true;
			return false;
		}
	}

}

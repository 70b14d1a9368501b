/*
 * Lets an object be put back at a stored local pose on puzzle reset: it registers with the level
 * controller while enabled, UpdateResetPosition records the current local position and rotation,
 * and Reset restores them.
 */
using UnityEngine;

public class Resettable : MonoBehaviour
{
	[HideInInspector]
	public Vector3 resetLocalPosition;
	[HideInInspector]
	public Quaternion resetLocalRotation;
	[HideInInspector]
	public Vector3 resetLocalScale;

	private void OnEnable() {
		GameController.Instance.LevelController.SetResettableActive(this);
	}

	private void OnDisable() {
		if (GameController.Instance != null) {
			GameController.Instance.LevelController.SetResettableInactive(this);
		}
	}

	public void UpdateResetPosition() {
		resetLocalPosition = transform.localPosition;
		resetLocalRotation = transform.localRotation;
	}

	public void Reset() {
		OneShotParticleSystemManager.inst.PlayAt("FX_Reset", transform.position);

		transform.localPosition = resetLocalPosition;
		transform.localRotation = resetLocalRotation;
		
		// Velocities are cleared only on non-kinematic bodies; afterwards the body is made
		// non-kinematic again unless the puzzle is already complete.
		if (GetComponent<Rigidbody>() && !GetComponent<Rigidbody>().isKinematic) {
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		}
		
		if (!GameController.Instance.LevelController.CurrentPuzzleComplete && GetComponent<Rigidbody>()) {
			GetComponent<Rigidbody>().isKinematic = false;
		}
		
		OneShotParticleSystemManager.inst.PlayAt("FX_Reset", transform.position);
	}
}

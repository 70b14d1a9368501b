/*
 * Marks a target plane with an optional detection volume, found as a child named Volume when
 * unassigned; IsColliderInVolume accepts every collider when there is none. The editor gizmo draws
 * the plane as a flat translucent box.
 */
using UnityEngine;

public class TKTargetPlane : MonoBehaviour
{
	public TKShapeDetector cullVolume;
	public bool clampMaxOnly;

	private void Start() {
		if (cullVolume == null && transform.Find("Volume")) {
			cullVolume = transform.Find("Volume").GetComponent<TKShapeDetector>();
		}
	}

	private void OnDrawGizmos() { GizmoDrawPlane(); }
	private void GizmoDrawPlane() {
		Vector3 scale = transform.lossyScale;
		scale.z = 0f;
		Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
		Gizmos.color = new Color(0.75f, 0, 0, 0.25f);
		Gizmos.DrawCube(Vector3.zero, scale);
	}
	
	public bool IsColliderInVolume(Collider collider) {
		if (cullVolume == null) return true;
		return cullVolume.IsColliderDetected(collider);
	}
}

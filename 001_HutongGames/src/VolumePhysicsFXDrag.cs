using UnityEngine;
using System.Collections.Generic;

public class VolumePhysicsFXDrag : MonoBehaviour {
	[Range(0f, 1f)]
	public float damping = 0.1f;

	// Use this for initialization
	void Start () {
	}

	private List<Rigidbody> rigidbodies = new List<Rigidbody>();
	private void LateUpdate() {
		foreach (Rigidbody rb in rigidbodies) {
			ApplyDrag(rb);
		}
	}
	private void ApplyDrag(Rigidbody rb){
		// Drag proportional to velocity squared. For example, at speed 4 with damping 0.1 the
		// acceleration is 1.6 opposing motion.
		float sqrMag = rb.velocity.sqrMagnitude * damping;
		var force = sqrMag * -rb.velocity.normalized;
		rb.AddForce(force, ForceMode.Acceleration);
		Debug.DrawRay(rb.position, force);
		 
	}
	#region trigger shit
	private void OnTriggerEnter(Collider other){
		if (other.gameObject.layer != LayerMask.NameToLayer ("LayerTKInteractive")) //Only registers LayerTKInteractive
			return;

		// A second enter from the same body adds a duplicate, and Remove clears only one copy.
		rigidbodies.Add (other.GetComponent<Rigidbody>());
	}
	
	private void OnTriggerExit(Collider other){
		if (other.gameObject.layer != LayerMask.NameToLayer ("LayerTKInteractive")) //Only registers LayerTKInteractive
			return;

		rigidbodies.Remove (other.GetComponent<Rigidbody>());
	}
	#endregion

	private void OnDrawGizmos ()
	{
		Color waterColor = Color.green;
		waterColor.a = 0.2f;
		
		Gizmos.color = waterColor;
		Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
		Gizmos.DrawCube (Vector3.zero, GetComponent<BoxCollider> ().size);
	}
}

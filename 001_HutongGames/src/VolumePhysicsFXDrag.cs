using UnityEngine;
using System.Collections.Generic;

public class VolumePhysicsFXDrag : MonoBehaviour {
	[Range(0f, 1f)]
	public float damping = 0.1f;

	// Use this for initialization
	void Start () {
	}

	private List<Rigidbody> rigidbodies = new List<Rigidbody>();
	private void FixedUpdate() {
		// A body destroyed inside the volume gets no exit event.
		rigidbodies.RemoveAll(rb => rb == null);
		// A body listed once per collider inside is still slowed once.
		foreach (Rigidbody rb in new HashSet<Rigidbody>(rigidbodies)) {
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

		// Each collider of a body adds an entry, and its exit removes one.
		rigidbodies.Add (other.attachedRigidbody);
	}
	
	private void OnTriggerExit(Collider other){
		if (other.gameObject.layer != LayerMask.NameToLayer ("LayerTKInteractive")) //Only registers LayerTKInteractive
			return;

		rigidbodies.Remove (other.attachedRigidbody);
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

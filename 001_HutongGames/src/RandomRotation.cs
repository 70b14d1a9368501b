using UnityEngine;

public class RandomRotation : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
		// Random spin of up to 1 rad/s on each axis. A Rigidbody is required on this object.
		GetComponent<Rigidbody>().angularVelocity = Random.insideUnitSphere;

	}
	
}

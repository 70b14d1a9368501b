using UnityEngine;

public class DeleteBall : MonoBehaviour {

	void OnTriggerEnter (Collider other){
		if (other.CompareTag("TagTKInteractive")){
			// This destroys only the Collider component; the GameObject stays.
			Destroy(other);
		}
	}
}

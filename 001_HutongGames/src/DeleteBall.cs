/*
 * Destroys any object tagged TagTKInteractive that enters this trigger.
 */
using UnityEngine;

public class DeleteBall : MonoBehaviour {

	void OnTriggerEnter (Collider other){
		if (other.CompareTag("TagTKInteractive")){
			Destroy(other.gameObject);
		}
	}
}

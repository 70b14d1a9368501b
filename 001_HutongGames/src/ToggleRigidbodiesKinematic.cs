/*
 * Each time it is enabled, collects this object and every descendant carrying a non-kinematic
 * Rigidbody. SetKinematic then sets isKinematic on that collected set.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleRigidbodiesKinematic : MonoBehaviour
{
    private List<GameObject> rigidbodies = new List<GameObject>();

    void Start()
    {

    }

	void OnEnable()
    {
		RGetChildGameObjectsWithNonKinematicRigidbodies(gameObject);
	}

	public void SetKinematic(bool value)
    {
		foreach (var go in rigidbodies) {
			go.GetComponent<Rigidbody>().isKinematic = value;
		}
	}

	/// <summary>
	/// Walks the transform hierarchy depth-first, visiting each object before its children.
	/// </summary>
	void RGetChildGameObjectsWithNonKinematicRigidbodies(GameObject gameObject)
    {
		if (gameObject.GetComponent<Rigidbody>() != null && gameObject.GetComponent<Rigidbody>().isKinematic == false)
        {
			rigidbodies.Add(gameObject);
		}
		foreach (Transform child in gameObject.transform)
        {
			RGetChildGameObjectsWithNonKinematicRigidbodies(child.gameObject);
		}
	}
}

using UnityEngine;

/// <summary>
/// Toggles rigidebody constraints upon trigger entry.
/// </summary>
public class RBConstraintsTrigger : MonoBehaviour 
{
	// Properties to lock:
	public Rigidbody[] rigidbodiesToLock;
	public RigidbodyConstraints[] constraints;
	RigidbodyConstraints rbConstraints;

	public bool triggerAllObjectsInCollider = true;
	
	// Use this for initialization
	void Start () {
		// Constraint flags are ORed together. An empty array leaves None, which frees every axis.
		rbConstraints = 0;
		
		foreach(var cons_item in constraints){
			rbConstraints = rbConstraints | cons_item;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	// Trigger Stuff
	void OnTriggerEnter (Collider other) {
		
		// Either any entering body is locked, or only bodies listed in rigidbodiesToLock.
		if(triggerAllObjectsInCollider)
		{
			Rigidbody rBody = other.GetComponent<Rigidbody>();
			
			if(rBody){
				rBody.constraints = this.rbConstraints;
			}

		}
		else
		{
			foreach(Rigidbody rb in this.rigidbodiesToLock)
			{
				if(other.gameObject.GetComponent<Rigidbody>() != rb){
					continue;
				}
				
				Rigidbody rBody = other.GetComponent<Rigidbody>();
				
				if(rBody){
					rBody.constraints = this.rbConstraints;
				}
			}
		}
	}
}

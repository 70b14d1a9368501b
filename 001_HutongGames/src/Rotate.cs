using UnityEngine;

public class Rotate : MonoBehaviour {
	public Vector3 rotation = Vector3.zero;
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(rotation * Time.deltaTime);
	}
	
	/// <summary>
	/// When the component is disabled, the body is set non-kinematic and keeps spinning at the same
	/// rate, expressed in the local frame.
	/// </summary>
	void OnDisable()
	{
		if(GetComponent<Rigidbody>() && enabled == false)
		{
			GetComponent<Rigidbody>().isKinematic = false;
			GetComponent<Rigidbody>().angularVelocity = transform.localRotation * rotation * Mathf.Deg2Rad;
		}
	}
}

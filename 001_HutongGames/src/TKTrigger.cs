/*
 * Sends eventName to both the level FSM and the VOFSM when the detector on a child named Volume
 * reports a collider entering. Start copies that child's box as a scaled trigger here, sets the
 * shape type the detector accepts, and subscribes the handler.
 */
using UnityEngine;

/// <summary>
/// When a TKObject enter the volume, it will call fire event
/// </summary>
public class TKTrigger : MonoBehaviour {
	private TKShapeDetector cullVolume;
	public bool disableAfterEventFired = false;
	private PlayerController _playerController;
	public TKInterativeObject.ShapeType shapeType = TKInterativeObject.ShapeType.Any;
	public string eventName;
	public GameObject specificGameObject;
	// Use this for initialization
	void Start () {
		if (cullVolume == null) {
			if (transform.Find ("Volume")) {
				cullVolume = transform.Find ("Volume").GetComponent<TKShapeDetector> ();
				var newCollider = gameObject.AddComponent<BoxCollider> () as BoxCollider;
				newCollider.center = (cullVolume.GetComponent<Collider> () as BoxCollider).center;
				Vector3 colliderSize = Vector3.zero;
				colliderSize.x = (cullVolume.GetComponent<Collider> () as BoxCollider).size.x * cullVolume.transform.localScale.x;
				colliderSize.y = (cullVolume.GetComponent<Collider> () as BoxCollider).size.y* cullVolume.transform.localScale.y;
				colliderSize.z = (cullVolume.GetComponent<Collider> () as BoxCollider).size.z* cullVolume.transform.localScale.z;
				newCollider.size = colliderSize;
				
				newCollider.isTrigger = true;
			}
		}
		cullVolume.desiredType = shapeType;
		// An empty event name never fires. A set specificGameObject limits firing to that object.
		// With disableAfterEventFired the object deactivates after firing.
		cullVolume.OnDetectorEnter += delegate(Collider other) {
			if(!string.IsNullOrEmpty(eventName)){
				if(specificGameObject == null || specificGameObject == other.gameObject){
					GameController.Instance.LevelFSM.SendEvent(eventName);
					GameController.Instance.VOFSM.SendEvent(eventName);
					gameObject.SetActive(!disableAfterEventFired);
				}
			}
		};
	}
	
	void OnDrawGizmos(){
		Gizmos.color = Color.cyan;
		Gizmos.DrawSphere (transform.position, 0.1f);
	}
	
	
	/// <summary>
	/// With no cull volume this returns true for any collider.
	/// </summary>
	public bool IsColliderInVolume(Collider collider){
		if (cullVolume == null) {
			return true;
		}
		
		return cullVolume.IsColliderDetected (collider);
	}
}

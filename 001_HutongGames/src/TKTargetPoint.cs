/*
 * Pulls rigidbodies toward this transform with a damped spring every physics step, and can also
 * spring their rotation toward this rotation or toward their nearest 90-degree orientation.
 * effectType picks the targets: either the player's held object, only while this is the player's
 * focused target point, or the colliders the cull volume reports. Every target must also pass
 * IsColliderInVolume. Start caches the player controller that FixedUpdate reads, and may build the
 * cull volume from a child named Volume.
 */
using UnityEngine;

/// <summary>
/// Attraction point (target point)
/// </summary>
public class TKTargetPoint : MonoBehaviour {
	/// <summary>
	/// In E_OnlyWhenReleased, bodies in the volume are solved only while the held object is not in
	/// the volume; E_Always solves them regardless.
	/// </summary>
	public enum TargetPointEffectType
	{
		E_OnlyWhenTKed,
		E_OnlyWhenReleased,
		E_Always
	}
	public TKShapeDetector cullVolume;

	private PlayerController _playerController;
	public TKTargetPoint.TargetPointEffectType effectType = TKTargetPoint.TargetPointEffectType.E_OnlyWhenTKed;
	#region Spring Tightness & damping values editor values
	public float springTightnessLinear = 500.0f;
	public float springDampingLinear = 20.0f;

	public float springTightnessAngular = 200.0f;
	public float springDampingAngular = 40.0f;
	#endregion
	public bool useForceAngular = false;
	public bool useForceLinear = true;

	public bool useNearest90 = false;
	public bool blockLineOfSightTests = false;
	public bool affectSingleShape = false;
	/// <summary>
	/// Local axis that are affected by linear force
	/// </summary>
	public bool affectLinearAxisX = true;
	public bool affectLinearAxisY = true;
	public bool affectLinearAxisZ = true;
	/// <summary>
	/// Only when no cull volume is assigned and a child named Volume exists: that child's detector
	/// is used and a trigger box matching its box is added here. The size is multiplied by the
	/// child's local scale, e.g. size (1,2,1) on a child scaled (2,1,1) gives (2,2,1), while the
	/// center is copied unscaled.
	/// </summary>
	void Start (){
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
		_playerController = GameController.Instance.PlayerController;
	}

	/// <summary>
	/// Force = -tightness * offset - damping * velocity, with the offset measured from this point
	/// to the body. Example: a body 0.1 above the point and at rest, with default values, gets
	/// (0,-50,0). The axis switches zero world-space components.
	/// </summary>
	private Vector3 _CalculateForceLinear(GameObject go){
		float springTighness = springTightnessLinear;
		float springDamping = springDampingLinear;

		var deltaPosition = go.transform.position - transform.position;

		var deltaVelocity = go.GetComponent<Rigidbody>().velocity;
		var force = -springTighness*deltaPosition - springDamping*deltaVelocity;
		
		if (!affectLinearAxisX)
			force.x = 0;
		
		if (!affectLinearAxisY)
			force.y = 0;
		
		if (!affectLinearAxisZ)
			force.z = 0;
		
		return force;
	}

	/// <summary>
	/// Builds a turning vector from the rotations that carry the body's forward and up onto the
	/// target's forward and up, then subtracts damping times the current angular velocity.
	/// </summary>
	private Vector3 _CalculateForceAngular(GameObject go, Quaternion targetRotation){
		float springTighness = springTightnessAngular;
		float springDamping = springDampingAngular;

		var deltaVelocity = go.GetComponent<Rigidbody>().angularVelocity;

		Vector3 angularDisplacement = Quaternion.FromToRotation (go.transform.forward, targetRotation * Vector3.forward) * Vector3.forward;
		Vector3 upDisplacement = Quaternion.FromToRotation (go.transform.up, targetRotation * Vector3.up) * Vector3.up;
		angularDisplacement = Vector3.Cross(angularDisplacement, Vector3.forward) + Vector3.Cross(upDisplacement, Vector3.up);

		return -springTighness*angularDisplacement - springDamping*deltaVelocity;
	}
	 
	
	
	void FixedUpdate () {
		// Nothing is applied on a step where the level has just been reset.
		if (GameController.Instance.LevelController.JustReset == true)
			return;

		if(effectType == TargetPointEffectType.E_OnlyWhenTKed){
			if(_playerController.FocusedTKTargetPoint != this)
				return;
			
			SolveObject(_playerController.TKObject);
		}
		else{
			// Null entries are skipped. With affectSingleShape, only the first collider that gets
			// solved is handled each step.
			foreach(var collider in cullVolume.CollidersInDetector){
				if(collider == null)
					continue;
				
				// This test does not depend on the loop's collider, so a held object inside the
				// volume makes every collider be skipped.
				if(effectType == TargetPointEffectType.E_OnlyWhenReleased){
					GameObject tkObject = _playerController.TKObject;
					if(tkObject != null){
						if(IsColliderInVolume(tkObject.GetComponent<Collider>()))
							continue;
					}
				}
				
				GameObject actionFigure = collider.gameObject;
				
				if(actionFigure != null){
					SolveObject (actionFigure);
					if(affectSingleShape)
					{
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Volume membership is checked again here, so the held object gets no force once it is outside
	/// the volume. Linear and angular parts are switched independently.
	/// </summary>
	void SolveObject(GameObject gameObject){
		if(gameObject == null)
			return;
		
		if(IsColliderInVolume(gameObject.GetComponent<Collider>()) == false)
			return;
		
		if(useForceLinear){
			gameObject.GetComponent<Rigidbody>().AddForce(this._CalculateForceLinear(gameObject));
		}
		
		if (useForceAngular) {
			if(!useNearest90){
				gameObject.GetComponent<Rigidbody>().AddTorque(this._CalculateForceAngular(gameObject, transform.rotation));
			}
			else{
				// Snaps the body's own Euler angles to the nearest multiple of 90, e.g.
				// (10,95,316) becomes (0,90,360), and springs toward that orientation.
				Vector3 euler = gameObject.transform.eulerAngles;
				euler.x = Mathf.Round(euler.x / 90f) * 90f;
				euler.y = Mathf.Round(euler.y / 90f) * 90f;
				euler.z = Mathf.Round(euler.z / 90f) * 90f;
				gameObject.GetComponent<Rigidbody>().AddTorque(this._CalculateForceAngular(gameObject, Quaternion.Euler(euler)));
			}
		}
	}
	
	void OnDrawGizmos(){
		Gizmos.color = Color.magenta;
		Gizmos.DrawSphere (transform.position, 0.1f);
	}


	/// <summary>
	/// With no cull volume this returns true, so every object passes.
	/// </summary>
	public bool IsColliderInVolume(Collider collider){
		if (cullVolume == null) {
			return true;
		}

		return cullVolume.IsColliderDetected (collider);
	}
}

/*
 * Floats rigidbodies that carry BuoyancyPoints inside this box trigger, and plays water sounds
 * when they enter and when they speed up suddenly. OnTriggerEnter filters by layer, ignores
 * colliders it already holds, plays an entry sound for any body, and registers a BuoyObjectInfo
 * for bodies with BuoyancyPoints. OnTriggerExit removes that registration. Each FixedUpdate drops
 * entries whose interactive object is gone. It then pushes each remaining body up at those of its
 * points that lie below a wave on the box's top face.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Applies buoyancy forces based
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class VolumePhysicsFXBuoyancy : MonoBehaviour {
	
	public float kDamping = .2f;
	public float kDampingTK = 4f;
	public float waterDensity = 1000.0f;

	public float entryVelocityFast;
	public float entryMaxVolumeVelocity;
	public float deltaV;
	public float deltaVMax;
	public float deltaVSoundCD;
	public float pitchRange;
	public float massMin;
	public float massMax;

	private BoxCollider _boxCollider;
	private PlayerController _playerController;

	private List<BuoyObjectInfo> buoysInVolume = new List<BuoyObjectInfo>();
	private HashSet<Collider> colliders = new HashSet<Collider>();

	void Start(){
		_boxCollider = GetComponent<BoxCollider> ();
		_playerController = GameController.Instance.PlayerController;
	}

	private void FixedUpdate () {
		buoysInVolume.RemoveAll(buoy => buoy.tkObject == null);

		for (int i = buoysInVolume.Count, n = 0; n < i; n++) {
			ApplyBuoyancy (buoysInVolume[n]);
		}
	}

	private float ComputeWaterLevel(){
		return 0;
	}

	/// <summary>
	/// Mass maps linearly to pitch, heavier gives lower: massMin gives 1 + pitchRange/2, the
	/// midpoint gives 1, and massMax gives 1 - pitchRange/2. Masses outside the range are clamped.
	/// </summary>
	float GetPitchForMass(float mass) {
		return 1 + pitchRange*-(Mathf.Clamp01((mass - massMin)/(massMax - massMin)) - 0.5f);
	}

	private void ApplyBuoyancy(BuoyObjectInfo info){
		// The held object gets kDampingTK instead of kDamping, so with the defaults it is damped
		// 20 times harder.
		var damping = _playerController.TKObject == info.tkObject.gameObject ? kDampingTK : kDamping;

		// Full lift is water density times gravity times the body's volume (mass / density), split
		// evenly over its points. A 10 kg body of density 500 has volume 0.02, which gives 1000 *
		// 9.81 * 0.02 = 196.2 N, or about 24.5 N per point with 8 points.
		var buoyancyForcePerPoint = waterDensity*
			Mathf.Abs(Physics.gravity.y) *
				info.buoyancyPoints.Volume;

		var buoyancyForceComposite = new Vector3 (0, buoyancyForcePerPoint, 0)/info.buoyancyPoints.PointNum;
		var magnifyForces = info.tkObject.CanBeLifted();
		var isSubmerged = true;
			foreach (var buoyancyPointInLocal in info.buoyancyPoints.Points) {
			var buoyancyPointInWorld = info.transform.TransformPoint(buoyancyPointInLocal);
			var waterHeight = GetWaterLevelAt(buoyancyPointInWorld);
			// A point counts as wet once its bottom, one half-height below it, is under the
			// surface.
			var pointRelativeHeight = buoyancyPointInWorld.y - info.buoyancyPoints.PointsHalfHeight;
				
			if (pointRelativeHeight < waterHeight) {

				// Surface level with the point gives 0.5, one half-height above gives 1, one below
				// gives 0. The lift then scales by the square root of this value.
				float percentageSubmerged = Mathf.Clamp01((waterHeight - buoyancyPointInWorld.y) / (info.buoyancyPoints.PointsHalfHeight * 2) + 0.5f);
				// For liftable objects, mul grows with the depth of the point's bottom and caps at
				// 1 from 0.8 deep, e.g. 0.4 deep gives 0.5. Otherwise mul is 1.
				var mul = Mathf.Clamp(Mathf.Abs(buoyancyPointInWorld.y - info.buoyancyPoints.PointsHalfHeight - waterHeight), 0f ,0.8f) * 1.25f;

				if (!magnifyForces) {
					mul = 1f;
				}

				var v = info.rigidbody.GetPointVelocity(buoyancyPointInWorld);
				// Damping opposes the point's velocity, scaled by damping and mass. mul scales the
				// damping and the lift alike.
				var deltaVelocity = -v * damping * info.rigidbody.mass;
				var forceApplied = (deltaVelocity + Mathf.Sqrt 
				                    (percentageSubmerged)*buoyancyForceComposite) * mul;

				info.rigidbody.AddForceAtPosition(forceApplied, buoyancyPointInWorld);
				
			
			} else {
				// A single point above the surface marks the object as not submerged.
				isSubmerged = false;
			}
		}

		info.tkObject.isSubmerged = isSubmerged;
		var sqrVelocity = info.rigidbody.velocity.sqrMagnitude;

		// At most one movement sound per deltaVSoundCD seconds. It plays when squared speed rose
		// by more than deltaV squared since the previous step. Its volume runs from 0 at deltaV
		// squared to 1 at deltaVMax squared.
		if (Time.fixedTime - info.lastDeltaVSound > deltaVSoundCD) {
			float deltaVMin = deltaV * deltaV;

			if (sqrVelocity - info.lastSqrVelocity > deltaVMin) {
				OneShotAudioManager.inst.PlayAt("water_movement", info.transform.position, false, Mathf.Min(1, (sqrVelocity - deltaVMin)/(deltaVMax*deltaVMax - deltaVMin)), GetPitchForMass(info.rigidbody.mass));
				info.lastDeltaVSound = Time.fixedTime;
			}
		}

		// Stored every step, so the rise is measured per physics step.
		info.lastSqrVelocity = sqrVelocity;
	}

	private float WaterLevel {
		get {
			return _boxCollider.bounds.center.y + _boxCollider.bounds.extents.y;
		}
	}

	/// <summary>
	/// The surface is the box top plus a moving sine along world x with amplitude 0.15, e.g. a top
	/// at 2 gives heights from 1.85 to 2.15.
	/// </summary>
	private float GetWaterLevelAt(Vector3 pointWS) {
		Bounds bounds = _boxCollider.bounds;
		float waterLevel = bounds.center.y + bounds.extents.y;
		return waterLevel + Mathf.Sin(pointWS.x + Time.time*1.8f)*0.15f;
	}
	
	#region rigidbodies

	/// <summary>
	/// Holds what ApplyBuoyancy needs for one body plus its sound timing.
	/// </summary>
	private class BuoyObjectInfo {
		public Rigidbody rigidbody;
		public BuoyancyPoints buoyancyPoints;
		public Transform transform;
		public float lastSqrVelocity;
		public float lastDeltaVSound;
		public TKInterativeObject tkObject;
	}

	
	private void OnTriggerEnter(Collider other){
		if (other.gameObject.layer != LayerMask.NameToLayer ("LayerTKInteractive") && other.gameObject.layer != LayerMask.NameToLayer ("LayerTKGlass"))
			return;

		// The HashSet makes a repeated enter for the same collider do nothing until its exit
		// removes it.
		if (!colliders.Add (other)) {
			return;
		}

		var otherRb = other.GetComponent<Rigidbody>();
		if (otherRb != null) {
			float sqrVelocity = otherRb.velocity.sqrMagnitude;
			float entryVSqr = entryVelocityFast * entryVelocityFast;

			// Fast entries use the fast splash, scaled from entryVelocityFast up to
			// entryMaxVolumeVelocity. Slow ones play at squared speed over squared threshold, e.g.
			// half the threshold speed gives 0.25.
			if (sqrVelocity >= entryVSqr) {
				float maxSqrVelocity = entryMaxVolumeVelocity * entryMaxVolumeVelocity;
				OneShotAudioManager.inst.PlayAt("water_entry_fast", other.transform.position, false,
					Mathf.Min(1, (sqrVelocity - entryVSqr) / (maxSqrVelocity - entryVSqr)), GetPitchForMass(otherRb.mass));
			} else {
				OneShotAudioManager.inst.PlayAt("water_entry_slow", other.transform.position, false,
				                                                      sqrVelocity/entryVSqr, GetPitchForMass(other.GetComponent<Rigidbody>().mass));
			}

			var buoyancyPoints = other.GetComponent<BuoyancyPoints>();
			if(buoyancyPoints != null){
				BuoyObjectInfo info = new BuoyObjectInfo(){
					rigidbody = otherRb,
					buoyancyPoints = buoyancyPoints,
					transform = other.transform,
					tkObject = other.GetComponent<TKInterativeObject>(),
					lastSqrVelocity = sqrVelocity			
				};

				// Each volume holding the object adds one, so overlapping volumes stack.
				info.tkObject.numWaterVolumes++;

				buoysInVolume.Add(info);
			}
		}
	}
	
	private void OnTriggerExit(Collider other){
		if (other.gameObject.layer != LayerMask.NameToLayer ("LayerTKInteractive") && other.gameObject.layer != LayerMask.NameToLayer ("LayerTKGlass"))
			return;

		Rigidbody otherRB = other.GetComponent<Rigidbody>();
		if(otherRB != null) {
			// Matched by rigidbody: the first entry for that body is removed, its count
			// decremented and its submerged flag cleared.
			int index = buoysInVolume.FindIndex (info => info.rigidbody == otherRB);
			if(index != -1){
				buoysInVolume[index].tkObject.numWaterVolumes--;
				buoysInVolume[index].tkObject.isSubmerged = false;
				buoysInVolume.RemoveAt(index);
			}
		}

		colliders.Remove (other);
	}
	#endregion

	#region from example that draws box in scenemna

	private void OnDrawGizmos ()
	{
		_boxCollider = GetComponent<BoxCollider>();
		Color waterColor = Color.blue;
		waterColor.a = 0.2f;
		
		Gizmos.color = waterColor;
		Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
	}
	#endregion
}

/*
 * Holds per-object settings for telekinetic handling (shape, weight, lift and throw permissions,
 * force limits) and state that other code reads about it. Start records the start rotation, taken
 * from a reference transform when one is set, adds a physics audio component and caches the
 * CollisionState. Touching, or entering the trigger of, a MakeKinematic material makes the
 * rigidbody kinematic.
 */
using UnityEngine;

public class TKInterativeObject : MonoBehaviour
{
	private bool _tkAllowed = true;
	public bool TKAllowed { get { return _tkAllowed; } set { _tkAllowed = value; } }
	public enum ShapeType { Cube, Sphere, Triangle, Rectangle, Any }
	public ShapeType type;
	public enum Weight { Lightweight, Medium, Heavy }
	public Weight weight;
	public bool axisAlign = true;
	public bool canBeDestroyed = true;
	public float playerTKForceMultiplier = 1;
	public float playerTKForceMultiplerAngular = 1;
	public bool canBeThrown = true;
	public bool canBeLifted = true;

	public Transform startRotationReference;
	public bool alignToStartRotation = false;
	private Quaternion startRotation;

	public Vector3 maxForceAllowed = new Vector3(10000, 10000, 10000);
	public bool forceHighlightWhenKinematic = false;

    private CollisionState collisionState;
	[HideInInspector]
	public int numWaterVolumes = 0;
	[HideInInspector]
	public bool isSubmerged = false;

	public bool IsInWaterVolume {
		get { return numWaterVolumes > 0; }
	}

	public bool AlignToStartRotation {
		get { return alignToStartRotation; }
		set { alignToStartRotation = value; }
	}

	public Quaternion StartRotation {
		get { return startRotation; }
	}

	public void Start() {
		startRotation = transform.rotation;
		if (startRotationReference != null) {
			startRotation = startRotationReference.rotation;
		}
		
		gameObject.AddComponent<OneShotAudioManager.PhysicsAudio>();

        collisionState = GetComponent<CollisionState>();
    }

	/// <summary>
	/// Needs a CollisionState on the same object, cached in Start; lifting is refused when the flag
	/// is off or a heavy object rests on top.
	/// </summary>
	public bool CanBeLifted() {
		if (!canBeLifted) return false;
		return !collisionState.IsHeavyObjectOnTop;
	}

	private void OnTriggerEnter(Collider other) {
		TKMaterial material = other.gameObject.GetComponent<TKMaterial>();
		if (material != null && material.type == TKMaterial.TKType.MakeKinematic) {
			gameObject.GetComponent<Rigidbody>().isKinematic = true;
		}
	}

	private void OnCollisionEnter(Collision collision) {
		TKMaterial material = collision.gameObject.GetComponent<TKMaterial>();
		if (material != null && material.type == TKMaterial.TKType.MakeKinematic) {
			gameObject.GetComponent<Rigidbody>().isKinematic = true;
		}
	}
}

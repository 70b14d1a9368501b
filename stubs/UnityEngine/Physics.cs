// Stand-in for UnityEngine's physics types (rigidbodies, box colliders, collisions, ray queries, layers), for this project's scripts.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public RigidbodyConstraints constraints { get; set; }

		// Forces and torques added since the last fixed step, indexed by ForceMode; the physics step consumes them.
		internal Vector3[] pendingForce = new Vector3[4];
		internal Vector3[] pendingTorque = new Vector3[4];
		internal bool sleeping;

		Vector3? _centerOfMass;

		// Until set, the centre of the body's own box collider (local space), as Unity derives it from the colliders.
		public Vector3 centerOfMass {
			get {
				if (_centerOfMass.HasValue)
					return _centerOfMass.Value;
				var box = GetComponent<BoxCollider>();
				return box != null ? box.center : Vector3.zero;
			}
			set { _centerOfMass = value; }
		}

		public Vector3 position {
			get { return transform.position; }
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			pendingForce[(int)mode] += force;
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
			pendingTorque[(int)mode] += torque;
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position) {
			pendingForce[(int)ForceMode.Force] += force;
			pendingTorque[(int)ForceMode.Force] += Vector3.Cross(position - transform.TransformPoint(centerOfMass), force);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) {
			return velocity + Vector3.Cross(angularVelocity, worldPoint - transform.TransformPoint(centerOfMass));
		}

		public void WakeUp() {
			sleeping = false;
		}
	}

	public abstract class Collider : Component
	{
		public bool isTrigger { get; set; }

		// World-space axis-aligned box around the collider.
		public abstract Bounds bounds { get; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

		public override Bounds bounds {
			get {
				Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
				Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
				for (int i = 0; i < 8; i++) {
					var corner = new Vector3(
						center.x + size.x * ((i & 1) == 0 ? -0.5f : 0.5f),
						center.y + size.y * ((i & 2) == 0 ? -0.5f : 0.5f),
						center.z + size.z * ((i & 4) == 0 ? -0.5f : 0.5f));
					var p = transform.TransformPoint(corner);
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class Joint : Component
	{
	}

	public struct ContactPoint
	{
		public Vector3 normal { get; internal set; }

		internal ContactPoint(Vector3 normal) {
			this.normal = normal;
		}
	}

	public class Collision
	{
		public Collider collider { get; private set; }
		public ContactPoint[] contacts { get; private set; }
		public Vector3 relativeVelocity { get; private set; }

		public GameObject gameObject {
			get { return collider.gameObject; }
		}

		internal Collision(Collider collider, ContactPoint[] contacts, Vector3 relativeVelocity) {
			this.collider = collider;
			this.contacts = contacts;
			this.relativeVelocity = relativeVelocity;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }

		// The transform of the rigidbody the collider belongs to, or the collider's own when it has none.
		public Transform transform {
			get {
				if (collider == null)
					return null;
				var body = collider.GetComponentInParent<Rigidbody>();
				return body != null ? body.transform : collider.transform;
			}
		}
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
			throw new NotImplementedException();
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			throw new NotImplementedException();
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
			throw new NotImplementedException();
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) {
			throw new NotImplementedException();
		}

		public static bool CheckSphere(Vector3 position, float radius) {
			throw new NotImplementedException();
		}
	}

	public struct LayerMask
	{
		// Reads the project's layer table (comes with the physics runtime).
		public static int NameToLayer(string layerName) {
			throw new NotImplementedException();
		}
	}
}

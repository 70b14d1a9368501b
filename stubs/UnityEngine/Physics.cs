// Stand-in for UnityEngine's physics types (rigidbodies, box colliders, collisions, ray queries, layers), for this project's scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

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
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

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
		readonly Rigidbody body;

		public Collider collider { get; private set; }
		public ContactPoint[] contacts { get; private set; }
		public Vector3 relativeVelocity { get; private set; }

		// The other rigidbody's object, or the other collider's when it has none.
		public GameObject gameObject {
			get { return body != null ? body.gameObject : collider.gameObject; }
		}

		internal Collision(Collider collider, Rigidbody body, ContactPoint[] contacts, Vector3 relativeVelocity) {
			this.collider = collider;
			this.body = body;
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

		// Unity's defaults: contact offset, maximum angular speed (rad/s), friction of the default material, layers a query without mask sees.
		const float contactOffset = 0.01f;
		const float maxAngularVelocity = 7f;
		const float friction = 0.6f;
		const int defaultRaycastLayers = ~(1 << 2);

		// Pairs touching after the last step: trigger pairs map to true, collision pairs to false.
		static Dictionary<Pair, bool> touching = new Dictionary<Pair, bool>();

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (var hit in Cast(origin, 0f, direction, maxDistance, layerMask)) {
				if (!found || hit.distance < hitInfo.distance)
					hitInfo = hit;
				found = true;
			}
			return found;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
			return Cast(origin, 0f, direction, maxDistance, layerMask).ToArray();
		}

		// A collider the sphere overlaps at the start is hit at distance 0, with point zero and normal against the direction.
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) {
			return Cast(origin, radius, direction, maxDistance, layerMask).ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius) {
			foreach (var box in ActiveBoxes()) {
				if ((defaultRaycastLayers & (1 << box.gameObject.layer)) != 0 && (ClosestPoint(box, position) - position).sqrMagnitude <= radius * radius)
					return true;
			}
			return false;
		}

		// Hits in collider order. A ray starting inside a box does not hit it.
		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) {
			var hits = new List<RaycastHit>();
			if (direction.sqrMagnitude == 0f)
				return hits;
			Vector3 dir = direction.normalized;
			foreach (var box in ActiveBoxes()) {
				if ((layerMask & (1 << box.gameObject.layer)) == 0)
					continue;
				if (radius > 0f && (ClosestPoint(box, origin) - origin).sqrMagnitude <= radius * radius) {
					hits.Add(new RaycastHit { collider = box, point = Vector3.zero, normal = -dir, distance = 0f });
					continue;
				}
				float t, tExit;
				Vector3 normal;
				if (!SlabTest(box, origin, dir, radius, out t, out tExit, out normal) || t < 0f)
					continue;
				Vector3 at = origin + dir * t, point = at;
				if (radius > 0f) {
					if (!FirstTouch(box, origin, dir, radius, ref t, tExit))
						continue;
					at = origin + dir * t;
					point = ClosestPoint(box, at);
					if ((at - point).sqrMagnitude > 0f)
						normal = (at - point).normalized;
				}
				if (t <= maxDistance)
					hits.Add(new RaycastHit { collider = box, point = point, normal = normal, distance = t });
			}
			return hits;
		}

		static List<BoxCollider> ActiveBoxes() {
			var boxes = new List<BoxCollider>();
			foreach (var c in Scene.Active<Collider>()) {
				var box = c as BoxCollider;
				if (box != null)
					boxes.Add(box);
			}
			return boxes;
		}

		// The box as world centre, rotation and half extents in world units.
		static void Oriented(BoxCollider box, out Vector3 center, out Quaternion rotation, out Vector3 half) {
			Transform t = box.transform;
			center = t.TransformPoint(box.center);
			rotation = t.rotation;
			Vector3 s = Vector3.Scale(box.size, t.lossyScale) * 0.5f;
			half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
		}

		// Ray against the box grown by radius on each face; t is where it enters (negative when the origin is inside).
		static bool SlabTest(BoxCollider box, Vector3 origin, Vector3 dir, float radius, out float t, out float tOut, out Vector3 normal) {
			Vector3 c, h;
			Quaternion r;
			Oriented(box, out c, out r, out h);
			Quaternion inv = Quaternion.Inverse(r);
			Vector3 o = inv * (origin - c), d = inv * dir;
			float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
			int axis = 0;
			float side = 0f;
			t = tOut = 0f;
			normal = Vector3.zero;
			for (int k = 0; k < 3; k++) {
				float ok = At(o, k), dk = At(d, k), hk = At(h, k) + radius;
				if (Math.Abs(dk) < 1e-12f) {
					if (ok < -hk || ok > hk)
						return false;
					continue;
				}
				float t1 = (-hk - ok) / dk, t2 = (hk - ok) / dk, s = -1f;
				if (t1 > t2) {
					float tmp = t1; t1 = t2; t2 = tmp;
					s = 1f;
				}
				if (t1 > tEnter) {
					tEnter = t1;
					axis = k;
					side = s;
				}
				tExit = Math.Min(tExit, t2);
				if (tEnter > tExit || tExit < 0f)
					return false;
			}
			t = tEnter;
			tOut = tExit;
			normal = r * Axis(axis, side);
			return true;
		}

		// The grown box's corners are square where the swept sphere's are round: between entering and leaving it, find where
		// the sphere first touches the box (the distance from the path to the box is convex, so search its least, then bisect).
		static bool FirstTouch(BoxCollider box, Vector3 origin, Vector3 dir, float radius, ref float t, float tExit) {
			Func<float, float> gap = s => (ClosestPoint(box, origin + dir * s) - (origin + dir * s)).magnitude - radius;
			if (gap(t) <= 1e-5f)
				return true;
			float lo = t, hi = tExit;
			for (int i = 0; i < 40; i++) {
				float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
				if (gap(m1) < gap(m2))
					hi = m2;
				else
					lo = m1;
			}
			hi = (lo + hi) * 0.5f;
			if (gap(hi) > 1e-5f)
				return false;
			lo = t;
			for (int i = 0; i < 30; i++) {
				float mid = (lo + hi) * 0.5f;
				if (gap(mid) <= 0f)
					hi = mid;
				else
					lo = mid;
			}
			t = hi;
			return true;
		}

		static Vector3 ClosestPoint(BoxCollider box, Vector3 p) {
			Vector3 c, h;
			Quaternion r;
			Oriented(box, out c, out r, out h);
			Vector3 l = Quaternion.Inverse(r) * (p - c);
			l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
			return c + r * l;
		}

		static Bounds WorldBox(BoxCollider box) {
			Vector3 c, h;
			Quaternion r;
			Oriented(box, out c, out r, out h);
			Vector3 ax = r * new Vector3(h.x, 0f, 0f), ay = r * new Vector3(0f, h.y, 0f), az = r * new Vector3(0f, 0f, h.z);
			Vector3 e = new Vector3(
				Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
				Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
				Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			return new Bounds(c, e * 2f);
		}

		// One fixed step: integrate the bodies, push dynamic ones out of static and kinematic boxes, then send the contact messages.
		internal static void Simulate(float dt) {
			var velocities = new Dictionary<Rigidbody, Vector3>(Same<Rigidbody>.Comparer);
			var moves = new Dictionary<Rigidbody, Vector3>(Same<Rigidbody>.Comparer);
			foreach (var rb in Scene.Active<Rigidbody>()) {
				moves[rb] = Integrate(rb, dt);
				velocities[rb] = rb.velocity;
			}

			var cols = ActiveBoxes();
			int n = cols.Count;
			var owner = new Rigidbody[n];
			var boxes = new Bounds[n];
			for (int i = 0; i < n; i++) {
				owner[i] = cols[i].GetComponentInParent<Rigidbody>();
				boxes[i] = WorldBox(cols[i]);
			}

			foreach (var entry in moves) {
				var rb = entry.Key;
				if (!rb.isKinematic && rb.GetComponent<Joint>() == null)
					PushOut(rb, entry.Value, cols, owner, boxes);
			}

			var now = new Dictionary<Pair, bool>();
			for (int i = 0; i < n; i++) {
				if (owner[i] == null)
					continue;
				for (int j = 0; j < n; j++) {
					if (owner[j] != null && j <= i || ReferenceEquals(owner[i], owner[j]))
						continue;
					bool trigger = cols[i].isTrigger || cols[j].isTrigger;
					if (!trigger && owner[i].isKinematic && (owner[j] == null || owner[j].isKinematic))
						continue;
					if (Touch(boxes[i], boxes[j], trigger ? 0f : contactOffset))
						now[new Pair(cols[i], cols[j], owner[i], owner[j], boxes[i], boxes[j])] = trigger;
				}
			}

			var active = new HashSet<Collider>(cols, Same<Collider>.Comparer);
			var events = new List<Action>();
			foreach (var entry in touching) {
				bool trigger;
				var p = entry.Key;
				if ((!now.TryGetValue(p, out trigger) || trigger != entry.Value) && active.Contains(p.a) && active.Contains(p.b))
					events.Add(() => Send(p, entry.Value, "Exit", velocities));
			}
			foreach (var entry in now) {
				bool trigger;
				var p = entry.Key;
				string stage = touching.TryGetValue(p, out trigger) && trigger == entry.Value ? "Stay" : "Enter";
				events.Add(() => Send(p, entry.Value, stage, velocities));
			}
			touching = now;
			foreach (var e in events)
				e();
		}

		static Vector3 Integrate(Rigidbody rb, float dt) {
			Vector3[] f = rb.pendingForce, q = rb.pendingTorque;
			if (rb.isKinematic) {
				Array.Clear(f, 0, 4);
				Array.Clear(q, 0, 4);
				return Vector3.zero;
			}
			Transform tr = rb.transform;
			Quaternion rot = tr.rotation;
			float invMass = 1f / Math.Max(rb.mass, 1e-7f);
			Vector3 v = rb.velocity + (f[(int)ForceMode.Force] * invMass + f[(int)ForceMode.Acceleration]) * dt
				+ f[(int)ForceMode.Impulse] * invMass + f[(int)ForceMode.VelocityChange];
			if (rb.useGravity)
				v += gravity * dt;
			Vector3 w = rb.angularVelocity + (ByInertia(rb, rot, q[(int)ForceMode.Force]) + q[(int)ForceMode.Acceleration]) * dt
				+ ByInertia(rb, rot, q[(int)ForceMode.Impulse]) + q[(int)ForceMode.VelocityChange];
			Array.Clear(f, 0, 4);
			Array.Clear(q, 0, 4);

			v *= Math.Max(0f, 1f - rb.drag * dt);
			w *= Math.Max(0f, 1f - rb.angularDrag * dt);
			if (w.magnitude > maxAngularVelocity)
				w = w.normalized * maxAngularVelocity;
			v = Freeze(v, rb.constraints, (int)RigidbodyConstraints.FreezePositionX);
			w = Freeze(w, rb.constraints, (int)RigidbodyConstraints.FreezeRotationX);
			// A body held by a joint stays where it is until the joint is destroyed.
			if (rb.GetComponent<Joint>() != null)
				v = w = Vector3.zero;
			rb.velocity = v;
			rb.angularVelocity = w;

			// Turn about the centre of mass, then carry it along.
			Vector3 com = tr.TransformPoint(rb.centerOfMass);
			float speed = w.magnitude;
			if (speed > 0f)
				tr.rotation = Unit(Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed) * rot);
			Vector3 move = Freeze(com - tr.TransformPoint(rb.centerOfMass) + v * dt, rb.constraints, (int)RigidbodyConstraints.FreezePositionX);
			tr.position += move;
			return move;
		}

		// Torque to angular acceleration through the inertia of the body's box (a unit box without one).
		static Vector3 ByInertia(Rigidbody rb, Quaternion rot, Vector3 torque) {
			if (torque.sqrMagnitude == 0f)
				return torque;
			var box = rb.GetComponent<BoxCollider>() ?? rb.GetComponentInChildren<BoxCollider>();
			Vector3 s = box != null ? Vector3.Scale(box.size, box.transform.lossyScale) : Vector3.one;
			float m = Math.Max(rb.mass, 1e-7f) / 12f;
			Vector3 l = Quaternion.Inverse(rot) * torque;
			l = new Vector3(
				l.x / Math.Max(m * (s.y * s.y + s.z * s.z), 1e-7f),
				l.y / Math.Max(m * (s.x * s.x + s.z * s.z), 1e-7f),
				l.z / Math.Max(m * (s.x * s.x + s.y * s.y), 1e-7f));
			return rot * l;
		}

		// Moves the body out of the static and kinematic boxes its solid boxes overlap or passed through this step,
		// along the face it came in by, and takes away the velocity into that face (with friction along it).
		static void PushOut(Rigidbody rb, Vector3 move, List<BoxCollider> cols, Rigidbody[] owner, Bounds[] boxes) {
			int n = cols.Count;
			for (int pass = 0; pass < 2; pass++) {
				for (int i = 0; i < n; i++) {
					if (!ReferenceEquals(owner[i], rb) || cols[i].isTrigger)
						continue;
					for (int j = 0; j < n; j++) {
						if (cols[j].isTrigger || owner[j] != null && !owner[j].isKinematic)
							continue;
						Vector3 d, normal;
						if (!Separation(boxes[i], move, boxes[j], out d, out normal))
							continue;
						d = Freeze(d, rb.constraints, (int)RigidbodyConstraints.FreezePositionX);
						if (d.sqrMagnitude == 0f)
							continue;
						rb.transform.position += d;
						move += d;
						for (int k = 0; k < n; k++) {
							if (ReferenceEquals(owner[k], rb))
								boxes[k].center += d;
						}
						Respond(rb, normal, boxes[i].extents.magnitude);
					}
				}
			}
		}

		// How far to move box a (which moved by `move` this step) so it no longer overlaps the fixed box s.
		static bool Separation(Bounds a, Vector3 move, Bounds s, out Vector3 d, out Vector3 normal) {
			d = normal = Vector3.zero;
			Vector3 pMin = a.min - move, pMax = a.max - move;
			float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
			int axis = -1;
			for (int k = 0; k < 3; k++) {
				float m = At(move, k);
				if (Math.Abs(m) < 1e-9f) {
					if (At(pMax, k) <= At(s.min, k) || At(pMin, k) >= At(s.max, k))
						return false;
					continue;
				}
				float t0 = (m > 0f ? At(s.min, k) - At(pMax, k) : At(s.max, k) - At(pMin, k)) / m;
				float t1 = (m > 0f ? At(s.max, k) - At(pMin, k) : At(s.min, k) - At(pMax, k)) / m;
				if (t0 > tEnter) {
					tEnter = t0;
					axis = k;
				}
				tExit = Math.Min(tExit, t1);
			}
			if (axis >= 0 && tEnter >= 0f) {
				if (tEnter >= tExit || tEnter > 1f)
					return false;
				bool up = At(move, axis) < 0f;
				normal = Axis(axis, up ? 1f : -1f);
				d = normal * (up ? At(s.max, axis) - At(a.min, axis) : At(a.max, axis) - At(s.min, axis));
				return true;
			}
			// Already inside at the start of the step: out along the axis of least overlap.
			float least = float.PositiveInfinity;
			for (int k = 0; k < 3; k++) {
				float o = Math.Min(At(a.max, k), At(s.max, k)) - Math.Max(At(a.min, k), At(s.min, k));
				if (o <= 0f)
					return false;
				if (o < least) {
					least = o;
					axis = k;
				}
			}
			bool above = At(a.center, axis) >= At(s.center, axis);
			normal = Axis(axis, above ? 1f : -1f);
			d = normal * (above ? At(s.max, axis) - At(a.min, axis) : At(a.max, axis) - At(s.min, axis));
			return true;
		}

		static void Respond(Rigidbody rb, Vector3 normal, float radius) {
			Vector3 v = rb.velocity, w = rb.angularVelocity;
			float vn = Vector3.Dot(v, normal);
			if (vn >= 0f)
				return;
			Vector3 along = v - normal * vn;
			float slide = Mathf.Sqrt(along.sqrMagnitude + w.sqrMagnitude * radius * radius);
			float keep = slide > 0f ? Math.Max(0f, slide + friction * vn) / slide : 0f;
			rb.velocity = Freeze(along * keep, rb.constraints, (int)RigidbodyConstraints.FreezePositionX);
			rb.angularVelocity = w * keep;
		}

		static bool Touch(Bounds a, Bounds b, float margin) {
			for (int k = 0; k < 3; k++) {
				if (At(a.min, k) - margin >= At(b.max, k) || At(b.min, k) - margin >= At(a.max, k))
					return false;
			}
			return true;
		}

		// Enter/Stay/Exit to both sides: collisions to the rigidbody's object (the collider's without one),
		// triggers to the collider's object and its rigidbody's.
		static void Send(Pair p, bool trigger, string stage, Dictionary<Rigidbody, Vector3> velocities) {
			if (trigger) {
				SendTrigger(p.a, p.bodyA, p.b, "OnTrigger" + stage);
				SendTrigger(p.b, p.bodyB, p.a, "OnTrigger" + stage);
				return;
			}
			Vector3 normal = stage == "Exit" ? Vector3.zero : ContactNormal(p.boundsA, p.boundsB);
			Vector3 va = Velocity(p.bodyA, velocities), vb = Velocity(p.bodyB, velocities);
			SendCollision(p.a, p.bodyA, new Collision(p.b, p.bodyB, Contacts(normal), vb - va), "OnCollision" + stage);
			SendCollision(p.b, p.bodyB, new Collision(p.a, p.bodyA, Contacts(-normal), va - vb), "OnCollision" + stage);
		}

		static void SendTrigger(Collider self, Rigidbody body, Collider other, string message) {
			if (self.gameObject != null)
				Messaging.Send(self.gameObject, message, other);
			if (body != null && body.gameObject != self.gameObject)
				Messaging.Send(body.gameObject, message, other);
		}

		static void SendCollision(Collider self, Rigidbody body, Collision collision, string message) {
			var go = body != null ? body.gameObject : self.gameObject;
			if (go != null)
				Messaging.Send(go, message, collision);
		}

		static ContactPoint[] Contacts(Vector3 normal) {
			return normal.sqrMagnitude == 0f ? new ContactPoint[0] : new[] { new ContactPoint(normal) };
		}

		static Vector3 Velocity(Rigidbody rb, Dictionary<Rigidbody, Vector3> velocities) {
			Vector3 v;
			if (rb == null)
				return Vector3.zero;
			return velocities.TryGetValue(rb, out v) ? v : rb.velocity;
		}

		// Normal for the first box: along the axis of least overlap, pointing from the second box towards it.
		static Vector3 ContactNormal(Bounds a, Bounds b) {
			int axis = 0;
			float least = float.PositiveInfinity;
			for (int k = 0; k < 3; k++) {
				float o = Math.Min(At(a.max, k), At(b.max, k)) - Math.Max(At(a.min, k), At(b.min, k));
				if (o < least) {
					least = o;
					axis = k;
				}
			}
			return Axis(axis, At(a.center, axis) >= At(b.center, axis) ? 1f : -1f);
		}

		static float At(Vector3 v, int k) {
			return k == 0 ? v.x : k == 1 ? v.y : v.z;
		}

		static Vector3 Axis(int k, float sign) {
			return new Vector3(k == 0 ? sign : 0f, k == 1 ? sign : 0f, k == 2 ? sign : 0f);
		}

		// Zeroes the components whose freeze flags are set; xFlag is the flag of the x axis, y and z follow it.
		static Vector3 Freeze(Vector3 v, RigidbodyConstraints c, int xFlag) {
			int f = (int)c;
			return new Vector3((f & xFlag) != 0 ? 0f : v.x, (f & xFlag << 1) != 0 ? 0f : v.y, (f & xFlag << 2) != 0 ? 0f : v.z);
		}

		static Quaternion Unit(Quaternion q) {
			float m = Mathf.Sqrt(Quaternion.Dot(q, q));
			return m > 0f ? new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : Quaternion.identity;
		}

		// Two colliders in either order, with what the step knew of them.
		sealed class Pair : IEquatable<Pair>
		{
			internal readonly Collider a, b;
			internal readonly Rigidbody bodyA, bodyB;
			internal readonly Bounds boundsA, boundsB;

			internal Pair(Collider a, Collider b, Rigidbody bodyA, Rigidbody bodyB, Bounds boundsA, Bounds boundsB) {
				this.a = a; this.b = b;
				this.bodyA = bodyA; this.bodyB = bodyB;
				this.boundsA = boundsA; this.boundsB = boundsB;
			}

			public bool Equals(Pair o) {
				return o != null && (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b) || ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
			}

			public override bool Equals(object o) { return Equals(o as Pair); }

			public override int GetHashCode() {
				return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
			}
		}

		sealed class Same<T> : IEqualityComparer<T> where T : class
		{
			internal static readonly Same<T> Comparer = new Same<T>();
			public bool Equals(T x, T y) { return ReferenceEquals(x, y); }
			public int GetHashCode(T o) { return RuntimeHelpers.GetHashCode(o); }
		}
	}

	public struct LayerMask
	{
		static Dictionary<string, int> layers;

		// From the project's layer table, ProjectSettings/Layers.txt beside the program ("index name" a line); -1 for an unknown name.
		public static int NameToLayer(string layerName) {
			if (layers == null) {
				var table = new Dictionary<string, int>();
				string path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProjectSettings"), "Layers.txt");
				if (File.Exists(path)) {
					foreach (var line in File.ReadAllLines(path)) {
						string text = line.Trim();
						int space = text.IndexOf(' ');
						int index;
						if (space > 0 && int.TryParse(text.Substring(0, space), out index))
							table[text.Substring(space + 1).Trim()] = index;
					}
				}
				layers = table;
			}
			int layer;
			return layerName != null && layers.TryGetValue(layerName, out layer) ? layer : -1;
		}
	}
}

// Stand-in for UnityEngine's object model (Object, GameObject, Component, Transform, MonoBehaviour) for this project's scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed, awoken;
		string objName;

		public virtual string name { get { return objName; } set { objName = value; } }

		/// <summary>
		/// Gives the short type name, as in "Cube (GameObject)", while Unity gives the full one,
		/// "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float delay) { if ((object)obj != null) Lifecycle.ScheduleDestroy(obj, Time.time + delay); }
		public static void DestroyImmediate(Object obj) { Lifecycle.DestroyNow(obj); }
		/// <summary>
		/// Marks the root of the object's hierarchy, so a child brings its whole root along; Unity
		/// keeps only root objects this way and warns for a child.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj)
		{
			var go = obj as GameObject ?? ((Component)obj).gameObject;
			go.transform.root.gameObject.dontDestroyOnLoad = true;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Instantiate(original, t => { t.position = position; t.rotation = rotation; });
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectsOfType(typeof(T)).FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type) { return Scene.Active(type, false).ToArray(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool isAsset, dontDestroyOnLoad;

		public GameObject(string name)
		{
			this.name = name;
			components.Add(new Transform { gameObjectRef = this });
			Scene.all.Add(this);
		}
		public GameObject(string name, params Type[] types) : this(name)
		{
			foreach (var t in types) AddComponent(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		/// <summary>
		/// Any string is taken as a tag here, while Unity throws when a tag not defined in the
		/// project is set.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public bool isStatic;

		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get { return activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			activeSelfFlag = value;
			Lifecycle.Refresh(this);
		}
		// In the scene (not a prefab asset) and not destroyed.
		internal bool inScene { get { return !destroyed && !transform.root.gameObject.isAsset; } }

		public bool CompareTag(string t) { return tag == t; }

		public Component AddComponent(Type type)
		{
			// Only the first type of each RequireComponent is added here; Unity also adds its
			// second and third types.
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = (Component)Activator.CreateInstance(type);
			Cloner.FillSerialisedDefaults(c);
			c.gameObjectRef = this;
			components.Add(c);
			Lifecycle.Refresh(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return transform.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return transform.GetComponentsInChildren<T>(includeInactive); }

		public static GameObject Find(string name)
		{
			var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (var go in Scene.ActiveObjects()) {
				if (go.name != parts[0] || (name.StartsWith("/") && go.transform.parent != null)) continue;
				var t = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		/// <summary>
		/// A tag that is not defined just matches nothing here, while Unity throws for it.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Scene.ActiveObjects().Where(go => go.tag == tag).ToArray(); }
	}

	public class Component : Object
	{
		internal GameObject gameObjectRef;

		public GameObject gameObject { get { return gameObjectRef; } }
		public Transform transform { get { return gameObjectRef.transform; } }
		public override string name { get { return gameObjectRef.name; } set { gameObjectRef.name = value; } }
		public string tag { get { return gameObjectRef.tag; } set { gameObjectRef.tag = value; } }
		public bool CompareTag(string t) { return gameObjectRef.CompareTag(t); }

		public T GetComponent<T>() { return gameObjectRef.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			CollectInChildren(transform, includeInactive, found);
			return found.ToArray();
		}
		static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			found.AddRange(t.gameObject.GetComponents<T>());
			foreach (Transform child in t) CollectInChildren(child, includeInactive, found);
		}
		/// <summary>
		/// Inactive objects on the way up are searched too, unlike Unity's GetComponentInParent
		/// without includeInactive, which passes over them.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent) {
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public void SendMessage(string methodName, object value) { Messaging.Send(gameObject, methodName, value); }
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;
		internal bool enabledNotified;
		public bool enabled
		{
			get { return enabledFlag; }
			set { if (enabledFlag == value) return; enabledFlag = value; Lifecycle.Refresh(this); }
		}
		public bool isActiveAndEnabled { get { return enabledFlag && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine); }
		public void StopAllCoroutines() { Coroutine.StopAll(this); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentRef;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; } = Vector3.zero;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return parentRef; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform newParent) { SetParent(newParent, true); }
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			if (parentRef != null) parentRef.children.Remove(this);
			parentRef = newParent;
			if (newParent != null) newParent.children.Add(this);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Lifecycle.Refresh(gameObject);
		}
		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform root { get { return parentRef == null ? this : parentRef.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public Vector3 position
		{
			get { return parentRef == null ? localPosition : parentRef.TransformPoint(localPosition); }
			set { localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentRef == null ? localRotation : parentRef.rotation * localRotation; }
			set { localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
		}
		public Vector3 lossyScale
		{
			get { return parentRef == null ? localScale : Vector3.Scale(parentRef.lossyScale, localScale); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		/// <summary>
		/// Uses world rotation and lossyScale instead of a full matrix, so a rotated child under a
		/// non-uniformly scaled parent maps points without the skew that Unity's localToWorldMatrix
		/// keeps.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p)
		{
			return position + rotation * Vector3.Scale(lossyScale, p);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
		}

		// In local space, as the engine's Rotate(Vector3) does.
		public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var part in path.Split('/')) {
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
	}
}

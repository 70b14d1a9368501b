// Stand-in for the engine's player loop: the host (the example or a test) drives frames; scene membership, lifecycle messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		/// <summary>
		/// Each call to Frame begins the frame with this fixed step, unlike Unity, where
		/// Time.deltaTime is measured from the real time that passed between frames.
		/// </summary>
		public static float deltaTime = 1f / 60f;

		// Raised once a frame after the input edges are taken, before the fixed steps.
		public static event Action FrameStarted;
		// Raised once a frame after Update and the coroutines, before animation time and LateUpdate.
		public static event Action Updated;

		internal static bool inFrame;
		internal static int frameCount;

		public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

		public static void Frame()
		{
			inFrame = true;
			frameCount++;
			Time.BeginFrame(deltaTime);
			Input.BeginFrame();
			if (FrameStarted != null) FrameStarted();
			Lifecycle.RunPendingStarts();

			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f) {
				Time.fixedTime += Time.fixedDeltaTime;
				Time.inFixedStep = true;
				// Physics is stepped here before the FixedUpdate messages, unlike Unity, which
				// calls FixedUpdate on scripts first and then runs its physics simulation in the
				// same fixed step.
				Physics.Simulate(Time.fixedDeltaTime);
				Lifecycle.Broadcast("FixedUpdate");
				Coroutine.Resume(Coroutine.Phase.FixedUpdate);
				Time.inFixedStep = false;
			}

			Lifecycle.Broadcast("Update");
			Coroutine.Resume(Coroutine.Phase.Update);
			if (Updated != null) Updated();

			float dt = Time.deltaTime;
			foreach (var a in Scene.Active<Animation>()) a.Advance(dt);
			foreach (var a in Scene.Active<Animator>()) a.Advance(dt);
			foreach (var a in Scene.Active<AudioSource>()) a.Advance(dt);
			foreach (var p in Scene.Active<ParticleSystem>()) p.Advance(dt);

			Lifecycle.Broadcast("LateUpdate");
			// Destroys take effect before the frame ends; one called from an end-of-frame coroutine waits for the next frame.
			Lifecycle.RunDestroys();
			Coroutine.Resume(Coroutine.Phase.EndOfFrame);
			inFrame = false;
			SceneLoader.RunPending();
		}

		// Builds objects as a scene load does: Awake and OnEnable run once everything built is in place.
		public static void Build(Action build)
		{
			Scene.loading++;
			try { build(); }
			finally { Scene.loading--; }
			if (Scene.loading == 0) foreach (var go in Scene.all.ToList()) Lifecycle.Refresh(go);
		}

		// A prefab: an object outside the scene, never updated or found, copied into the scene with Instantiate.
		public static GameObject CreatePrefab(string name)
		{
			var go = new GameObject(name);
			go.isAsset = true;
			Scene.all.Remove(go);
			return go;
		}
	}

	internal static class Scene
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal static int loading;

		internal static IEnumerable<GameObject> ActiveObjects()
		{
			return all.Where(go => go.inScene && go.activeInHierarchy).ToList();
		}

		internal static List<Component> Active(Type type, bool enabledOnly)
		{
			var found = new List<Component>();
			foreach (var go in ActiveObjects())
				foreach (var c in go.components.ToList())
					if (type.IsInstanceOfType(c) && !c.destroyed && (!enabledOnly || !(c is Behaviour) || ((Behaviour)c).enabledFlag))
						found.Add(c);
			return found;
		}

		// The components of type T on scene objects that are active in the hierarchy (Behaviours: enabled too), as a snapshot.
		internal static List<T> Active<T>() where T : Component { return Active(typeof(T), true).Cast<T>().ToList(); }
	}

	internal static class Messaging
	{
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			MethodInfo[] methods;
			var key = new KeyValuePair<Type, string>(type, name);
			if (!cache.TryGetValue(key, out methods)) {
				var list = new List<MethodInfo>();
				for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
				cache[key] = methods = list.ToArray();
			}
			return methods.FirstOrDefault(m => m.GetParameters().Length == argCount) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
		}

		internal static void Call(MonoBehaviour mb, string name, params object[] args)
		{
			var m = Find(mb.GetType(), name, args.Length);
			if (m == null) return;
			try {
				var result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
				if (result is IEnumerator) mb.StartCoroutine((IEnumerator)result);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		// Calls methodName on every MonoBehaviour of go (private ones too); a method returning IEnumerator runs as a coroutine.
		internal static void Send(GameObject go, string methodName, params object[] args)
		{
			if (go == null || !go.activeInHierarchy) return;
			foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
				if (!mb.destroyed) Call(mb, methodName, args);
		}
	}

	internal static class Lifecycle
	{
		static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();

		// Brings the messages of go's hierarchy up to date with whether each component is live (Awake, OnEnable, OnDisable).
		internal static void Refresh(GameObject go)
		{
			if (Scene.loading > 0 || go.destroyed) return;
			foreach (var c in go.components.ToList()) Refresh(c);
			foreach (Transform child in go.transform) Refresh(child.gameObject);
		}

		internal static void Refresh(Component c)
		{
			if (Scene.loading > 0 || c.destroyed) return;
			var go = c.gameObject;
			bool live = go.inScene && go.activeInHierarchy;
			var mb = c as MonoBehaviour;
			if (live && !c.awoken) {
				c.awoken = true;
				if (mb != null) Messaging.Call(mb, "Awake");
			}
			var b = c as Behaviour;
			if (b == null || c.destroyed) return;
			bool enabled = live && b.enabledFlag;
			if (enabled && !b.enabledNotified) {
				b.enabledNotified = true;
				if (mb != null) {
					Messaging.Call(mb, "OnEnable");
					if (!mb.started && !pendingStarts.Contains(mb)) pendingStarts.Add(mb);
				}
			} else if (!enabled && b.enabledNotified) {
				b.enabledNotified = false;
				if (mb != null) Messaging.Call(mb, "OnDisable");
			}
			if (mb != null && !(go.inScene && go.activeInHierarchy)) Coroutine.StopAll(mb);
		}

		internal static void RunPendingStarts()
		{
			while (pendingStarts.Count > 0) {
				var mb = pendingStarts[0];
				pendingStarts.RemoveAt(0);
				if (mb.destroyed || mb.started || !mb.enabledNotified) continue;
				mb.started = true;
				Messaging.Call(mb, "Start");
			}
		}

		// Calls the message on every live, started behaviour.
		internal static void Broadcast(string message)
		{
			foreach (var mb in Scene.Active<MonoBehaviour>())
				if (mb.started && mb.enabledNotified && !mb.destroyed) Messaging.Call(mb, message);
		}

		internal static void ScheduleDestroy(Object obj, float at)
		{
			if (!PlayerLoop.inFrame && at <= Time.time) DestroyNow(obj);
			else destroys.Add(new KeyValuePair<Object, float>(obj, at));
		}

		internal static void RunDestroys()
		{
			foreach (var d in destroys.Where(d => d.Value <= Time.time).ToList()) {
				destroys.Remove(d);
				DestroyNow(d.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			var go = obj as GameObject;
			if (go != null) {
				foreach (Transform child in go.transform) DestroyNow(child.gameObject);
				foreach (var c in go.components.ToList()) DestroyNow(c);
				go.destroyed = true;
				if (go.transform.parentRef != null) go.transform.parentRef.children.Remove(go.transform);
				go.transform.parentRef = null;
				Scene.all.Remove(go);
				return;
			}
			var comp = obj as Component;
			// A Transform whose GameObject is still alive is skipped here, and the method returns
			// without any error. Unity instead refuses to destroy a Transform on its own and logs
			// an error saying to destroy the GameObject.
			if (comp != null && !(comp is Transform && !comp.gameObject.destroyed)) {
				var b = comp as Behaviour;
				var mb = comp as MonoBehaviour;
				if (b != null && b.enabledNotified) {
					b.enabledNotified = false;
					if (mb != null) Messaging.Call(mb, "OnDisable");
				}
				if (mb != null) {
					Coroutine.StopAll(mb);
					if (comp.awoken) Messaging.Call(mb, "OnDestroy");
				}
				comp.destroyed = true;
				if (!(comp is Transform)) comp.gameObject.components.Remove(comp);
				return;
			}
			if (comp == null) obj.destroyed = true;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Phase { Update, FixedUpdate, EndOfFrame }

		static readonly List<Coroutine> running = new List<Coroutine>();

		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		Phase phase;
		float resumeAt;
		object waitingFor;
		int steppedFrame;

		Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(owner, routine);
			running.Add(c);
			c.Step();
			return c;
		}

		internal void Stop() { done = true; running.Remove(this); }

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (var c in running.Where(c => c.owner == (object)owner).ToList()) c.Stop();
		}

		bool Ready(Phase now)
		{
			if (done || phase != now) return false;
			if (now == Phase.Update && steppedFrame == PlayerLoop.frameCount && waitingFor == null) return false;
			if (waitingFor is Coroutine) return ((Coroutine)waitingFor).done;
			if (waitingFor is AsyncOperation) return ((AsyncOperation)waitingFor).isDone;
			return Time.time >= resumeAt;
		}

		internal static void Resume(Phase now)
		{
			foreach (var c in running.ToList())
				if (c.Ready(now)) c.Step();
		}

		void Step()
		{
			steppedFrame = PlayerLoop.frameCount;
			while (!done) {
				bool moved;
				try {
					moved = stack.Peek().MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!moved) {
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				var current = stack.Peek().Current;
				if (current is IEnumerator) { stack.Push((IEnumerator)current); continue; }
				phase = current is WaitForFixedUpdate ? Phase.FixedUpdate : current is WaitForEndOfFrame ? Phase.EndOfFrame : Phase.Update;
				waitingFor = current is Coroutine || current is AsyncOperation ? current : null;
				resumeAt = current is WaitForSeconds ? Time.time + ((WaitForSeconds)current).seconds : 0f;
				if (waitingFor is Coroutine && ((Coroutine)waitingFor).done) continue;
				return;
			}
		}
	}

	// Instantiate: a deep copy of a hierarchy. Engine and plug-in components copy all their fields; the game's scripts
	// copy what the engine serialises (public or [SerializeField], not [NonSerialized]); references into the copied
	// hierarchy are pointed at the copies.
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Action<Transform> place)
		{
			var srcGo = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>();
			GameObject copy;
			Scene.loading++;
			try {
				copy = CopyHierarchy(srcGo, map);
				copy.name = srcGo.name + "(Clone)";
				copy.transform.localPosition = srcGo.transform.position;
				copy.transform.localRotation = srcGo.transform.rotation;
				foreach (var pair in map.ToList())
					if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, false);
				if (place != null) place(copy.transform);
			} finally {
				Scene.loading--;
			}
			Lifecycle.Refresh(copy);
			return (Object)map[original];
		}

		static GameObject CopyHierarchy(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, isStatic = src.isStatic };
			go.activeSelfFlag = src.activeSelfFlag;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (var c in src.components) {
				if (c is Transform) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.gameObjectRef = go;
				if (c is Behaviour) ((Behaviour)nc).enabledFlag = ((Behaviour)c).enabledFlag;
				go.components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.transform) {
				var cgo = CopyHierarchy(child.gameObject, map);
				cgo.transform.parentRef = go.transform;
				go.transform.children.Add(cgo.transform);
			}
			return go;
		}

		// As the engine's serialiser leaves them: no serialised string, array, list or serialisable class field of a script is null.
		internal static void FillSerialisedDefaults(object obj, int depth = 0)
		{
			if (depth > 7) return;
			for (var t = obj.GetType(); t != null && !IsEngineType(t); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!IsSerialised(f) || f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
					var ft = f.FieldType;
					object value = ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : NewInstance(ft);
					if (!ft.IsArray && ft != typeof(string) && !(value is IList)) FillSerialisedDefaults(value, depth + 1);
					f.SetValue(obj, value);
				}
		}

		static object NewInstance(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
		}

		static bool IsEngineType(Type t)
		{
			var asm = t.Assembly;
			return asm == typeof(Object).Assembly || asm.GetName().Name == "Plugins";
		}

		// allFields: the object belongs to an engine or plug-in object, whose fields are all copied.
		static void CopyFields(object src, object dst, Dictionary<object, object> map, bool allFields)
		{
			for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				if (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)) break;
				bool all = allFields || IsEngineType(t);
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!all && !IsSerialised(f)) continue;
					f.SetValue(dst, CloneValue(f.GetValue(src), map, all));
				}
			}
		}

		static bool IsSerialised(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) return false;
			return IsSerialisableType(f.FieldType);
		}

		static bool IsSerialisableType(Type t)
		{
			if (t.IsArray) return IsSerialisableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerialisableType(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			return IsEngineType(t) ? t.IsValueType : t.IsSerializable;
		}

		static object CloneValue(object v, Dictionary<object, object> map, bool all)
		{
			if (v == null) return null;
			var t = v.GetType();
			if (v is Object) {
				object mapped;
				return map.TryGetValue(v, out mapped) ? mapped : v;
			}
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || v is Type || v is Delegate || v is MemberInfo || v is Assembly) return v;
			if (!t.IsValueType && map.ContainsKey(v)) return map[v];
			if (v is Array) {
				var a = (Array)v;
				var na = (Array)a.Clone();
				map[v] = na;
				for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, all), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(t);
				map[v] = list;
				foreach (var e in (IList)v) list.Add(CloneValue(e, map, all));
				return list;
			}
			if (!all && !IsEngineType(t) && !t.IsSerializable) return null;
			object copy = NewInstance(t);
			if (!t.IsValueType) map[v] = copy;
			CopyFields(v, copy, map, all);
			return copy;
		}
	}

	internal static class SceneLoader
	{
		static readonly List<KeyValuePair<int, AsyncOperation>> pending = new List<KeyValuePair<int, AsyncOperation>>();
		internal static string loadedName = "";

		internal static int IndexOf(string name)
		{
			return SceneManagement.SceneRegistry.scenes.FindIndex(s => s.Key == name);
		}

		internal static AsyncOperation Request(int index)
		{
			var op = new AsyncOperation();
			pending.Add(new KeyValuePair<int, AsyncOperation>(index, op));
			if (!PlayerLoop.inFrame) RunPending();
			return op;
		}

		internal static void RunPending()
		{
			foreach (var p in pending.ToList()) {
				if (!p.Value.allowSceneActivation) continue;
				pending.Remove(p);
				Load(p.Key);
				p.Value.isDone = true;
			}
		}

		static void Load(int index)
		{
			var scene = SceneManagement.SceneRegistry.scenes[index];
			foreach (var go in Scene.all.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad && !g.isAsset).ToList())
				Lifecycle.DestroyNow(go);
			loadedName = scene.Key;
			PlayerLoop.Build(scene.Value);
		}
	}
}

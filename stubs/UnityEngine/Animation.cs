// Stand-in for UnityEngine's animation types (legacy Animation, Animator, clips, events, curves): plain data, for this project's scripts; time advance is the player loop's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public sealed class AnimationEvent
	{
		public string functionName { get; set; } = "";
		public string stringParameter { get; set; } = "";
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
		public float time { get; set; }
		public AnimationState animationState { get; internal set; }
	}

	public class AnimationClip : Object
	{
		AnimationEvent[] clipEvents = new AnimationEvent[0];
		internal AnimationEvent[] sortedEvents { get { return clipEvents; } }

		// Set by whoever builds the clip: this stand-in has no curves to measure.
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationEvent[] events
		{
			get { return (AnimationEvent[])clipEvents.Clone(); }
			set { clipEvents = value == null ? new AnimationEvent[0] : value.OrderBy(e => e.time).ToArray(); }
		}
	}

	public class AnimationState
	{
		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
			wrapMode = clip.wrapMode;
		}

		public AnimationClip clip { get; private set; }
		public string name { get; private set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip.length; } }
		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
		public float normalizedSpeed
		{
			get { return length > 0f ? speed / length : 0f; }
			set { speed = value * length; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }

		public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }

		public bool isPlaying { get { return states.Any(s => s.enabled); } }
		public bool IsPlaying(string name)
		{
			var s = this[name];
			return s != null && s.enabled;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState(clip, newName));
		}
		public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }

		// Starts the state (keeping its time) and stops the others on its layer.
		public bool Play()
		{
			return clip != null && Play(clip.name);
		}
		public bool Play(string animation)
		{
			var state = this[animation];
			if (state == null) {
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (var s in states)
				if (s != state && s.layer == state.layer) StopState(s);
			state.enabled = true;
			state.weight = 1f;
			return true;
		}

		// Stopping rewinds the state.
		public void Stop() { foreach (var s in states) StopState(s); }
		public void Stop(string name)
		{
			var s = this[name];
			if (s != null) StopState(s);
		}
		static void StopState(AnimationState s)
		{
			s.enabled = false;
			s.weight = 0f;
			s.time = 0f;
		}

		// Applies the enabled states at their current times: there is no pose here, so nothing changes and no event fires.
		public void Sample() {}

		// Advances the enabled states by dt * speed, firing clip events crossed, and stops them at either end unless looping.
		internal void Advance(float dt)
		{
			foreach (var s in states.ToList()) {
				if (!s.enabled || !states.Contains(s)) continue;
				float len = s.length, from = s.time, to = from + dt * s.speed;
				if (to == from) continue;
				bool loop = (s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong) && len > 0f;
				if (to > from) {
					if (to < len) {
						s.time = to;
						Fire(s, from, to, false);
					} else if (loop) {
						s.time = to % len;
						Fire(s, from, len, true);
						Fire(s, 0f, s.time, false);
					} else {
						if (s.wrapMode == WrapMode.ClampForever) s.time = len;
						else StopState(s);
						if (from < len) Fire(s, from, len, true);
					}
				} else {
					if (to > 0f) {
						s.time = to;
						Fire(s, to, from, false);
					} else if (loop) {
						s.time = len + to % len;
						Fire(s, 0f, from, true);
						Fire(s, s.time, len, false);
					} else {
						if (s.wrapMode == WrapMode.ClampForever) s.time = 0f;
						else StopState(s);
						if (from > 0f) Fire(s, 0f, from, true);
					}
				}
			}
		}

		// Sends the events between lo and hi in the direction of travel: the time left from is included, the time
		// reached only when it is the clip's end (atEnd). A state that starts at the end it runs to fires nothing.
		void Fire(AnimationState s, float lo, float hi, bool atEnd)
		{
			bool forward = s.speed > 0f;
			var crossed = s.clip.sortedEvents.Where(e => forward
				? e.time >= lo && (e.time < hi || atEnd && e.time == hi)
				: e.time <= hi && (e.time > lo || atEnd && e.time == lo));
			if (!forward) crossed = crossed.Reverse();
			foreach (var e in crossed.ToList()) {
				e.animationState = s;
				Messaging.Send(gameObject, e.functionName, e);
			}
		}
	}

	public struct AnimatorStateInfo
	{
		internal int shortNameHash;

		public float normalizedTime { get; internal set; }
		public bool IsName(string name) { return Animator.StringToHash(name) == shortNameHash; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, AnimatorStateInfo> layers = new Dictionary<int, AnimatorStateInfo>();

		public float speed { get; set; } = 1f;

		// Layer -1 means the first layer; normalizedTime -infinity keeps the time of a state already current.
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (layer < 0) layer = 0;
			AnimatorStateInfo current;
			bool had = layers.TryGetValue(layer, out current);
			if (float.IsNegativeInfinity(normalizedTime))
				normalizedTime = had && current.shortNameHash == stateNameHash ? current.normalizedTime : 0f;
			layers[layer] = new AnimatorStateInfo { shortNameHash = stateNameHash, normalizedTime = normalizedTime };
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			layers.TryGetValue(layerIndex, out info);
			return info;
		}

		// CRC-32 of the name's UTF-8 bytes.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name)) {
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		// Advances each layer's normalised time by dt * speed, each state lasting one second (no clips here);
		// the time runs on past either end.
		internal void Advance(float dt)
		{
			foreach (int layer in layers.Keys.ToList()) {
				var info = layers[layer];
				info.normalizedTime += dt * speed;
				layers[layer] = info;
			}
		}
	}

	public struct Keyframe
	{
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) {}
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}

		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	public class AnimationCurve
	{
		Keyframe[] sorted;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])sorted.Clone(); }
			set { sorted = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
		}

		// Cubic Hermite between neighbouring keys, clamped to the end values outside them;
		// an infinite tangent holds the left key's value (a step).
		public float Evaluate(float time)
		{
			if (sorted.Length == 0) return 0f;
			if (time <= sorted[0].time) return sorted[0].value;
			int last = sorted.Length - 1;
			if (time >= sorted[last].time) return sorted[last].value;
			int i = 0;
			while (time >= sorted[i + 1].time) i++;
			Keyframe a = sorted[i], b = sorted[i + 1];
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float dt = b.time - a.time;
			float t = (time - a.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value
				+ (t3 - 2f * t2 + t) * dt * a.outTangent
				+ (-2f * t3 + 3f * t2) * b.value
				+ (t3 - t2) * dt * b.inTangent;
		}
	}
}

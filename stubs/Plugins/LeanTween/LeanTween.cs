// Stand-in for the LeanTween tween library (LeanTween, LTDescr, LeanTweenType).
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
	easeInOutSine,
	animationCurve
}

// One tween; the setters keep its settings and return it for chaining.
public class LTDescr
{
	internal enum Kind { Move, MoveLocal, RotateLocal, DelayedCall }

	internal LeanTweenType easeType = LeanTweenType.easeInOutSine;
	internal AnimationCurve easeCurve;
	internal Action<object> onComplete;
	internal object onCompleteParam;

	internal Kind kind;
	internal GameObject gameObject;
	internal Vector3 from, to;
	internal float time, passed;
	internal bool started, done;
	internal Action delayedCallback;

	public int id { get; internal set; }

	public LTDescr setEase(LeanTweenType easeType) { this.easeType = easeType; return this; }
	public LTDescr setEase(AnimationCurve easeCurve)
	{
		easeType = LeanTweenType.animationCurve;
		this.easeCurve = easeCurve;
		return this;
	}
	public LTDescr setOnComplete(Action<object> onComplete) { this.onComplete = onComplete; return this; }
	public LTDescr setOnCompleteParam(object onCompleteParam) { this.onCompleteParam = onCompleteParam; return this; }

	internal float Ease(float t)
	{
		if (easeType == LeanTweenType.animationCurve)
			return easeCurve != null ? easeCurve.Evaluate(t) : t;
		return t >= 1f ? 1f : -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
	}

	static float Toward(float from, float to)
	{
		float d = (to - from) % 360f;
		if (d > 180f) d -= 360f;
		else if (d < -180f) d += 360f;
		return from + d;
	}

	// The start value is read on the first step, so a tween begins from where the object is then.
	internal void Begin()
	{
		Transform t = gameObject.transform;
		if (kind == Kind.Move) {
			from = t.position;
		} else if (kind == Kind.MoveLocal) {
			from = t.localPosition;
		} else {
			// Each angle turns the short way round to its target.
			from = t.localEulerAngles;
			to = new Vector3(Toward(from.x, to.x), Toward(from.y, to.y), Toward(from.z, to.z));
		}
	}

	internal void Apply(float ratio)
	{
		float e = Ease(ratio);
		Vector3 v = from + (to - from) * e;
		Transform t = gameObject.transform;
		if (kind == Kind.Move)
			t.position = v;
		else if (kind == Kind.MoveLocal)
			t.localPosition = v;
		else
			t.localEulerAngles = v;
	}
}

public static class LeanTween
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static int lastId;

	static LeanTween()
	{
		PlayerLoop.Updated += Step;
	}

	static LTDescr Add(LTDescr d)
	{
		d.id = ++lastId;
		tweens.Add(d);
		return d;
	}

	static LTDescr Tween(LTDescr.Kind kind, GameObject gameObject, Vector3 to, float time)
	{
		return Add(new LTDescr { kind = kind, gameObject = gameObject, to = to, time = time });
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return Tween(LTDescr.Kind.Move, gameObject, to, time); }
	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return Tween(LTDescr.Kind.MoveLocal, gameObject, to, time); }
	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { return Tween(LTDescr.Kind.RotateLocal, gameObject, to, time); }

	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		return Add(new LTDescr { kind = LTDescr.Kind.DelayedCall, time = delayTime, delayedCallback = callback });
	}

	// Removes the tween with that id if it belongs to the object; its completion callback is not run.
	public static void cancel(GameObject gameObject, int id)
	{
		for (int i = 0; i < tweens.Count; i++) {
			LTDescr d = tweens[i];
			if (d.id == id && d.gameObject == gameObject) {
				d.done = true;
				tweens.RemoveAt(i);
				return;
			}
		}
	}

	// Tweens added or cancelled by a callback take effect from the next step.
	static void Step()
	{
		if (tweens.Count == 0)
			return;
		float dt = Time.deltaTime;
		foreach (LTDescr d in tweens.ToArray()) {
			if (d.done)
				continue;
			if (d.kind != LTDescr.Kind.DelayedCall && d.gameObject == null) {
				Finish(d);
				continue;
			}
			d.passed += dt;
			bool end = d.passed >= d.time - 1e-5f;
			if (d.kind == LTDescr.Kind.DelayedCall) {
				if (end) {
					Finish(d);
					if (d.delayedCallback != null)
						d.delayedCallback();
				}
				continue;
			}
			if (!d.started) {
				d.Begin();
				d.started = true;
			}
			d.Apply(end ? 1f : d.passed / d.time);
			if (end) {
				Finish(d);
				if (d.onComplete != null)
					d.onComplete(d.onCompleteParam);
			}
		}
	}

	static void Finish(LTDescr d)
	{
		d.done = true;
		tweens.Remove(d);
	}
}

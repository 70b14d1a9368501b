// Stand-in for the LeanTween tween library (LeanTween, LTDescr, LeanTweenType).
using System;
using UnityEngine;

public enum LeanTweenType
{
	easeInOutSine,
	animationCurve
}

// One tween; the setters keep its settings and return it for chaining.
public class LTDescr
{
	internal LeanTweenType easeType = LeanTweenType.easeInOutSine;
	internal AnimationCurve easeCurve;
	internal Action<object> onComplete;
	internal object onCompleteParam;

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
}

public static class LeanTween
{
	public static LTDescr move(GameObject gameObject, Vector3 to, float time) { throw new NotImplementedException(); }
	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { throw new NotImplementedException(); }
	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { throw new NotImplementedException(); }
	public static LTDescr delayedCall(float delayTime, Action callback) { throw new NotImplementedException(); }
	public static void cancel(GameObject gameObject, int id) { throw new NotImplementedException(); }
}

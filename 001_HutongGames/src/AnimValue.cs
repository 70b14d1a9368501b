using System;
using UnityEngine;

/// <summary>
/// A value animated from vStart to vEnd over a time, after an optional delay. Subclasses blend
/// the two ends by the eased progress that _UpdateInternals gives them.
/// </summary>
[Serializable]
public abstract class AnimValue<T>
{
	public T vStart;
	public T vEnd;
	public T vCurrent;

	/// <summary>
	/// Eases the 0..1 progress; linear when null.
	/// </summary>
	public Func<float, float> Interpolate;

	/// <summary>
	/// Runs once when an animation ends, from Update(), so it may start the next animation.
	/// It is kept for later animations until the caller changes it.
	/// </summary>
	public Action OnComplete;

	float duration;
	float elapsed;
	float delay;
	// An animation was started and its end has not been reported yet.
	bool running;

	public static float SmoothStep(float t)
	{
		return t * t * (3f - 2f * t);
	}

	/// <summary>
	/// Sets the value at once and drops any animation; no OnComplete follows.
	/// </summary>
	public void AnimateTo(T value)
	{
		vStart = vEnd = vCurrent = value;
		duration = elapsed = delay = 0f;
		running = false;
	}

	/// <summary>
	/// Animates from the current value to value. A zero time with no delay sets vCurrent at once;
	/// OnComplete still runs on the next Update().
	/// </summary>
	public void AnimateTo(T value, float time, float delay = 0f)
	{
		vStart = vCurrent;
		vEnd = value;
		duration = time;
		elapsed = 0f;
		this.delay = delay;
		running = true;

		if (time <= 0f && delay <= 0f) {
			vStart = vCurrent = value;
		}
	}

	/// <summary>
	/// Steps by the frame time, and reports the end of the animation through OnComplete.
	/// </summary>
	public T Update()
	{
		T value = Update(Time.deltaTime);

		if (running && delay <= 0f && elapsed >= duration) {
			running = false;
			// The end value exactly, whatever the easing gave; later updates stay on it.
			vStart = vCurrent = vEnd;
			if (OnComplete != null) OnComplete();
			return vCurrent;
		}
		return value;
	}

	public abstract T Update(float step);

	/// <summary>
	/// Counts the delay down, then advances the time; returns the eased progress, 0 during the
	/// delay and 1 once the time has passed.
	/// </summary>
	protected float _UpdateInternals(float step)
	{
		if (running) {
			if (delay > 0f) {
				delay -= step;
				// What is left of the step after the delay runs out goes into the animation.
				step = delay > 0f ? 0f : -delay;
				if (delay < 0f) delay = 0f;
			}
			elapsed += step;
		}

		float progress = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		if (delay > 0f) progress = 0f;

		return Interpolate != null ? Interpolate(progress) : progress;
	}
}

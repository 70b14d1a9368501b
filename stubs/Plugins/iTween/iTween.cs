// Stand-in for the iTween tween library (the calls this project makes).
using System.Collections.Generic;
using UnityEngine;

public static class iTween
{
	class Move
	{
		internal GameObject target;
		internal Vector3 from, to;
		internal float time, passed;
		internal bool started;
	}

	static readonly List<Move> moves = new List<Move>();

	static iTween()
	{
		PlayerLoop.Updated += Step;
	}

	// Moves the object's world position to position over time seconds, easing out (iTween's default ease).
	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		moves.Add(new Move { target = target, to = position, time = time });
	}

	// Stops every iTween on the object where it is.
	public static void Stop(GameObject target)
	{
		moves.RemoveAll(m => m.target == target);
	}

	static float EaseOutExpo(float t)
	{
		return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
	}

	// An iTween runs as a component of its object, so it waits while the object is inactive.
	static void Step()
	{
		if (moves.Count == 0)
			return;
		float dt = Time.deltaTime;
		foreach (Move m in moves.ToArray()) {
			if (m.target == null) {
				moves.Remove(m);
				continue;
			}
			if (!m.target.activeInHierarchy)
				continue;
			if (!m.started) {
				m.from = m.target.transform.position;
				m.started = true;
			}
			m.passed += dt;
			bool end = m.passed >= m.time - 1e-5f;
			Vector3 v = end ? m.to : m.from + (m.to - m.from) * EaseOutExpo(m.passed / m.time);
			m.target.transform.position = v;
			if (end)
				moves.Remove(m);
		}
	}
}

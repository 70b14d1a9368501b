// Stand-in for the iTween tween library (the calls this project makes).
using System;
using UnityEngine;

public static class iTween
{
	public static void MoveTo(GameObject target, Vector3 position, float time) { throw new NotImplementedException(); }
	public static void Stop(GameObject target) { throw new NotImplementedException(); }
}

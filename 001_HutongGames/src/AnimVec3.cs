/*
 * Animates a Vector3 with Vector3.Lerp, whose factor is clamped to 0–1, caching it in vCurrent.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimVec3 : AnimValue<Vector3>
{
	public AnimVec3() {}
	public AnimVec3(Vector3 value) { this.AnimateTo(value); }
	public override Vector3 Update(float step)
	{
		return ( vCurrent = 
				Vector3.Lerp(vStart, vEnd, this._UpdateInternals(step)) );
	}
}

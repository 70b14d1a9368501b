/*
 * Animates a Vector4 with Vector4.Lerp, whose factor is clamped to 0–1, caching it in vCurrent.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimVec4 : AnimValue<Vector4>
{
	public AnimVec4() {}
	public AnimVec4(Vector4 value) { this.AnimateTo(value); }
	public override Vector4 Update(float step)
	{
		return ( vCurrent = 
				Vector4.Lerp(vStart, vEnd, this._UpdateInternals(step)) );
	}
}

/*
 * Animates a Vector2 with Vector2.Lerp, whose factor is clamped to 0–1, caching it in vCurrent.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimVec2 : AnimValue<Vector2>
{
	public AnimVec2() {}
	public AnimVec2(Vector2 value) { this.AnimateTo(value); }
	public override Vector2 Update(float step)
	{
		return ( vCurrent = 
				Vector2.Lerp(vStart, vEnd, this._UpdateInternals(step)) );
	}
}

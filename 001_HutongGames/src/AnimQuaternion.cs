/*
 * Animates a Quaternion with Quaternion.Slerp, which clamps its factor to 0–1, and caches the
 * rotation in vCurrent.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimQuaternion : AnimValue<Quaternion>
{
	public AnimQuaternion() {}
	public AnimQuaternion(Quaternion value) { this.AnimateTo(value); }
	public override Quaternion Update(float step)
	{
		return ( vCurrent = 
				Quaternion.Slerp(vStart, vEnd, this._UpdateInternals(step)) );
	}
}

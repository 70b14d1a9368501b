/*
 * Animates a ComplexAngle, interpolating vStart to vEnd with ComplexAngle.Slerp and caching each
 * result in vCurrent.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimComplexAngle : AnimValue<ComplexAngle>
{
	public AnimComplexAngle() {
		// Seeds start, end and current with one shared (0, 1) angle instead of their defaults.
		this.vStart = this.vEnd = this.vCurrent = new ComplexAngle(0.0f, 1.0f);
	}
	public AnimComplexAngle(ComplexAngle value) 
	{ 
		this.AnimateTo(value); 
	}

	public override ComplexAngle Update(float step)
	{
		return ( vCurrent = 
				ComplexAngle.Slerp(vStart, vEnd, this._UpdateInternals(step)) );
	}
}

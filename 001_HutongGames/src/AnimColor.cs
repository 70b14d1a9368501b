/*
 * Animates a Color, blending vStart to vEnd with Color.Lerp and caching the result in vCurrent.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimColor : AnimValue<Color>
{
	public AnimColor() {}
	public AnimColor(Color color) { this.AnimateTo(color); }
	public override Color Update(float step)
	{
		return ( vCurrent = 
				Color.Lerp(vStart, vEnd, this._UpdateInternals(step)) );
	}
}

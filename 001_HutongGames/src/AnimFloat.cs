/*
 * Animates a float by inline linear interpolation, vStart + (vEnd − vStart)·t, caching it in
 * vCurrent.
 */
using System;

[Serializable]
public class AnimFloat : AnimValue<float>
{
	public AnimFloat() {}
	public AnimFloat(float value) { this.AnimateTo(value); }
	public override float Update(float step)
	{
		return ( vCurrent = 
				vStart + (vEnd - vStart) * this._UpdateInternals(step) );
	}
}

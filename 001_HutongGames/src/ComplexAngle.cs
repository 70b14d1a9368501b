using System;
using UnityEngine;

/// <summary>
/// An angle held as the unit complex number re + i*im, so turning between two angles never has
/// to care about wrapping at 360.
/// </summary>
[Serializable]
public struct ComplexAngle
{
	public float re;
	public float im;

	/// <summary>
	/// The arguments are scaled to unit length; (0, 0) is kept as it is.
	/// </summary>
	public ComplexAngle(float re, float im)
	{
		float length = Mathf.Sqrt(re * re + im * im);
		if (length > 0f) {
			re /= length;
			im /= length;
		}
		this.re = re;
		this.im = im;
	}

	/// <summary>
	/// Turns from a to b along the shorter arc at a constant rate; t is clamped to 0..1.
	/// </summary>
	public static ComplexAngle Slerp(ComplexAngle a, ComplexAngle b, float t)
	{
		// The turn from a to b is b * conjugate(a); its angle lies in -pi..pi, the shorter way.
		float dRe = b.re * a.re + b.im * a.im;
		float dIm = b.im * a.re - b.re * a.im;
		float angle = Mathf.Atan2(dIm, dRe) * Mathf.Clamp01(t);

		float cos = Mathf.Cos(angle);
		float sin = Mathf.Sin(angle);
		ComplexAngle result;
		result.re = a.re * cos - a.im * sin;
		result.im = a.re * sin + a.im * cos;
		return result;
	}
}

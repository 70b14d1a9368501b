using UnityEngine;

namespace Syvebex.Common
{
	public static class VectorX
	{
		/// <summary>
		/// v is a copy, so the caller's vector is left unchanged.
		/// </summary>
		public static Vector3 RepY(Vector3 v, float y)
		{
			v.y = y;
			return v;
		}
	}
}

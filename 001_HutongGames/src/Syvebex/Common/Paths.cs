using System.IO;
using UnityEngine;

namespace Syvebex.Common
{
	public static class Paths
	{
		/// <summary>
		/// A null basePath means Application.persistentDataPath.
		/// </summary>
		public static string Make(string basePath, string name)
		{
			return Path.Combine(basePath ?? Application.persistentDataPath, name);
		}
	}
}

using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Syvebex
{
    /// <summary>
    /// A hash set that can be serialised and retain it's contents.
    /// </summary>
    [System.Serializable]
    public class SerialisableHashSet<T> : HashSet<T>, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Unity cannot serialise a HashSet itself, so its contents pass through this array.
        /// </summary>
        [SerializeField] T[] entries;

		/// <inheritdoc/>
		public SerialisableHashSet() { }

		/// <inheritdoc/>
		public SerialisableHashSet(IEnumerable<T> pop) : base(pop) { }

		/// <inheritdoc/>
		public void OnBeforeSerialize()
       	{
            entries = this.ToArray();
        }

		/// <inheritdoc/>
		public void OnAfterDeserialize()
		{
			// Clearing first stops items from being merged into a reused instance.
			Clear();
			UnionWith(entries);
			// The array is only needed during serialisation.
			entries = null;
        }
    }
}

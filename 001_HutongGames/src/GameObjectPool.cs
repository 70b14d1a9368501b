using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps copies of a prefab for reuse. An instance that deactivates itself is free again; when
/// none is free the pool grows up to maxSize, and then reuses the one handed out longest ago.
/// </summary>
public class GameObjectPool<TComponent, TFromPool> : MonoBehaviour
	where TComponent : Component
	where TFromPool : GameObjectPool<TComponent, TFromPool>.GOFromPool
{
	/// <summary>
	/// What the pool tells an instance about itself.
	/// </summary>
	public class PoolRecord
	{
		public TComponent component;
	}

	/// <summary>
	/// Added to each instance; subclasses decide when the instance deactivates itself.
	/// </summary>
	public class GOFromPool : MonoBehaviour
	{
		public PoolRecord pr;

		/// <summary>
		/// Called each time the instance is handed out, after it is activated.
		/// </summary>
		public virtual void OnReady() {}
	}

	public TComponent sourcePrefab;
	public int initialSize = 5;
	public int maxSize = 10;

	// Oldest handed out first.
	readonly List<TFromPool> instances = new List<TFromPool>();

	public void Init()
	{
		while (instances.Count < initialSize) {
			Create().gameObject.SetActive(false);
		}
	}

	public TComponent Get(Transform parent = null, bool active = true)
	{
		// Instances destroyed with a parent they were given are gone for good.
		instances.RemoveAll(item => item == null);

		TFromPool found = instances.Find(item => !item.gameObject.activeSelf);
		if (found == null) {
			if (instances.Count < maxSize) {
				found = Create();
			} else {
				found = instances[0];
				// Deactivated first, so the reused instance is enabled afresh.
				found.gameObject.SetActive(false);
			}
		}
		instances.Remove(found);
		instances.Add(found);

		found.transform.parent = parent;
		found.gameObject.SetActive(active);
		found.OnReady();
		return found.pr.component;
	}

	TFromPool Create()
	{
		TComponent copy = Instantiate(sourcePrefab);
		TFromPool item = copy.gameObject.AddComponent<TFromPool>();
		item.pr = new PoolRecord();
		item.pr.component = copy;
		instances.Add(item);
		return item;
	}
}

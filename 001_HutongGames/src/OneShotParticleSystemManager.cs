using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleSystemFromPool
	: GameObjectPool<ParticleSystem, ParticleSystemFromPool>.GOFromPool
{
	float timeToDestroy = 0;
	
	public override void OnReady()
	{
		// Lifetime starts at the system's duration. Looping systems count down only after they
		// stop playing.
		timeToDestroy = pr.component.duration;
	}
	
	void LateUpdate()
	{
		if (timeToDestroy > 0)
		{
			//NOTE: even if the pool deactivates one by one as they time out, theres a case where nearly all are deactive, and only a few are not (so
			//it's getting growed), then 'all of sudden' only one is deactivating because is the only remainly active, then this entire pool collapses.
			if(!pr.component.loop || !pr.component.isPlaying)
				timeToDestroy -= Time.deltaTime;
		}
		else
		{
			// Deactivating returns the object to the pool.
			this.gameObject.SetActive(false);
		}
	}
}

public class ParticleSystemPool
	: GameObjectPool<ParticleSystem, ParticleSystemFromPool>
{
}

public class OneShotParticleSystemManager : MonoBehaviour {
	
	private static OneShotParticleSystemManager _inst = null;
	public List<ParticleSystem> particleSystemPrefabs = new List<ParticleSystem>();
	
	private readonly Dictionary<string, ParticleSystemPool> poolBySystemName = new Dictionary<string, ParticleSystemPool>();
	
	public static OneShotParticleSystemManager inst
	{
		get
		{
			// Found lazily per scene, and can return null with a warning.
			if (_inst == null)
			{
				_inst = FindObjectOfType<OneShotParticleSystemManager>(); //gets the gameobject this script is attached (each scene)
				if (_inst == null)
				{
					Debug.LogWarning("No OneShotParticleSystemManager could be found!");
				}
			}
			return _inst;
		}
		private set
		{
			if (_inst == null)
			{
				_inst = value;
			}
			else if (value != _inst)
			{
				Debug.LogWarning("Duplicate OneShotParticleSystemManager. Deleting copy");
				// This destroys only the component, not its GameObject.
				Destroy(value);
			}
		}
	}
	
	void Awake()
	{
		inst = this;

		//let's set up our sources
		foreach(var psPrefab in particleSystemPrefabs) {
			var pool = gameObject.AddComponent<ParticleSystemPool>();
			// Pools are keyed by prefab name, so two prefabs with the same name throw on Add.
			poolBySystemName.Add(psPrefab.name, pool);
			pool.sourcePrefab = psPrefab;
			pool.initialSize = 5;
			pool.maxSize = 10;
			pool.Init();
		}
	}
	
	//USAGE: This Play is thought as "Play a DAMN Particle System", since if we do call particleSystem.Play(),
	//it's really easy to Restart a particle system instead of play a new one, bacause it's a Play call but not on a new Game object!
	//Example: ParticleSystem ps = OneShotParticleSystemsManager.inst.PlayAt("PS1", worldPos);
	//Now modify ps, set look axes, more Play() calls or Pause() calls (not really recomended to play BEFORE an attaching,
	//prefered use of SetupAttachment and then Play()
	public ParticleSystem Play(string systemName, Vector3 localPosition, Quaternion localRotation, Vector3 localScale, Transform parent = null, bool clear = true)
	{
		// Returns null for an unknown name, and the next line then throws.
		var p = this.Get(systemName, parent);
		
		var t = p.transform;
		
		t.localPosition = localPosition;
		t.localRotation = localRotation;
		t.localScale = localScale;
		
		// Stop and Clear before Play, so a reused pooled instance starts fresh rather than
		// continuing.
		if (clear)
		{
			p.Stop(true);
			p.Clear(true);
		}
		
		p.Play(true);
		
		return p;
	}
	
	public ParticleSystem PlayAt(string systemName, Vector3 position, bool clear = true) {
		// PlayAt never passes a parent, so the effect stays where it is spawned.
		var p = this.Get (systemName); //We create this Game Object outside of parent, to make sure it can follow the parent

		var t = p.transform;
		
		t.position = position;
		
		if (clear) {
			p.Stop (true);
			p.Clear (true);
		}
		
		p.Play (true);

		return p;
	}
	
	public ParticleSystem Get(string systemName, Transform parent = null, bool active = true) {
		ParticleSystemPool system;
		ParticleSystem ps = null;
		if(this.poolBySystemName.TryGetValue(systemName, out system)) {
			ps = system.Get(parent, active);
		}
		return ps;
	}
}

/*
 * Stores serialized lightmap grouping data. Groups are addressed by path, and each has a stored
 * position, active and scene-light flags, and its own light objects. Scene lights and extra
 * objects to include are kept as well.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LightmapManager : MonoBehaviour
{
    [Serializable]
    public class LightmapGroup
    {
        public string gameObjectGroupPath;
        public bool selected;
        public Vector3 originalPosition;
        public bool isGroupActive = true;
        public bool shouldUseSceneLights = true;
        public List<GameObject> lightGOs = new List<GameObject>();
    }

	[SerializeField] bool _isPrepared;

	[SerializeField] bool _onlyEnabled;

	public bool IsPrepared { get { return this._isPrepared; } }

	public bool onlyEnabled
	{
		get	{ return this._onlyEnabled; }
		private set	{ this._onlyEnabled = value; }
	}

	public List<GameObject> includeInSelection = new List<GameObject>();

    public List<Light> sceneLights = new List<Light>();

	public List<LightmapGroup> lightmapGroups = new List<LightmapGroup>();

	public void Prepare (bool onlyEnabled_)
	{

	}

	public void Reset ()
	{
		
	}

    Vector3 PositionFromIndex(int index)
    {
	    // Places indices on a 5 by 5 grid per layer, 100 units apart. For example, index 37 gives
	    // (3, 2, 1) times 100, which is (300, 200, 100).
	    return new Vector3((index % 5 + 1f), ((index / 5) % 5f), (index / 25)) * 100.0f;
    }
}

/*
 * Marks an object with one TKType category, Default unless set.
 */
using UnityEngine;

public class TKMaterial : MonoBehaviour {
	public enum TKType{
		Default,
		Glass,
		GlassFrosted,
		ForceField,
		MakeKinematic
	}
	public TKType type = TKType.Default;
	
	// Use this for initialization
	void Start () {
		
	}
}

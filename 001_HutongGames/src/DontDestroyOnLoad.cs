using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
	    // Only the root of the hierarchy survives scene loads.
	    DontDestroyOnLoad(gameObject);
	}
}

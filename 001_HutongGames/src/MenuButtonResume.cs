using UnityEngine;


/// <summary>
/// On built-in button resume
/// </summary>
public class MenuButtonResume : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	}
}

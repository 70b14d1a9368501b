/*
 * Holds a static flag for whether the title sequence was watched. On Start it keeps only the copy
 * GameController registered as its globals, publishes the flag and itself to PlayMaker globals,
 * and enables the title sequence FSM.
 */
using UnityEngine;

public class GlobalControllers : MonoBehaviour 
{
	public static bool watchedTitleSequence = false;
	public bool WatchedTitleSequence
	{
		get
		{
			return watchedTitleSequence;
		}
		set
		{
			watchedTitleSequence = value;
		}
	}
	
	void Start() 
	{
		if (GameController.Instance.debugSkipTitleSequence)
		{
			watchedTitleSequence = true;	
		}
		
		Application.targetFrameRate = 60;
		
		if (GameController.Instance.Globals != gameObject)
		{
			Debug.LogWarning("GlobalControllers already exists, destroying clone!");
			Destroy(gameObject);
			return;
		}
		
		PlayMakerGlobals.Instance.Variables.GetFsmBool("WatchedIntro").Value = watchedTitleSequence;
		PlayMakerGlobals.Instance.Variables.GetFsmObject("GlobalController").Value = this;
		titleSequence.enabled = true;
		
		
	}

	public PlayMakerFSM titleSequence;
}

using UnityEngine;

public class GlobalControllers : MonoBehaviour 
{
	/// <summary>
	/// Static so the flag is kept when this object is destroyed or the scene is reloaded.
	/// </summary>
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
		
		PlayMakerGlobals.Instance.Variables.GetFsmBool("WatchedIntro").Value = watchedTitleSequence;
		PlayMakerGlobals.Instance.Variables.GetFsmObject("GlobalController").Value = this;
		titleSequence.enabled = true;
		
		// The PlayMaker globals above are already set before a duplicate destroys itself.
		if (GameController.Instance.Globals != gameObject)
		{
			Debug.LogWarning("GlobalControllers already exists, destroying clone!");
			Destroy(gameObject);
			return;
		}
		
		
	}

	public PlayMakerFSM titleSequence;
}

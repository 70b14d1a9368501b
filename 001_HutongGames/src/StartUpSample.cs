using UnityEngine;
using System.Collections;

public class StartupSample : MonoBehaviour {
	// Use this for initialization
	void Start () {
		StartCoroutine(DelayedSceneLoad());
	}
	
	IEnumerator DelayedSceneLoad() {
		yield return 0;
#if UNITY_EDITOR
			delayBeforeLoad = 0.25f;
#endif
		yield return new WaitForSeconds(delayBeforeLoad);
		Debug.Log ("[LoadLevel] " + sceneToLoad + " Time: " + Time.time);
		var startTime = Time.realtimeSinceStartup;
		var async = Application.LoadLevelAsync(sceneToLoad);
		yield return async;
		Debug.Log ("[SceneLoad] Completed: " + (Time.realtimeSinceStartup - startTime).ToString("F2") + " sec(s)");
	}


	public float delayBeforeLoad;

	public string sceneToLoad = string.Empty;
}

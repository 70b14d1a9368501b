using UnityEngine;

/// <summary>
/// Debug helper: pressing Space reloads the current scene.
/// </summary>
public class Demo : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        //test reset is ok.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            ReloadLevel();
        }
    }

    public void ReloadLevel()
    {
        Application.LoadLevel(Application.loadedLevelName);
    }
}

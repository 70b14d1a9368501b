using UnityEngine;

/// <summary>
/// For various reasons we may need to disable some things based on the type of build we are running
/// The most common use is go remove camera screens that reference the store or webpages
/// </summary>
public class DisableForDemo : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		// Runs in Awake, so the object is off before any Start runs. GameController.Instance must
		// already exist. Every build type except FULLGAME hides it.
		if(GameController.Instance.gameType != GameController.GameType.FULLGAME)
		   {
			gameObject.SetActive(false);
		}
	}
}

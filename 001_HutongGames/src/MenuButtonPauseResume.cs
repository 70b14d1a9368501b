using UnityEngine;

/// <summary>
/// On built-in button resume
/// </summary>
[RequireComponent (typeof(MenuButtonDispatcher))]
public class MenuButtonPauseResume : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		MenuButtonDispatcher button = GetComponent<MenuButtonDispatcher>();
		// Runs before the dispatcher sends its own event, so the game has resumed before the FSM
		// hears of it.
		button.OnEventTapAction = delegate() {
			GameController.Instance.Resume();
			GameController.Instance.PlayerController.OnPauseMenuHide();
		};
	}
}

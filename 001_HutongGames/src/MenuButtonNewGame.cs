/*
 * Makes the dispatcher's callback send OnNewGame on a first playthrough and OnNewGameWarning
 * otherwise.
 */
using UnityEngine;

[RequireComponent (typeof(MenuButtonDispatcher))]
public class MenuButtonNewGame : MonoBehaviour {

	// Use this for initialization
	void Start () {
		MenuButtonDispatcher button = GetComponent<MenuButtonDispatcher>();
		button.OnEventTapAction = delegate() {
			if(GameController.Instance.Attainment.IsFirstPlaythrough){
				button.dispatchTo.SendEvent("OnNewGame");
			} else{
				button.dispatchTo.SendEvent("OnNewGameWarning");
			}
		};	
	}
}

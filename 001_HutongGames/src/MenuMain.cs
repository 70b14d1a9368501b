/*
 * Hides main menu buttons that do not apply. Outside the full game, resume, puzzle select and the
 * language toggle are hidden. Resume is also hidden on a first playthrough, and puzzle select when
 * nothing is unlocked, unless the debug cheat skips these checks. Buttons are never reactivated
 * here.
 */
using UnityEngine;

public class MenuMain : MonoBehaviour {
	
	public MenuButtonBase buttonResume;
	public MenuButtonBase buttonNewGame;
	public MenuButtonBase buttonPuzzleSelect;
	public MenuButtonBase buttonToggleLanguage;

	void OnEnable() {
		GameController gameController = GameController.Instance;
		
		if(gameController.gameType != GameController.GameType.FULLGAME){
			buttonResume.gameObject.SetActive(false);
			buttonPuzzleSelect.gameObject.SetActive(false);
			buttonToggleLanguage.gameObject.SetActive(false);
		}

		if(gameController.debugCheatUnlockPuzzles){
			return;
		}

		if(gameController.Attainment.IsFirstPlaythrough){
			this.buttonResume.gameObject.SetActive(false);
		}

		if(gameController.Attainment.NumPuzzlesUnlocked == 0){
			this.buttonPuzzleSelect.gameObject.SetActive(false);
		}
	}
}

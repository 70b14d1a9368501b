using UnityEngine;
using System.Collections;

public class MenuGroupShowHide : MonoBehaviour {
	
	MenuButtonShowHide[] buttons;
	
	void OnEnable(){
		// Passing true includes inactive children, so hidden buttons are also hidden.
		buttons = GetComponentsInChildren<MenuButtonShowHide>(true);
	}
	
	/// <summary>
	/// Hides the buttons in Group
	/// Disables the group after the button hide animations have finished
	/// </summary>
	public void Hide(){
		foreach (MenuButtonShowHide button in buttons) {
			button.Hide();
		}
		
		StartCoroutine(WaitThenDisable());
	}
	
	public IEnumerator WaitThenDisable(){
		// Matches the 0.35s fade in MenuButtonShowHide, so buttons finish fading before the group
		// deactivates.
		yield return new WaitForSeconds(0.35f);
		gameObject.SetActive(false);
	}
}

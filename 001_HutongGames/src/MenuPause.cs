/*
 * Shows or hides the pause menu by setting its container active.
 */
using UnityEngine;

public class MenuPause : MonoBehaviour {
	
	public GameObject container;

	public void Show (bool show) {
		container.SetActive(show);
	}
}

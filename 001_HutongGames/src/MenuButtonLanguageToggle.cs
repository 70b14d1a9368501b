/*
 * Button that cycles the game language on each accepted tap and shows the current language name.
 * It then pushes the change to every registered language listener and tracked text mesh localiser.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent (typeof(EventReceiverInput))]
[RequireComponent (typeof(EventReceiverLanguageChange))]
[RequireComponent (typeof(EventReceiverEnableDisable))]
public class MenuButtonLanguageToggle : MenuButtonBase {

	[System.Serializable]
	public class Language{
		public string languageFullName;
		public string languageCode;
	}

	/// <summary>
	/// Both static lists are shared by all instances and outlive scene objects. Destroyed entries
	/// compare equal to null, so they are pruned before use.
	/// </summary>
	static List<TextMeshLocaliser> localisedTextMeshes = new List<TextMeshLocaliser>();
	public static List<EventReceiverLanguageChange> languageChangeListeners = 
								new List<EventReceiverLanguageChange>();

	protected override void Setup(){
		UpdateText();
	}
	
	/// <summary>
	/// An entry stays until StopTrackingLocalisedTextMesh removes it, or until its object is
	/// destroyed and pruned on the next toggle.
	/// </summary>
	public static void TrackLocalisedTextMesh(TextMeshLocaliser ltm){
		localisedTextMeshes.Add (ltm);
	}

	//We need to stop tracking localisedTextMesh on item pooling
	public static void StopTrackingLocalisedTextMesh(TextMeshLocaliser ltm){
		localisedTextMeshes.Remove (ltm);
	}
	
	void UpdateText(){
		textMesh.text = GameController.localisationData.GetCurrentLanguageFullName();
	}
	
	protected override void OnEventTap()
	{
		base.OnEventTap();
		
		if(IsEnabled){
			// The language advances before any listener runs, so each listener reads the new
			// language.
			GameController.localisationData.NextLanguage();
			UpdateText();
			
			//Update languageListeners eventReceiverLanguageChange (made static)
			languageChangeListeners.RemoveAll(listener => listener == null);
			for (int i = 0; i < languageChangeListeners.Count; i++) {
				languageChangeListeners[i].OnEventReceiveLanguageChange();
			}

			//Update localisedTextMeshes mesh
			for (int i = localisedTextMeshes.Count - 1; i >= 0; i--) {

				//if null remove
				if(localisedTextMeshes[i] == null){
					localisedTextMeshes.RemoveAt(i);
					continue;
				}

				localisedTextMeshes[i].SetupForCurrentLanguage();
			}

			OneShotAudioManager.inst.PlayAt(sfxPressed, Vector3.zero, false, 0.272381f, 1, 0, null);
		}
	}
}

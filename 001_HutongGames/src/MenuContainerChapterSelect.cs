/*
 * When enabled, builds a horizontal carousel with one preview per unlocked puzzle, and destroys
 * the previews when disabled. The left and right buttons and the controller stick move an integer
 * target index. Each frame P eases toward that target, and every preview is placed at its offset
 * from P and faded by its distance. A group alpha fades all previews together for show and hide.
 * Tapping a preview writes its index into the level FSM and sends it an event.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuContainerChapterSelect : MonoBehaviour {
	
	public GameObject prefabPuzzleSelectContainer = null;
	public Texture2D[] texturesForPreview = new Texture2D[27];
	public MenuButtonDispatcher buttonLeft;
	public MenuButtonDispatcher buttonRight;
	public PlayMakerFSM fsmLevelControl;
	
	float spacing = 2.5f;
	
	float target;
	
	float P;
	float V;
	public float Vmax = 5;
	public float A = 0.5f;
	
	public float kp = 0.5f;
	public float ki = 0.5f;
	public float kd = 0.5f;
	
	float axisNavigateCooldown = 0f;
	
	AnimFloat animAlpha = new AnimFloat();
	
	void OnEnable(){
		
		GameController gameController = GameController.Instance;
		
		int fullGame = LevelController.GetPuzzleCount();
		fullGame -= 2; //the countdown and end
		
		// Caps the count at the number of selectable puzzles, and the debug cheat shows them all.
		// texturesForPreview needs an entry for each shown index, or the lookup below throws.
		int playerAttainment = Mathf.Min(fullGame, gameController.Attainment.NumPuzzlesUnlocked);
		
		if(gameController.debugCheatUnlockPuzzles){
			playerAttainment = fullGame;
		}
		
		animAlpha.AnimateTo(0,0,0);
		
		for (int i = 0; i < playerAttainment; i++) {
			
			PuzzleElem elem = new PuzzleElem();
			
			elem.gameObject = (GameObject)Instantiate (prefabPuzzleSelectContainer);
			elem.gameObject.transform.parent = transform;
			elem.gameObject.transform.localPosition = Vector3.right * i * spacing;
			elem.puzzleIndex = i;
			
			MeshRenderer meshRenderer = elem.gameObject.GetComponentInChildren<MeshRenderer>();
			meshRenderer.material.mainTexture = texturesForPreview[i];
			elem.meshRenderer = meshRenderer;
			
			TextMesh textMesh = elem.gameObject.GetComponentInChildren<TextMesh>();
			
			string puzzleNumber = LevelController.GetPuzzleNumberFromPuzzleIndex(i);
			string key = LevelController.GetPuzzleKeyFromPuzzleIndex(i);
			
			string puzzleTitleEnglish = GameController.localisationData.GetLocalisedText(key);
			
			textMesh.text = puzzleNumber + "\n" + puzzleTitleEnglish;
			elem.textMesh = textMesh;
			elem.textMeshMeshRenderer = textMesh.GetComponent<MeshRenderer>();
			
			//Add touch detection
			
			//Title is already on the prefab and colliders should be attached in general
			//Just need to add box collider component, which will go to the innermost gameobject of the text, hence "Title" instead of "TextMesh"
			elem.gameObject.transform.Find("Title").gameObject.AddComponent<BoxCollider>();
			
			// elem is declared inside the loop, so each closure captures its own preview and
			// reports that preview's index.
			System.Action touchUp = delegate(){
				//Send game setup data
				fsmLevelControl.FsmVariables.FindFsmInt("SelectedPuzzleSet").Value = elem.puzzleIndex;
				fsmLevelControl.SendEvent("Puzzle Set Selected");
			};
			
			//Add the actions for all event receivers.
			EventReceiverInput[] receivers = elem.gameObject.GetComponentsInChildren<EventReceiverInput>();
			foreach(EventReceiverInput rx in receivers){
				rx.OnEventReceiveTapUp = touchUp;
			}
			
			//Start images at invisible (to-be animated element)
			elem.meshRenderer.material.color = new Color(1,1,1,0);
			elem.textMesh.color = new Color(1,1,1,0);

			puzzleElems.Add(elem);
		}
			
		buttonLeft.OnEventTapAction = delegate() {
			target = Mathf.Clamp(target-1, 0, puzzleElems.Count-1);
		};
		
		buttonRight.OnEventTapAction = delegate() {
			target = Mathf.Clamp(target+1, 0, puzzleElems.Count-1);
		};		
		
		animAlpha.AnimateTo(1,(float)0.5,0);
	}
	
	public void Hide(){
		animAlpha.AnimateTo(0,(float)0.5,0);
		animAlpha.OnComplete = delegate() {
			gameObject.SetActive(false);
			animAlpha.OnComplete = null;
		};
	}

	/// <summary>
	/// Reading renderer.material gave each preview its own material copy, so that copy is destroyed
	/// explicitly alongside the object. Clearing the list lets the next OnEnable start fresh.
	/// </summary>
	void OnDisable(){
		foreach (PuzzleElem elem in puzzleElems) {
			Destroy (elem.meshRenderer.material);
			Destroy (elem.gameObject);
		}
		puzzleElems.Clear();
	}

	class PuzzleElem{
		public int puzzleIndex;
		public GameObject gameObject;
		public MeshRenderer meshRenderer;
		public TextMesh textMesh;

		public MeshRenderer textMeshMeshRenderer;
	}
	
	List<PuzzleElem> puzzleElems = new List<PuzzleElem>();
	
	
	// Update is called once per frame
	void Update () {
		
		float target_sign = 0;

		target_sign = Input.GetAxis("Android:Joy 1:Left_X_Axis");

		// Holding the stick past 0.5 steps once every 0.2 seconds. Letting it fall below 0.5
		// zeroes the cooldown, so the next push steps at once.
		if(axisNavigateCooldown <= 0){
			if(target_sign > 0.5f){
				target = Mathf.Clamp(target + 1, 0, puzzleElems.Count-1);
				axisNavigateCooldown = 0.2f;
			}else if(target_sign < -0.5f){
				target = Mathf.Clamp(target - 1, 0, puzzleElems.Count-1);
				axisNavigateCooldown = 0.2f;
			}
		}

		if(Mathf.Abs(target_sign) < 0.5f){
			axisNavigateCooldown = 0;
		}

		axisNavigateCooldown -= Time.deltaTime;

		
		//Animation Style 2:
		V += (Mathf.Min((target-P), Vmax)-V)*A;
		// Each frame P moves a fraction A·deltaTime of the remaining gap. With A 0.5, target 3, P
		// 0 and 0.02 s frames, P gains 0.03, and the steps shrink as P nears the target.
		P += (target-P)*A* Time.deltaTime;
		
		float alpha = animAlpha.Update();
		
		int i = 0; //index of Element in puzzleElems
		foreach (PuzzleElem elem in puzzleElems) {
			
			float te = i - P;
			
			// Alpha is 1 within half a slot of P and falls linearly to 0 at 1.2 slots: at |te|
			// 0.85 it is 1 - 0.35/0.7 = 0.5. Past 1.2 both renderers are turned off, so at most
			// three previews draw.
			float elemAlpha = (1 - (Mathf.Clamp01((Mathf.Abs(te)-0.5f)/(1-0.3f))));
			
			if(Mathf.Abs(te) > 1.2f)
			{
				elemAlpha = 0;
				elem.meshRenderer.enabled = false;
				elem.textMeshMeshRenderer.enabled = false;
			}
			else
			{
				elem.meshRenderer.enabled = true;
				elem.textMeshMeshRenderer.enabled = true;
			}
			
			
			// Positions are recomputed from P every frame, overriding the spawn positions set in
			// OnEnable.
			elem.gameObject.transform.localPosition = Vector3.right * te * spacing;
			
			elem.meshRenderer.material.color = new Color(1,1,1,elemAlpha*alpha);
			elem.textMesh.color = new Color(1,1,1,elemAlpha*alpha);
			
			i++;
		}
	}
}

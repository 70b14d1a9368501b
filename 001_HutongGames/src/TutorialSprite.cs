/*
 * Shows tutorial sprites with 0.25 second alpha fades. A new sprite first fades the old one out if
 * it is visible, and clearing fades the sprite out and then hides the renderer. Each entry point
 * stops running coroutines first, so only one fade runs at a time.
 */
using UnityEngine;
using System.Collections;

public class TutorialSprite : MonoBehaviour {
	
	SpriteRenderer render;
	
	void Awake (){
		render = GetComponent<SpriteRenderer>();
		render.enabled = false;
	}
	
	public void DisplayTutorial (Sprite newSprite){
		
		//Interupt current animation
		StopAllCoroutines();
		StartCoroutine(AnimateTutorial(newSprite));
	}
	
	public void ClearTutorial (){
		//Interupt current animation
		StopAllCoroutines();
		StartCoroutine(AnimateTutorialOut());
	}
	
	public void OnPause (bool paused){
		StopAllCoroutines();
		
		Color renderColor = render.color;
		// Forcing full alpha keeps an interrupted fade from leaving the sprite partly transparent
		// when it is shown again.
		renderColor.a = 1f;
		render.color = renderColor;
		
		gameObject.SetActive(!paused);
	}
	
	IEnumerator AnimateTutorial(Sprite newSprite){
		
		float t = 0;
		float animTime = 0.25f;
		
		Color startColor = render.color;
		Color endColor = startColor;
		
		//Animate out first
		if(render.enabled){
			endColor.a = 0;
			
			while(t < animTime){
				t += Time.deltaTime;
				// Color.Lerp clamps t / animTime, so a last step that overshoots, such as t 0.3 of
				// 0.25, still lands exactly on the end colour.
				render.color = Color.Lerp (startColor, endColor, t / animTime);
				
				yield return null;
			}
			t = 0;
		}
		
		render.sprite = newSprite;
		render.enabled = true;
		
		startColor.a = 0;
		endColor.a = 1;

		while(t < animTime){
			t += Time.deltaTime;
			render.color = Color.Lerp (startColor, endColor, t / animTime);

			yield return null;
		}
	}
	
	IEnumerator AnimateTutorialOut(){
		
		float t = 0;
		float animTime = 0.25f;
		
		Color startColor = render.color;
		Color endColor = startColor;
		
		endColor.a = 0;
		
		while(t < animTime){
			t += Time.deltaTime;
			render.color = Color.Lerp (startColor, endColor, t / animTime);
			
			yield return null;
		}
		
		render.enabled = false;
	}
}

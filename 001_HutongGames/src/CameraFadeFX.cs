using System;
using UnityEngine;

// Monobehaviour that can fade the main camera to black
// Use this to fade in and out the gameplay camera
public class CameraFadeFX : MonoBehaviour 
{
	private MeshRenderer meshRenderer;

	// Event to handle actions when the screen is completely black
	public Action OnEventFadedToBlack;
	// Event to handle actions when the screen is completely clear
	public Action OnEventFadedToClear;

	// Local variables
	// Allows for the paramaters controlling the opacity of the black sheet to be animated
 	private AnimFloat animAlpha = new AnimFloat();
 
 	// Initialisation, performed on the first frame
	void Start () 
	{
	    // Get the mesh renderer component, used for control opacity of the black
		meshRenderer = GetComponent<MeshRenderer>();

		// Set black sheet to visible 
		animAlpha.AnimateTo(1.0f, 0.0f, 0.0f);
		// The sheet is set fully opaque with a zero time first, so every scene opens from black
		// and then clears over two seconds.
		FadeIn(2.0f);
	}

	// Update called once per frame, after Update
	void LateUpdate () 
	{
		// Control the black sheet alpha using the animated values 
		meshRenderer.material.color = new Color(0.0f, 0.0f, 0.0f, animAlpha.Update());
	}

	// Causing the screen to fade from black to clear
	public void FadeIn(float time) 
	{
		// Start fading in, make the object visible 
		meshRenderer.enabled = true;
		
		// Use the animated values to fade to clear, fire an event on completion
		animAlpha.AnimateTo(0.0f, time, 0.0f);
		// The callback is assigned, not added with +=, so a fade started before this one finishes
		// takes the place of this callback.
		animAlpha.OnComplete = delegate { 
			// Once fully clear the sheet is switched off so it is not drawn.
			meshRenderer.enabled = false;
			
			// Fire the finished event
			if (OnEventFadedToClear != null) OnEventFadedToClear();
		};
	}

	// Causing fade fromm clear to black
	public void FadeOut(float time) 
	{
		// The fade back in lasts as long as the fade out.
		FadeOut(time, time);
	}

	public void FadeOut(float time, float timeFadeIn) 
	{
		// Start fading out, make the object visible 
		meshRenderer.enabled = true;
		
		// Use the animated values to fade to black, fire the event on completion
		animAlpha.AnimateTo(1.0f, time, 0.0f);
		animAlpha.OnComplete = delegate { 
			// Fire the finished event
			if (OnEventFadedToBlack != null) OnEventFadedToBlack();
			
			// Handlers of OnEventFadedToBlack run while the screen is fully black, and the fade
			// back to clear starts right after them.
			FadeIn(timeFadeIn);
		};
	}
}

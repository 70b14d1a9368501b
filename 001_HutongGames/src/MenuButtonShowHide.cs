/*
 * Fades a menu button's material alpha in when it is enabled and out on Hide, then deactivates the
 * object once the fade-out completes.
 */
using UnityEngine;

public class MenuButtonShowHide : MonoBehaviour {
	
	MeshRenderer meshRenderer;
	float alpha = 0;
	AnimFloat animAlpha = new AnimFloat();
	
	void Start(){
		alpha = 0;
		UpdateAlpha(alpha);
	}
	
	void OnEnable(){
		meshRenderer = GetComponent<MeshRenderer>();
		
		animAlpha.AnimateTo(0,0,0);
		animAlpha.AnimateTo(1,(float)0.35,0);
		
		// Clears any Hide callback left from before the object was disabled, so that callback
		// cannot deactivate the re-shown button.
		animAlpha.OnComplete = null;
		
		UpdateAlpha(0);
	}
	
	void OnDisable(){
		alpha = 0;
		UpdateAlpha(alpha);
	}
	
	public void Hide(){
		animAlpha.AnimateTo(0,(float)0.35,0);
		animAlpha.OnComplete = delegate() {
			gameObject.SetActive(false);
			animAlpha.OnComplete = null;
		};
	}
	
	void Update(){
		alpha = animAlpha.Update();
		UpdateAlpha(alpha);
	}
	
	void UpdateAlpha(float alpha){
		if(meshRenderer != null){
			Color color = meshRenderer.material.color;
			color.a = alpha;
			meshRenderer.material.color = color;
		}
	}
}

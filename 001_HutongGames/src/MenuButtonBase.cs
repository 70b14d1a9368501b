/*
 * Base class for menu buttons. It wires the required input, language and enable/disable receivers
 * to focus colouring, a tap lockout and optional hold-to-repeat, and passes accepted taps to the
 * virtual OnEventTap that subclasses override. Setup runs from both OnEnable and Start, so on
 * first activation it runs twice.
 */
using UnityEngine;

[RequireComponent (typeof(EventReceiverInput))]
[RequireComponent (typeof(EventReceiverLanguageChange))]
[RequireComponent (typeof(EventReceiverEnableDisable))]
public class MenuButtonBase : MonoBehaviour {
	public AudioClip sfxPressed;
	public AudioClip sfxFailed;
	public bool Label = false;

	bool _enabled = true;

	/// <summary>
	/// While _clickTimer is above zero the button counts as clicked. An accepted tap sets it to
	/// _clickTimerMax and Update counts it down, so a tap within 0.25 seconds of an accepted one
	/// fails.
	/// </summary>
	float _clickTimer = 0;
	float _clickTimerMax = 0.25f;
	float _multiTapTime = 0.2f;
	float _multiTapTimeMax = 0.2f;

	public TextMesh textMesh;
	public MenuButtonShowHide[] buttonsToEnableOnClick;
	public MenuButtonShowHide[] buttonsToDisableOnClick;
	public bool MultiTapOnHold = false;

	public Color colorOnActive = Color.white;
	public Color colorOnInactive = Color.gray;
	public Color colorOnFocused = Color.white;
	public Color colorOnPressed = Color.white;
	
	public bool IsLabel {
		get {
			return this.Label;
		}
		set {
			this.Label = value;
		}
	}
	
	public bool IsEnabled
	{
		get {
			return _enabled;
		}
	}

	/// <summary>
	/// Update does not run while the object is disabled, so without this reset a running timer
	/// would still block the first tap after the button is shown again.
	/// </summary>
	void OnDisable(){
		_clickTimer = 0;
	}
	
	// Use this for initialization
	void Start () {
		EventReceiverInput eventReceiverInput = GetComponent<EventReceiverInput>();
		EventReceiverLanguageChange eventReceiverLanguage = GetComponent<EventReceiverLanguageChange>();
		EventReceiverEnableDisable eventReceiverEnable = GetComponent<EventReceiverEnableDisable>();
		
		eventReceiverLanguage.OnEventReceiveLanguageChange = OnEventLanguageChange;
		
		eventReceiverInput.OnEventReceiveFocusEnter += delegate() {
			
			if(!IsClicked && _enabled && !IsLabel){
				GetComponent<Renderer>().material.color = colorOnFocused;
			}
		};
		
		eventReceiverInput.OnEventReceiveFocusExit+= delegate() {
			if(!IsClicked && _enabled && !IsLabel){
				GetComponent<Renderer>().material.color = colorOnActive;
			}
		};
	
		// The default tap handler is installed only if none is assigned yet. The language and
		// enable handlers below are assigned with = and replace any earlier one.
		if(eventReceiverInput.OnEventReceiveTapDown == null){
			eventReceiverInput.OnEventReceiveTapDown = OnTap;
		}
		
		if(MultiTapOnHold){
			eventReceiverInput.OnEventReceiveTapHeld = OnTapHeld;
			eventReceiverInput.OnEventReceiveTapUp = delegate() {
				_multiTapTime = _multiTapTimeMax;
			}; 
		}
		
		eventReceiverEnable.OnEventReceiveDisable = OnEventDisable;
		eventReceiverEnable.OnEventReceiveEnable = OnEventEnable;
		
		Setup ();
	}

	void OnEnable(){
		Setup();
	}

	protected virtual void Setup(){}
	
	protected virtual void OnEventLanguageChange(){}
	
	protected virtual void OnEventDisable(){
		SetEnabled(false);
	}
	
	protected virtual void OnEventEnable(){
		SetEnabled(true);
	}
	
	public void SetEnabled(bool enabled){
		_enabled = enabled;
		
		if(!_enabled){
			GetComponent<Renderer>().materials[0].color = colorOnInactive;
		}
	}
	
	/// <summary>
	/// Runs each frame while held, counting _multiTapTime down by frame time and firing a tap once
	/// it reaches zero. At 0.05 s per frame that is about every fifth frame.
	/// </summary>
	protected void OnTapHeld(){
		if(_multiTapTime > 0){
			_multiTapTime -= Time.deltaTime;
		}else{
			_multiTapTime = _multiTapTimeMax;
			// Repeats come faster than the click lockout, which is only for separate taps.
			_clickTimer = 0;
			OnTap ();
		}
	}
	
	protected void OnTap(){
		
		// Rejected taps play sfxFailed. Accepted ones show and hide the related buttons, start the
		// lockout, then run the subclass hook.
		if(!IsEnabled || IsClicked){
			OnClickFailed();
			return;
		}
		
		//Activate related buttons
		for (int i = 0; i < buttonsToEnableOnClick.Length; i++) {
			buttonsToEnableOnClick[i].gameObject.SetActive(true);	
		}

		//Disable related buttons
		for (int i = 0; i < buttonsToDisableOnClick.Length; i++) {
			buttonsToDisableOnClick[i].Hide();	
		}
		
		Click();
		OnEventTap();
	}
	
	protected virtual void OnEventTap(){
		
	}
	
	void Update(){
		if(_clickTimer > 0){
			_clickTimer -= Time.deltaTime;
		}
	}
	
	void Click(){
		_clickTimer = _clickTimerMax;
	}
	
	bool IsClicked{
		get {
			return _clickTimer > 0;
		}
	}
	
	protected void OnClickFailed(){
		OneShotAudioManager.inst.PlayAt(sfxFailed, Vector3.zero, false, 1, 1, 0, null);
	}
}

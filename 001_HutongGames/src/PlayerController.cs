/*
 * Lets the player grab, move and throw physics objects from a distance, along the view ray or,
 * with a tracked remote, along the remote's pointer ray. Each Update picks the control type on
 * Android, reads grab, throw and depth input, and fits the held depth to target planes. It then
 * runs one of two states: Looking searches for an object to highlight and grab, and Grabbing
 * decides when to throw or release. While Grabbing, FixedUpdate runs a damped spring that pulls
 * the held body toward a point at gameObjectHeldTargetZDepth along TKSource.forward, and drops the
 * body when geometry blocks it. LateUpdate then places the crosshair, and gaze-driven event
 * receivers get their focus and tap events at the end of Update.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PlayerController : MonoBehaviour
{
		/////////////// INTERNAL ENUMS AND STRUCTS ////////////////
		public enum InputType
		{		
				Touch, GamePad, XboxController, GearVRController
		}

		/// <summary>
		/// The default (Looking) is the first value, so a new controller starts out searching for
		/// objects.
		/// </summary>
		public enum InteractiveState
		{
				Looking,
				Grabbing
		}

		/// <summary>
		/// The integer value of each state indexes droppedStateEvents, so the order here must match
		/// that list.
		/// </summary>
		public enum Dropped_State
		{
				PlayerReleased,
				Thrown,
				Obstructed,
				ObstructedByPipe
		}

		/// <summary>
		/// Read as droppedStateEvents[(int)droppedState] in TKObjectRelease; adding a Dropped_State
		/// without a matching entry throws ArgumentOutOfRangeException there.
		/// </summary>
		private List<string> droppedStateEvents = new List<string>() { 
				"TKObjectDrop",
				"TKObjectThrown",
				"TKObjectObstructed",
				"TKObjectObstructedByPipe" 
		};
		/// <summary>
		/// Curve settings for the Android gamepad depth stick, filled in Awake with sensitivity
		/// 0.2, exponent 1 and range 1.
		/// </summary>
		public struct AndroidInputSettings
		{
				public float kSensitivity;
				public float kNonLinearity;
				public float kMaxRange;
		};

		public class AndroidInput
		{
				public AndroidInputSettings settingsGamepad;

				public Vector2 axisStart;
				public Vector2 axisLast;
				public Vector2 axisCurrent;
				public float deadzone = 2.0f;

				/// <summary>
				/// True while x has moved no more than deadzone from axisStart; for example, start
				/// 10 and current 11.5 gives 1.5, which is within 2.
				/// </summary>
				public bool AxisXInDeadZone {
						get {
								return Mathf.Abs (axisStart.x - axisCurrent.x) <= deadzone;
						}
				}

				public bool AxisYInDeadZone {
						get {
								return Mathf.Abs (axisStart.y - axisCurrent.y) <= deadzone;
						}
				}

		}

		private InteractiveState interactiveState;

		private Transform parentTransform;

		/// <summary>
		/// Radius of the sphere casts that find objects to highlight; kTKRange is their length.
		/// </summary>
		private const float kTKRangeRadius = 0.8f;
		/// <summary>
		/// Grabbing clamps the held depth to between this minimum and kTKMaxDistance.
		/// </summary>
		private const float kTKMinDistance = 2f;

		/// <summary>
		/// Scales the ZDepth axis and, on Windows, right-drag Mouse Y into a per-frame depth
		/// change.
		/// </summary>
		private const float kMouseScrollMultiplier = 0.1f;

		/// <summary>
		/// At most one object is highlighted at a time; TKObjectHighlight and TKObjectUnhighlight
		/// keep this field and its Highlighter flag in step.
		/// </summary>
		private GameObject gameObjectHighlighted;

		/// <summary>
		/// The solver pushes gameObjectHeldToSolve, while gameObjectHeld drives highlighting,
		/// release and the grab checks. TKObjectGrab sets both and TKObjectRelease clears both.
		/// </summary>
		private GameObject gameObjectHeldToSolve;
		private GameObject gameObjectHeld;
		/// <summary>
		/// SolveLinear reads IsCollidingWithStatic and CollisionNormals from this to decide whether
		/// a push into static geometry should drop the object.
		/// </summary>
		private CollisionState heldCollisionState;
		private TKInterativeObject tkInteractiveObject;
		private ShakeOnTKForce shakeOnTKForce;

		/// <summary>
		/// Sent to LevelFSM on grab; the voice event that follows sits inside the same non-empty
		/// check, so emptying this string silences both.
		/// </summary>
		private string OnEventTKObjectGrab = "OnPuzzleContinue";
		private string EventTKObjectGrab = "TKObjectGrab";
		private string EventTKObjectGrabHeavy = "TKObjectGrabHeavy";

		/// <summary>
		/// NonSerialized keeps inspector values from being saved, so the value set in code applies.
		/// </summary>
		[NonSerialized]
		public float kTKRange = 55f;
		[NonSerialized]
		public float kTKMaxDistance = 24f;

		/// <summary>
		/// Saved at grab and restored at release, because SolveAngular overwrites angularDrag with
		/// 1 on every physics step.
		/// </summary>
		private float
				gameObjectHeldPreviousDrag;

		private float
				gameObjectHeldPreviousDragAngular;

		/// <summary>
		/// Distance along TKSource.forward at which the held object is pulled. Grab sets it, depth
		/// input and target planes change it, obstruction hits snap it, and Grabbing clamps it.
		/// </summary>
		private float
				gameObjectHeldTargetZDepth;

		/// <summary>
		/// Start of the current Gear VR touchpad swipe or touch drag; it is the reference for the
		/// depth offset.
		/// </summary>
		private float
				startAndroidZDepthVal;

		private float
				modAndroidZDepthVal;

		/// <summary>
		/// Latch set on grab press; _InputIsGrabUp clears it when the button is found released, so
		/// that getter reports each release only once.
		/// </summary>
		private bool
				inputIsDown;

		/// <summary>
		/// Tells whether the current touchpad contact has already captured its start y, so the
		/// start is not moved as the finger slides.
		/// </summary>
		private bool
				movedThisGearVRTouch = false;

		/// <summary>
		/// Static, so every PlayerController instance shares it.
		/// </summary>
		public static InputType controlInputType = InputType.GamePad;

		private const bool kAlternateControls = true;

		private float
				inputLastTimeInputTypeChecked;

		/// <summary>
		/// Last mouse or touch delta while button 0 is held; the Android touch throw needs its y
		/// above 0.9, and a throw resets y to 0.
		/// </summary>
		private Vector2
				inputVelocityOnInputDown = Vector2.zero;

		/// <summary>
		/// Spring constants for the pull toward the target. An object 1 unit off target and at rest
		/// gets 800 units of force before clamping.
		/// </summary>
		private const float kGrabSpringLinearTightness = 800.0f;
		private const float kGrabSpringLinearDamping = 60.0f;
		private const float kGrabSpringAngularTightness = 220.0f;
		private const float kGrabSpringAngularDamping = 4.0f;

		/// <summary>
		/// A factor of 1 leaves the force unchanged while the object touches static colliders.
		/// </summary>
		private const float kGrabStaticCollisionReductionFactor = 1.0f;
		/// <summary>
		/// Largest jump to an obstruction depth allowed before the object is dropped. With a target
		/// of 10, a wall at 9.5 snaps the depth to 9.5; a wall at 9.3 differs by 0.7 and drops the
		/// object.
		/// </summary>
		private const float kGrabMaxDistanceZAlter = 0.6f;
		private const float kAndroidDeadZone = 2.0f;
		private const float kAndroidZDepthMultiplier = 0.00915f;
		/// <summary>
		/// Grace period before an object that has lost its solver target, but is still marked held,
		/// is released.
		/// </summary>
		private const float kObjectHoldTime = 0.35f;

		private bool objectHoldTimerStarted = false;

		private float objectHoldStartTime = 0;

		private const float kTimeToWaitAfterGrab = 0.5f;

		private float
				timerAfterGrab;

		/// <summary>
		/// Time passed since depth input last reset timerAfterDepthChange; with the timer at 0.05
		/// this returns 0.2 - 0.05 = 0.15.
		/// </summary>
		public float TimeAfterDepthChange{
			get{
				return -(timerAfterDepthChange - kTimeToWaitAfterDepthChange );
			}
		}

		/// <summary>
		/// After a release, Looking skips the highlight and grab search for this long.
		/// </summary>
		private const float kTimeToWaitAfterRelease = 0.18f;

		private float
				timerAfterDrop;

		/// <summary>
		/// Depth input resets the timer to this value. A grab-up releases only after the timer goes
		/// below zero, and "Reached Max Z Depth" is sent only while it is still positive.
		/// </summary>
		private const float kTimeToWaitAfterDepthChange = 0.2f;

		private float
				timerAfterDepthChange;

		/// <summary>
		/// Set on grab. The grab-up that follows the grabbing press clears it instead of releasing,
		/// so a later press and release is needed to drop the object.
		/// </summary>
		private bool
				hackInitialGrabBool;

		public AndroidInput
				inputAndroid = new AndroidInput ();

		public float kThrowForce = 45f;

		public bool powerTKAllowed = true;

		public bool powerTKThrowAllowed = true;

		public bool powerTKZDepthAllowed = true;

		/// <summary>
		/// Heavy objects can be grabbed only while this is true; otherwise the attempt sends
		/// "Attempted Interaction".
		/// </summary>
		public bool
				powerTKHeavyPickupAllowed = false;

		public bool PowerTKHeavyPickupAllowed{
			get{
				return powerTKHeavyPickupAllowed;
			}
			set{
				powerTKHeavyPickupAllowed = value;
			}
		}

		/// <summary>
		/// While either of these objects is active in the hierarchy, the pause menu cannot open; an
		/// active HACK_CreditsRef also lets the pause input skip the credits.
		/// </summary>
		public GameObject 
				HACK_ThanksForPlayingRef;
		public GameObject 
				HACK_CreditsRef;

		/// GAZE EVENT RECEIVERS
		private bool inputIsGrabUp;

		/// <summary>
		/// eventReceiverCurrent is the receiver that got a tap down and is waiting for the tap up;
		/// while it is set, IsEventReceiverActive stops TK highlighting.
		/// eventReceiverCurrentFocused is the receiver currently under gaze.
		/// </summary>
		private EventReceiverInput eventReceiverCurrent;
		private EventReceiverInput eventReceiverCurrentFocused;

		public GameObject pauseMenu;

		/// <summary>
		/// All TK rays, the target point and the grab depth use this. SendReceiverEvents and
		/// SentLookAtEvents use parentTransform for gaze instead, except for the remote case in
		/// SendReceiverEvents.
		/// </summary>
		private Transform TKSource {
				get {
						return PlayerController.controlInputType == PlayerController.InputType.GearVRController ? remotePointer.transform : transform;
				}
		}

		/// <summary>
		/// Static and polled once in each Update, along with OVRInput.Update, before any input
		/// property reads it.
		/// </summary>
		public static OVRPoller ovrPoller = new OVRPoller ();

		[SerializeField]
		private LineRenderer
				remotePointer;

		public bool pauseMenuEnabled;
		public bool pauseMenuShown;

		public AudioClip sfxOnHighlight;
		public AudioClip sfxOnGrab;
		public AudioClip sfxOnRelease;
		public AudioClip sfxOnThrow;

		/// <summary>
		/// Makes the credits skip fire only once.
		/// </summary>
		private bool creditsSkipped = false;

		/// <summary>
		/// Looked up by name under the parent in Start; LateUpdate logs an error every frame if it
		/// is missing.
		/// </summary>
		private Transform _crosshair;
		
		static int index = 0;

		/// <summary>
		/// When set, and its TKAllowed is true, Update flashes the reset switch whenever the
		/// object's center is hidden from TKSource.
		/// </summary>
		private TKInterativeObject _targetForResetButtonToFlashWhenObscured;
		public TKInterativeObject TargetForResetButtonToFlashWhenObscured {
			get { return _targetForResetButtonToFlashWhenObscured; }
			set { _targetForResetButtonToFlashWhenObscured = value; }
		}

		/// <summary>
		/// Fetched from GameController on the first Update that finds it null, so flashing starts
		/// on the frame after that.
		/// </summary>
		private ResetSwitch _resetSwitchRef;

		/// <summary>
		/// The highlight sound plays only when nothing was highlighted before; switching straight
		/// from one object to another moves the flag without a sound. The object must carry a
		/// Highlighter.
		/// </summary>
		private void TKObjectHighlight (GameObject gameObject)
		{
				if (gameObjectHighlighted == null) {
						gameObjectHighlighted = gameObject;
						gameObjectHighlighted.GetComponent<Highlighter> ().highlighted = true;
						OneShotAudioManager.inst.PlayAt (sfxOnHighlight, gameObject.transform.position, false, 0.15f, 1f, 0);
				} else if (gameObjectHighlighted != gameObject) {
						gameObjectHighlighted.GetComponent<Highlighter> ().highlighted = false;
						gameObjectHighlighted = gameObject;
						gameObjectHighlighted.GetComponent<Highlighter> ().highlighted = true;
				}
		}

		private void TKObjectUnhighlight ()
		{
				if (gameObjectHighlighted != null) {
						gameObjectHighlighted.GetComponent<Highlighter> ().highlighted = false;
						gameObjectHighlighted = null;
				}
		}

		/// <summary>
		/// Switches to Grabbing and sets up the body. The object must carry a Rigidbody,
		/// CollisionState, TKInterativeObject and Highlighter. gameObjectHeldToSolve is assigned
		/// before the depth is computed because CalculateTargetDistanceUsingHeld reads it, and drag
		/// is saved before the solver changes it.
		/// </summary>
		private void TKObjectGrab (GameObject gameObject)
		{
				OneShotAudioManager.inst.PlayAt (sfxOnGrab, transform.position, false, 0.5f, 1f, 0);
				interactiveState = InteractiveState.Grabbing;
				timerAfterGrab = kTimeToWaitAfterGrab;
				hackInitialGrabBool = true;

				gameObjectHeldToSolve = gameObject;
				gameObjectHeld = gameObjectHeldToSolve;
				heldCollisionState = gameObject.GetComponent<CollisionState> ();
				// Uses only the projection onto the forward ray. An object at offset (2, 0, 10)
				// from a source facing +z gets depth 10, so the spring then pulls it sideways onto
				// the ray.
				gameObjectHeldTargetZDepth = CalculateTargetDistanceUsingHeld ();
				gameObjectHeldPreviousDrag = gameObjectHeldToSolve.GetComponent<Rigidbody> ().drag;
				gameObjectHeldPreviousDragAngular = gameObjectHeldToSolve.GetComponent<Rigidbody> ().angularDrag;
				tkInteractiveObject = gameObject.GetComponent<TKInterativeObject> ();

				gameObjectHeldToSolve.GetComponent<Rigidbody> ().WakeUp ();
				// Gravity is turned off only for objects that can be lifted; others stay under
				// gravity and are pushed along.
				if (tkInteractiveObject.CanBeLifted ()) {
						gameObjectHeldToSolve.GetComponent<Rigidbody> ().useGravity = false;
				}

				gameObjectHeld.GetComponent<Highlighter> ().selected = true;
				
				shakeOnTKForce = gameObjectHeld.GetComponent<ShakeOnTKForce> ();
				if (!string.IsNullOrEmpty (OnEventTKObjectGrab)) {
						GameController.Instance.LevelFSM.SendEvent (OnEventTKObjectGrab);
						if (GameController.Instance.VOFSM != null) {
								GameController.Instance.VOFSM.SendEvent (tkInteractiveObject.weight == TKInterativeObject.Weight.Heavy ? EventTKObjectGrabHeavy : EventTKObjectGrab);
						}
				}
		}

		/// <summary>
		/// State, drop timer and sound are handled before the null check, so a call with nothing
		/// held still returns to Looking, starts the 0.18 s pause and plays the release sound. The
		/// voice event is sent only when an object was held.
		/// </summary>
		private void TKObjectRelease (Dropped_State droppedState = Dropped_State.Obstructed)
		{
				objectHoldTimerStarted = false;
				timerAfterDrop = kTimeToWaitAfterRelease;
				interactiveState = InteractiveState.Looking;

				if (droppedState == Dropped_State.Thrown) {
						OneShotParticleSystemManager.inst.Play ("FX_TK_ShockWave", gameObjectHeld.transform.position, Quaternion.identity, Vector3.one, null, true);
						OneShotAudioManager.inst.PlayAt (sfxOnThrow, transform.position, false, 0.5f, 1f, 0);
				} else {
						OneShotAudioManager.inst.PlayAt (sfxOnRelease, transform.position, false, 0.5f, 1f, 0);
				}

				if (gameObjectHeld == null) {
						return;
				}

				gameObjectHeld.GetComponent<Highlighter> ().selected = false;
				// Gravity is restored for every released object, including ones that never had it
				// turned off.
				gameObjectHeld.GetComponent<Rigidbody> ().useGravity = true;
				
				gameObjectHeld.GetComponent<Rigidbody> ().drag = gameObjectHeldPreviousDrag;
				gameObjectHeld.GetComponent<Rigidbody> ().angularDrag = gameObjectHeldPreviousDragAngular;

				gameObjectHeld = null;
				gameObjectHeldToSolve = null;
				tkInteractiveObject = null;
				// Puts the shaken child mesh back at its rest pose, so no shake offset remains
				// after release.
				if (shakeOnTKForce != null) {
						shakeOnTKForce.ChildMeshTransform.localPosition = Vector3.zero;
						shakeOnTKForce.ChildMeshTransform.localRotation = Quaternion.identity;
				}
				shakeOnTKForce = null;

				if (GameController.Instance.VOFSM != null) {
						GameController.Instance.VOFSM.SendEvent (droppedStateEvents [(int)droppedState]);
				}
		}

		private Vector3 GetTargetPosition ()
		{
				// Point in front of TKSource at the held depth; the solver pulls the object toward
				// this point.
				return TKSource.position + TKSource.forward * gameObjectHeldTargetZDepth;
		}

		private float GetDistanceToHeld ()
		{
				return Vector3.Distance (transform.position, gameObjectHeld.transform.position);
		}

		/// <summary>
		/// Damped spring force F = -k(x - target) - c·v. With the object 0.5 above target (x = (0,
		/// 0.5, 0)) and v = (0, -1, 0): F.y = -800·0.5 + 60·1 = -340.
		/// </summary>
		private Vector3 CalculateForce (Vector3 targetPosition, float springTightness, float springDamping)
		{
				float kSpring = springTightness;
				float kDamping = springDamping;
		
				// required state
				Vector3 x = gameObjectHeldToSolve.transform.position - targetPosition;
				Vector3 v = gameObjectHeldToSolve.GetComponent<Rigidbody> ().velocity;
		
				// force
				return -kSpring * x - kDamping * v;
		}

		/// <summary>
		/// Finds the rotations that carry the current forward and up onto the target's forward and
		/// up, and applies them to the world axes. Cross products then turn the remaining error
		/// into a torque axis, and angular velocity is damped. When the object is aligned, both
		/// cross products are zero and only damping remains.
		/// </summary>
		private Vector3 CalculateTorque (Quaternion targetRotation, float springTightness, float springDamping)
		{
				float kSpring = springTightness;
				float kDamping = springDamping;
		
				// required state
				Vector3 w = gameObjectHeldToSolve.GetComponent<Rigidbody> ().angularVelocity;
				Vector3 newForwardDelta = Quaternion.FromToRotation (gameObjectHeldToSolve.transform.forward, targetRotation * Vector3.forward) * Vector3.forward;
				Vector3 newUpDelta = Quaternion.FromToRotation (gameObjectHeldToSolve.transform.up, targetRotation * Vector3.up) * Vector3.up;
				Vector3 rotationalInequality = Vector3.Cross (newForwardDelta, Vector3.forward) + Vector3.Cross (newUpDelta, Vector3.up);
		
				// torque
				return -kSpring * rotationalInequality - kDamping * w;
		}

		private const float kThrowTimeClickThreshold = 0.2f;
		private float throwTimestampClick;


		private const int kMinHitObstructionCount = 0;
		private const int kMaxHitObstructionCount = 2;

		/// <summary>
		/// LayerMask.NameToLayer gives -1 for an undefined name, and in C# 1 &lt;&lt; -1 evaluates
		/// as 1 &lt;&lt; 31, so an undefined layer adds bit 31 to these masks.
		/// </summary>
		private int MaskTKGlass {
				get {
						return 1 << LayerMask.NameToLayer ("LayerTKGlass");
				}
		}

		private int MaskTKBlockers {
				get {
						return (1 << LayerMask.NameToLayer ("Default")) 
								| (1 << LayerMask.NameToLayer ("LayerTKInteractive"))
								| (1 << LayerMask.NameToLayer ("LayerTKGlassFrosted"))
								| (1 << LayerMask.NameToLayer ("LayerEnvironmentWater"))
								| (1 << LayerMask.NameToLayer ("LayerEnvironmentCollision"))
								| (1 << LayerMask.NameToLayer ("LayerEnvironment"))
								| (1 << LayerMask.NameToLayer ("LayerTKPowerBlocker"))
								| (1 << LayerMask.NameToLayer ("LayerTKForceField"));
				}
		}

		/// <summary>
		/// Built on first read and cached; the uncached masks below recompute on every read.
		/// </summary>
		int? _MaskTKDefault = null;

		private int MaskTKDefault {
				get {
						if(!_MaskTKDefault.HasValue){
							_MaskTKDefault = (1 << LayerMask.NameToLayer ("Default")) 
								| (1 << LayerMask.NameToLayer ("LayerTKInteractive"))
								| (1 << LayerMask.NameToLayer ("LayerTKGlassFrosted"))
								| (1 << LayerMask.NameToLayer ("LayerTKPowerBlocker"))
							    | (1 << LayerMask.NameToLayer ("LayerTKForceField"));
						}
						return _MaskTKDefault.Value;
				}
		}

		int? _MaskTKAll = null;

		private int MaskTKAll {
				get {
					if(!_MaskTKAll.HasValue){
						_MaskTKAll = (1 << LayerMask.NameToLayer ("Default"))
									| (1 << LayerMask.NameToLayer ("LayerTKInteractive"))
									| (1 << LayerMask.NameToLayer ("LayerTKGlass"))
									| (1 << LayerMask.NameToLayer ("LayerTKGlassFrosted"))
									| (1 << LayerMask.NameToLayer ("LayerTKPowerBlocker"))
									| (1 << LayerMask.NameToLayer ("LayerTKForceField"));
					}
					return _MaskTKAll.Value;
				}
		}

		int ?_MaskCrosshair = null;
		
		private int MaskCrosshair {
				get {
						if (!_MaskCrosshair.HasValue) {
								_MaskCrosshair = (1 << LayerMask.NameToLayer ("Default"))
									| (1 << LayerMask.NameToLayer ("LayerTKInteractive"))
									| (1 << LayerMask.NameToLayer ("LayerTKGlass"))
									| (1 << LayerMask.NameToLayer ("LayerTKGlassFrosted"))
									| (1 << LayerMask.NameToLayer ("LayerTKForceField"))
									| (1 << LayerMask.NameToLayer ("LayerEnvironment"))
									| (1 << LayerMask.NameToLayer ("LayerEnvironmentCollision"))
									| (1 << LayerMask.NameToLayer ("LayerEventReceiver"))
									| (1 << LayerMask.NameToLayer ("LayerEnvironmentWater"));
						}
						return _MaskCrosshair.Value;
				}
		}

		private int MaskTKInteractiveWithBlockers {
				get {
						return (1 << LayerMask.NameToLayer ("LayerTKInteractive")) 
								| (1 << LayerMask.NameToLayer ("LayerTKGlassFrosted"))
								| (1 << LayerMask.NameToLayer ("LayerTKPowerBlocker"))
								| (1 << LayerMask.NameToLayer ("LayerTKForceField"));
				}
		}

		private int MaskTKInteractive {
				get {
						return 1 << LayerMask.NameToLayer ("LayerTKInteractive");
				}
		}

		/// <summary>
		/// Shift binds tighter than |, so this is the event-receiver bit OR the TK interactive bit,
		/// even without parentheses around the first term.
		/// </summary>
		private int MaskEventReceivers {
				get {
						return 1 << LayerMask.NameToLayer ("LayerEventReceiver")
								| (1 << LayerMask.NameToLayer ("LayerTKInteractive"));
				}
		}

		private int MaskLookAtReceivers {
				get {
						return 1 << LayerMask.NameToLayer ("LayerLookAtReceiver");
				}
		}

		/// <summary>
		/// Default is included so that solid geometry appears in the plane ray cast and stops the
		/// plane search in Update.
		/// </summary>
		private int MaskTKTargetPlane {
				get {
						return (1 << LayerMask.NameToLayer ("Default")) 
								| (1 << LayerMask.NameToLayer ("LayerTKTargetPlane"));
				}
		}

		/// <summary>
		/// Default is included so that geometry in front of a target point blocks it; SolveLinear
		/// then checks the hit's layer.
		/// </summary>
		private int MaskTKTargetPoint {
				get {
						return (1 << LayerMask.NameToLayer ("Default")) 
								| (1 << LayerMask.NameToLayer ("LayerTKTargetPoint"));
				}
		}

		/// <summary>
		/// Computes the spring force toward the target point, then changes or cancels it in order.
		/// Blockers on the ray either snap the depth or drop the object, pushes into static
		/// geometry are tested, target points zero some axes, and a line-of-sight check runs. Force
		/// is then clamped by the weight and water rules, and joints may break. Any release returns
		/// before force is applied.
		/// </summary>
		private void SolveLinear ()
		{
				if (gameObjectHeldToSolve == null) {
						return;
				}

				var targetPosition = GetTargetPosition ();
		
				// force
				var forceLinear = CalculateForce (targetPosition, kGrabSpringLinearTightness, kGrabSpringLinearDamping);
		
				//HARD-KINEMATIC OBTRUSION CHECK
				var rayFromPosition = TKSource.position;
				var rayForward = TKSource.forward;
				// RaycastAll does not return hits in distance order, so they are sorted to find
				// the nearest blocker first.
				var hits = Physics.RaycastAll (rayFromPosition, rayForward, gameObjectHeldTargetZDepth, MaskTKAll);

				Array.Sort (hits, delegate(RaycastHit hit1, RaycastHit hit2) {
						return hit1.distance.CompareTo (hit2.distance);
				});

				// The first hit wins if it is not the held object, not another TK interactive
				// object and not glass; the rest are ignored.
				foreach (var raycastHit in hits) {
						if (raycastHit.collider.gameObject == gameObjectHeldToSolve) {
								continue;
						}
						if (raycastHit.transform.GetComponent<TKInterativeObject> () != null) {
								continue;
						}
			
						TKMaterial tkMaterial = raycastHit.collider.GetComponent<TKMaterial> ();
						if (tkMaterial != null && tkMaterial.type == TKMaterial.TKType.Glass) {
								continue;
						}
			
						// Pulls toward a point 0.2 off the blocker's surface along its normal,
						// rather than into it.
						forceLinear = CalculateForce (raycastHit.point + raycastHit.normal * 0.2f, kGrabSpringLinearTightness, kGrabSpringLinearDamping);
						if (Mathf.Abs (raycastHit.distance - gameObjectHeldTargetZDepth) > kGrabMaxDistanceZAlter) {
								TKObjectRelease (Dropped_State.Obstructed);
								return;
						}
						gameObjectHeldTargetZDepth = raycastHit.distance;				

						break;
				}

				// The summed contact normals are compared with the vector from the target to the
				// object. If they line up above 0.4 and the target is more than 3 units away, a
				// ray from the object to the target is cast; any blocker on it drops the object.
				if (heldCollisionState.IsCollidingWithStatic) {
						Vector3[] normals = heldCollisionState.CollisionNormals;
						var interactivePosition = tkInteractiveObject.transform.position;
						var heldToInteractVector = interactivePosition - targetPosition;
						var sumVector = Vector3.zero;
						foreach (Vector3 normal in normals) {
								sumVector += normal;
						}
						var rayhitThreshold = 0.4f;
						var distanceToObjectRequiredToPush = 3.0f;
						if (Vector3.Dot (-Vector3.Normalize (sumVector), -Vector3.Normalize (heldToInteractVector)) > rayhitThreshold && heldToInteractVector.magnitude > distanceToObjectRequiredToPush) {
								Vector3 heldLocation = gameObjectHeld.transform.position;
								Vector3 ray = targetPosition - heldLocation;
								Debug.DrawRay (heldLocation, ray);
								if (Physics.Raycast (heldLocation, ray, ray.magnitude, MaskTKBlockers)) {
										TKObjectRelease (Dropped_State.Obstructed);
										return;
								}
						}
			
						forceLinear *= kGrabStaticCollisionReductionFactor;
				}
		
				//TK TARGET POINT COLLISION CHECK
				_focusedTKTargetPoint = null;
				RaycastHit hit;
				if (Physics.Raycast (rayFromPosition, rayForward, out hit, gameObjectHeldTargetZDepth, MaskTKTargetPoint)
					&& hit.collider.gameObject.layer == LayerMask.NameToLayer ("LayerTKTargetPoint")) {
						_focusedTKTargetPoint = hit.collider.GetComponent<TKTargetPoint> ();
			
						// Axes are zeroed only while the held collider is inside the point's
						// volume, and only for effect types that act before release.
						if (_focusedTKTargetPoint.effectType != TKTargetPoint.TargetPointEffectType.E_OnlyWhenReleased) {
								if( _focusedTKTargetPoint.useForceLinear && _focusedTKTargetPoint.IsColliderInVolume(gameObjectHeld.GetComponent<Collider>())){
										if (_focusedTKTargetPoint.affectLinearAxisX) {
											forceLinear.x = 0;
										}
										if (_focusedTKTargetPoint.affectLinearAxisY) {
											forceLinear.y = 0;
										}
										if (_focusedTKTargetPoint.affectLinearAxisZ) {
											forceLinear.z = 0;
										}
								}
						}
				}

				//EITHER WE HAVENT HIT A TARGET POINT
				//OR WE HAVE AND IT ALLOWS LOS TESTS
				if (_focusedTKTargetPoint == null || (_focusedTKTargetPoint != null && !_focusedTKTargetPoint.blockLineOfSightTests)) {
						//SOFT-PHYSICS OBTRUSION CHECK
						RaycastHit hitObstruction;
						var targeToHeldVector = gameObjectHeld.transform.position - rayFromPosition;
						if (Physics.Raycast (rayFromPosition, targeToHeldVector.normalized, out hitObstruction, Mathf.Infinity, MaskTKDefault)) {
								if (hitObstruction.collider.gameObject != gameObjectHeld) {
										var hitLayer = hitObstruction.transform.gameObject.layer;
										if (hitLayer != LayerMask.NameToLayer ("LayerTKInteractive")) {
												if (Physics.Raycast (rayFromPosition, rayForward, out hitObstruction, Mathf.Infinity, MaskTKBlockers)) {
														if (hitObstruction.collider.gameObject != gameObjectHeld) {
																if (hitObstruction.collider.gameObject.tag == "TagTKBlockerPipe") {
																		TKObjectRelease (Dropped_State.ObstructedByPipe);
																} else {
																		TKObjectRelease (Dropped_State.Obstructed);
																}
																
																return;
														}
												}
										}
								}
						}
				}

				var tkLiftable = tkInteractiveObject.CanBeLifted ();
				// Clamps each axis to ±maxForceAllowed unless the object is submerged. A force of
				// (1200, -50, 0) with max (500, 500, 500) becomes (500, -50, 0).
				if (!tkInteractiveObject.isSubmerged) {
						forceLinear = Vector3.Min (forceLinear, tkInteractiveObject.maxForceAllowed);
						forceLinear = Vector3.Max (forceLinear, -tkInteractiveObject.maxForceAllowed);
				}
				// An object that cannot be lifted may not be pushed upward unless it is in water.
				if (!tkLiftable && !tkInteractiveObject.IsInWaterVolume && forceLinear.y > 0) {
						forceLinear.y = 0;
				}
				// In water, upward force on such objects is capped at 2000 when submerged and at
				// 200 otherwise; downward force is not changed.
				if (!tkLiftable && tkInteractiveObject.IsInWaterVolume) {
						if (tkInteractiveObject.isSubmerged) {
								forceLinear.y = Mathf.Min (2000, forceLinear.y);
						} else {
								forceLinear.y = Mathf.Min (200, forceLinear.y);
						}
				}
				// An object that cannot be lifted gets no force at all while it touches nothing
				// and is out of water.
				if (!tkLiftable && !IsGrounded (tkInteractiveObject) && !tkInteractiveObject.IsInWaterVolume) {
						forceLinear = Vector3.zero;
				}
		
				var forceLinearToApply = forceLinear * tkInteractiveObject.playerTKForceMultiplier;

				Debug.DrawRay (gameObjectHeldToSolve.GetComponent<Rigidbody> ().position, forceLinearToApply);

				gameObjectHeldToSolve.GetComponent<Rigidbody> ().AddForce (forceLinearToApply);

		
				// Shake grows with force. A multiplier of 1 and a force of 500 offset the mesh by
				// 0.05 in a random direction each solve.
				if ((bool)shakeOnTKForce) {
						// Calculate shake amount / vector locally
						float shakeAmount = shakeOnTKForce.ShakeMultiplier * 0.0001f * forceLinearToApply.magnitude;
						float shakeAmountRotation = shakeOnTKForce.ShakeMultiplierRotation * 0.0001f * forceLinearToApply.magnitude;
						Transform meshContainer = shakeOnTKForce.ChildMeshTransform;
						meshContainer.localPosition = UnityEngine.Random.onUnitSphere * shakeAmount;
						meshContainer.localRotation = Quaternion.LookRotation (Vector3.forward + UnityEngine.Random.onUnitSphere * shakeAmountRotation);
			
						// Check if breakforce exceeded
						float magnitude = forceLinearToApply.magnitude;

						// The index moves on only when nothing is removed, because RemoveAt shifts
						// later joints down into slot i.
						int i = 0;
						while (i < shakeOnTKForce.jointsToBreak.Count) {
								ShakeOnTKForce.JointMeta jointMeta = shakeOnTKForce.jointsToBreak [i];
				
								// A joint breaks once the applied force magnitude is greater than
								// its breakForce.
								if (jointMeta.breakForce < magnitude) {
										// Break joint
										Destroy (jointMeta.joint);
										shakeOnTKForce.jointsToBreak.RemoveAt (i);

										// If final joint either drop object or break joint and apply final impulse
										if (shakeOnTKForce.jointsToBreak.Count == 0) {

												// Apply directional force based on prior force and impulse multiplier
												StartCoroutine (ApplyImpulseOnNextFixedUpdate (gameObjectHeldToSolve.GetComponent<Rigidbody> (), forceLinearToApply * shakeOnTKForce.JointBreakImpulseMultiplier));
						
												// Remove effect and release object
												Destroy (shakeOnTKForce);
												TKObjectRelease (Dropped_State.PlayerReleased);

												break;
										}
								} else {
										i++;
								}
				
						}
				}
		}

		private float lastTime;
		private int fixedUpdates;

		/// <summary>
		/// Waits for the next physics step, then adds impulse × fixedDeltaTime straight to
		/// velocity, so mass does not matter. Impulse (0, 0, 1000) at a 0.02 s step adds 20 to z
		/// velocity. The null check covers a body destroyed in the meantime.
		/// </summary>
		private IEnumerator ApplyImpulseOnNextFixedUpdate (Rigidbody rb, Vector3 impulse)
		{
				yield return new WaitForFixedUpdate ();
		
				if (rb != null) {
						rb.velocity += impulse * Time.fixedDeltaTime;
				}
		}

		/// <summary>
		/// Skips objects that cannot be lifted while they touch nothing. axisAlign turns the object
		/// to world identity; otherwise AlignToStartRotation turns it to its start pose, scaled by
		/// the angular multiplier. With neither set, only angularDrag changes.
		/// </summary>
		private void SolveAngular ()
		{
				if (gameObjectHeldToSolve == null) {
						return;
				}

				if (!tkInteractiveObject.CanBeLifted () && !IsGrounded (tkInteractiveObject)) {
						return;
				}

				gameObjectHeldToSolve.GetComponent<Rigidbody> ().angularDrag = 1.0f;

				if (tkInteractiveObject.axisAlign) {
						gameObjectHeldToSolve.GetComponent<Rigidbody> ().AddTorque (CalculateTorque (Quaternion.identity, kGrabSpringAngularTightness, kGrabSpringAngularDamping));
				} else if (tkInteractiveObject.AlignToStartRotation) {
						var targetRotation = tkInteractiveObject.StartRotation;
						gameObjectHeldToSolve.GetComponent<Rigidbody> ().AddTorque (CalculateTorque (targetRotation, kGrabSpringAngularTightness, kGrabSpringAngularDamping) * tkInteractiveObject.playerTKForceMultiplerAngular);
				}
		}

		/// <summary>
		/// Any collision counts here, not only contact with the ground.
		/// </summary>
		private bool IsGrounded (TKInterativeObject tkInteractive)
		{
				return tkInteractive.GetComponent<CollisionState> ().IsColliding;
		}

		/// <summary>
		/// Linear runs first. If it releases the object, gameObjectHeldToSolve becomes null and
		/// SolveAngular returns at its null check.
		/// </summary>
		private void Solve ()
		{
				SolveLinear ();
				SolveAngular ();	
		}

		private float CalculateTargetDistanceUsingHeld ()
		{
				// Dot product with the unit forward gives the distance along the ray, ignoring
				// sideways offset.
				Vector3 vector = gameObjectHeldToSolve.transform.position - TKSource.position;
				float result = Vector3.Dot (vector, TKSource.forward);
				return result;
		}

		private void SetDefaultDrag (Rigidbody rigidbody)
		{
				rigidbody.drag = 0;
				rigidbody.angularDrag = 0.05f;
		}

		/// <summary>
		/// Clears the flag so that the pause input can open the menu again.
		/// </summary>
		public void OnPauseMenuHide ()
		{
				pauseMenuShown = false;
		}

		void Awake ()
		{
				inputAndroid.settingsGamepad.kSensitivity = 0.2f;
				inputAndroid.settingsGamepad.kNonLinearity = 1f;
				inputAndroid.settingsGamepad.kMaxRange = 1f;
		}

		/// <summary>
		/// Requires a parent transform with a child named P_Crosshair; pointer toggling and
		/// LateUpdate use it.
		/// </summary>
		void Start ()
		{
				parentTransform = transform.parent;

				_crosshair = parentTransform.Find ("P_Crosshair");
				
		}

		void LocalTouchEventCallback (object sender, EventArgs args)
		{
		}

		public void PauseMenuEnabled (bool enabled)
		{
				pauseMenuEnabled = enabled;
		}

		/// <summary>
		/// With nothing held this still returns to Looking, starts the drop delay and plays the
		/// release sound.
		/// </summary>
		public void DropTKObject ()
		{
				TKObjectRelease (Dropped_State.PlayerReleased);
		}

		/// <summary>
		/// Order matters here. Input is polled first, then the control type is chosen, which sets
		/// TKSource for the rays that follow. Grab flags are resolved before the depth input and
		/// the state machine read them, and receiver events run last so they see this frame's
		/// grab-up.
		/// </summary>
		void Update ()
		{
				OVRInput.Update ();
				ovrPoller.Update ();

				if ( Platform.IsAndroidPlatform ) {
						// From GamePad with no touch or remote input, GamePad is kept. Otherwise
						// gamepad input gives GamePad, an active tracked remote gives
						// GearVRController, and anything else gives Touch.
						if (PlayerController.controlInputType == PlayerController.InputType.GamePad && !ovrPoller.HasAnyInput (PlayerController.InputType.Touch) && !ovrPoller.HasAnyInput (PlayerController.InputType.GearVRController)) {
								PlayerController.controlInputType = PlayerController.InputType.GamePad;
						} else if (ovrPoller.HasAnyInput (InputType.GamePad)) {
								PlayerController.controlInputType = PlayerController.InputType.GamePad;
						} else if (OVRInput.GetActiveController () == OVRInput.Controller.LTrackedRemote
								|| OVRInput.GetActiveController () == OVRInput.Controller.RTrackedRemote) {
								PlayerController.controlInputType = PlayerController.InputType.GearVRController;
						} else {
								PlayerController.controlInputType = PlayerController.InputType.Touch;
						}
				}

				// SetActive is called only when the pointer and crosshair do not already match the
				// control type.
				if ( PlayerController.controlInputType == PlayerController.InputType.GearVRController ) {
						if (!remotePointer.gameObject.activeSelf || _crosshair.gameObject.activeSelf) {
								remotePointer.gameObject.SetActive (true);
								_crosshair.gameObject.SetActive (false);
						}
				} else if ( PlayerController.controlInputType != PlayerController.InputType.GearVRController ) {
						if (remotePointer.gameObject.activeSelf || !_crosshair.gameObject.activeSelf) {
								remotePointer.gameObject.SetActive (false);
								_crosshair.gameObject.SetActive (true);
						}
				}

				if (_resetSwitchRef) {
						bool isObstructed = false;
						if(this.TargetForResetButtonToFlashWhenObscured != null && this.TargetForResetButtonToFlashWhenObscured.TKAllowed){
							isObstructed = !this.IsObjectCenterVisible(this.TargetForResetButtonToFlashWhenObscured.gameObject);
						}
						_resetSwitchRef.Flash = isObstructed;
				} else {
						_resetSwitchRef = GameController.Instance.ResetSwitch;
				}

				var rayFromPosition = TKSource.position;
				var rayLook = TKSource.forward;

				if (PlayerController.controlInputType == PlayerController.InputType.GearVRController) {
						remotePointer.transform.rotation = ovrPoller.GetRotation (PlayerController.controlInputType, InputRequest.rotation);
				}

				if (InputIsPauseUp && pauseMenuEnabled && !pauseMenuShown && !HACK_ThanksForPlayingRef.activeInHierarchy && !HACK_CreditsRef.activeInHierarchy) {
						pauseMenuShown = true;
						GameController.Instance.Pause ();
				}

				//SKIP CREDITS ON BUTTON PRESS
				if (InputIsPauseUp && !creditsSkipped && HACK_CreditsRef.activeInHierarchy) {
						creditsSkipped = true;
						GameController.Instance.CameraFader.OnEventFadedToBlack = delegate() {
										GameController.Instance.ResetForceNow();
						};
						GameController.Instance.CameraFader.FadeOut(1.0f);
				}

				// _InputIsGrabUp clears inputIsDown as it reports a release, so it is read once
				// here and stored in inputIsGrabUp for the rest of the frame.
				inputIsGrabUp = false;
				if (_InputIsGrabUp) {
						inputIsDown = false;	
						inputIsGrabUp = true;	
				}
				if (InputIsGrabDown) {
						inputIsDown = true;
				}
				
				// The depth getter also resets timerAfterDepthChange and updates touch state, so
				// each read repeats those updates. TKObjectGrab overwrites the depth, so changes
				// made while Looking do not carry into the next grab.
				float targetDepthDelta = 0;
				if(powerTKZDepthAllowed){
					targetDepthDelta = GetInputTargetDepthDelta;
					gameObjectHeldTargetZDepth += targetDepthDelta;
				}
				//PLANE ADJUST
				if (gameObjectHeld != null) {
						RaycastHit[] hits;
						hits = Physics.RaycastAll (rayFromPosition, rayLook, Mathf.Infinity, MaskTKTargetPlane);
			
						Array.Sort (hits, delegate(RaycastHit go1, RaycastHit go2) {
								return go1.distance.CompareTo (go2.distance);
						});
			
						foreach (var hit in hits) {
								if (hit.collider.gameObject.layer == LayerMask.NameToLayer ("Default")) {
										break;
								}
								if (hit.collider.gameObject.layer == LayerMask.NameToLayer ("LayerTKTargetPlane")
												&& hit.collider.GetComponent<TKTargetPlane> ().IsColliderInVolume (gameObjectHeld.GetComponent<Collider> ())) {
										if (hit.collider.GetComponent<TKTargetPlane> ().clampMaxOnly && IsTargetZDepthChanging) {
												gameObjectHeldTargetZDepth = Mathf.Min (hit.distance, gameObjectHeldTargetZDepth);
										} else {
												gameObjectHeldTargetZDepth = hit.distance;
										}
								}
						}
				}
		
				SentLookAtEvents ();
		
				switch (interactiveState) {
				case InteractiveState.Looking:
						if (!powerTKAllowed) {
								break;
						}
			
						// While the drop delay runs, nothing is highlighted or grabbed.
						if (timerAfterDrop > 0) {
								timerAfterDrop -= Time.deltaTime;
						} else {
				
								RaycastHit[] hits;
				
								hits = Physics.SphereCastAll (rayFromPosition, kTKRangeRadius, rayLook, kTKRange, MaskTKInteractive);
				
								RaycastHit[] blockerHits;
								blockerHits = Physics.SphereCastAll (rayFromPosition, kTKRangeRadius, rayLook, kTKRange, MaskTKAll);
								
								Array.Sort (blockerHits, delegate(RaycastHit hit1, RaycastHit hit2) {
										return hit1.distance.CompareTo (hit2.distance);
								});
				
								// While grab is held, sorted blocker hits are walked from the
								// nearest. Glass is passed through, and a TagTKBlocker hit keeps
								// the walk going past non-glass hits too. Any TagTKInteractive hit
								// reached this way sends "Attempted Interaction"; for example,
								// glass followed by an interactive object fires it, and an
								// interactive object hit first does not.
								if (InputIsGrabHeld) {
										bool ignoreTransparency = false;
										if (blockerHits.Length > 0) {
												for (int i = 0; i < blockerHits.Length; i++) {
														var go = blockerHits [i].collider.gameObject;
														if (go.tag == "TagTKBlocker") {
																ignoreTransparency = true;
														}
														if (go.layer != LayerMask.NameToLayer ("LayerTKGlass") && !ignoreTransparency) {
																break;
														}
														
														if (go.CompareTag ("TagTKInteractive")) {
																GameController.Instance.LevelFSM.SendEvent("Attempted Interaction");
																if (GameController.Instance.VOFSM != null) {
																		GameController.Instance.VOFSM.SendEvent("Attempted Interaction");
																}
														}
												}
										}
								}
				
								// Orders candidates by how far their centers lie from the look ray
								// (the cross product with the unit forward), so the one closest to
								// the aim comes first.
								Array.Sort (hits, delegate(RaycastHit go1, RaycastHit go2) {
										Vector3 G1toCamera = Vector3.Cross (rayLook, go1.transform.position - rayFromPosition);
										return G1toCamera.magnitude.CompareTo (Vector3.Cross (rayLook, go2.transform.position - rayFromPosition).magnitude);
								});

								if (hits.Length == 0 || IsEventReceiverActive) {
										TKObjectUnhighlight ();
								}

								if (IsEventReceiverActive) {
										break;
								}
								
								// A candidate whose center is hidden is skipped only when the
								// forward ray hits something else; if the forward ray hits
								// nothing, it stays a candidate.
								foreach (var hit in hits) {
										var go = hit.collider.gameObject;
										RaycastHit hitObstruction;
										if (!IsObjectCenterVisible (go)) {		
												if (Physics.Raycast (rayFromPosition, rayLook, out hitObstruction, Mathf.Infinity, MaskTKDefault)) {
														if (hitObstruction.collider.gameObject != go) {
																continue;
														}
												}
										}

					var tkInteractiveCurrent = go.GetComponent<TKInterativeObject>();
					if(tkInteractiveCurrent == null){
					continue;
					}
										// A disallowed object or a kinematic one without
										// forceHighlightWhenKinematic is unhighlighted, and the
										// loop moves to the next candidate.
										if (tkInteractiveCurrent.TKAllowed == false) {
					TKObjectUnhighlight ();
				}else{
					if (go.GetComponent<Rigidbody> ().isKinematic && !tkInteractiveCurrent.forceHighlightWhenKinematic) {
											TKObjectUnhighlight ();
									} else {
											// Highlights the first usable candidate and then
											// always leaves the loop; a grab happens only while
											// the grab input is held.
											TKObjectHighlight (go);
											if (InputIsGrabHeld) {
													// When the focused event receiver sits on the
													// forward ray, the grab is skipped and the receiver
													// keeps the input.
													if (eventReceiverCurrentFocused && Physics.Raycast (rayFromPosition, rayLook, out hitObstruction, Mathf.Infinity, MaskEventReceivers)) {
															if (hitObstruction.collider.gameObject == eventReceiverCurrentFocused.gameObject) {
																	break;
															}
													}
													
													if (tkInteractiveCurrent.weight == TKInterativeObject.Weight.Heavy && !PowerTKHeavyPickupAllowed) {
															GameController.Instance.LevelFSM.SendEvent ("Attempted Interaction");
															if (GameController.Instance.VOFSM != null) {
																	GameController.Instance.VOFSM.SendEvent ("Attempted Interaction");
															}
															
															break;
													}
													
													TKObjectGrab (go);	
											}
									break;
					}
										
				}
									
								}
						}
			
			
						break;
				case InteractiveState.Grabbing:
						if (gameObjectHeld == null) {
								interactiveState = InteractiveState.Looking;
								break;
						}

						// Keeps the depth within 2 to 24 every frame, after input and planes have
						// changed it.
						gameObjectHeldTargetZDepth = Mathf.Clamp (gameObjectHeldTargetZDepth, kTKMinDistance, kTKMaxDistance);

						// Sent when the depth sits at the maximum, depth input came in within the
						// last 0.2 s, and the player is still pushing outward.
						if (Mathf.Approximately (gameObjectHeldTargetZDepth, kTKMaxDistance) && timerAfterDepthChange > 0 && targetDepthDelta > 0 && GameController.Instance.VOFSM != null) {
								GameController.Instance.VOFSM.SendEvent ("Reached Max Z Depth");
						}

						// A throw click must release within 0.2 s of the press; on Windows,
						// right-drag with mouse motion changes depth instead, and
						// IsThrowObjectAllowed also requires Mouse Y to be almost still.
						if (InputIsThrowDown) {
								throwTimestampClick = kThrowTimeClickThreshold;
						} else {
								throwTimestampClick -= Time.deltaTime;
						}
			
						if (IsThrowObjectAllowed) {
								// The impulse is applied before release, so the body leaves with
								// this velocity and gravity turned back on.
								gameObjectHeld.GetComponent<Rigidbody> ().AddForce (TKSource.forward * kThrowForce, ForceMode.Impulse);
								TKObjectRelease (Dropped_State.Thrown);
								inputVelocityOnInputDown.y = 0;
						}

						timerAfterGrab -= Time.deltaTime;
						timerAfterDepthChange -= Time.deltaTime;
						// Release needs a grab-up after the initial one, and no depth change in
						// the last 0.2 s, so a drag-to-adjust does not drop the object by
						// accident.
						if (inputIsGrabUp && gameObjectHeld && !hackInitialGrabBool && timerAfterDepthChange < 0) {
								TKObjectRelease (Dropped_State.PlayerReleased);
						}
						
						if (inputIsGrabUp) {
								inputIsDown = false;
								hackInitialGrabBool = false;
						}

						if (tkInteractiveObject != null && !tkInteractiveObject.TKAllowed) {
								TKObjectRelease (Dropped_State.Obstructed);
						}

						// If the solver target is gone while gameObjectHeld remains, the object is
						// released after 0.35 s of accumulated time; otherwise the timer resets.
						if (gameObjectHeldToSolve == null && gameObjectHeld != null) {
								if (!objectHoldTimerStarted) {
										objectHoldTimerStarted = true;
										objectHoldStartTime = 0;
								}

								objectHoldStartTime += Time.deltaTime;

								if (objectHoldStartTime >= kObjectHoldTime) {
										TKObjectRelease (Dropped_State.PlayerReleased);
								}
						} else {
								objectHoldStartTime = 0;
						}

						if (!powerTKAllowed) {
								TKObjectRelease (Dropped_State.Obstructed);
						}
			
			
						break;
				}
		
				if (Input.GetMouseButton (0)) {
						inputVelocityOnInputDown.x = Input.GetAxis ("Mouse X");
						inputVelocityOnInputDown.y = Input.GetAxis ("Mouse Y");
				}

				SendReceiverEvents ();		
		}
		
		void FixedUpdate ()
		{
				// The spring solver runs only at the physics rate, matching Rigidbody.AddForce and
				// AddTorque.
				if (interactiveState == InteractiveState.Grabbing) {
						Solve ();		
				}
		}
		
		/// <summary>
		/// Puts the crosshair at 99% of the hit distance so it sits just in front of the surface,
		/// and scales it with distance so its apparent size stays the same. A hit at 10 gives
		/// position and scale 9.9. With no hit, the crosshair is left where it was.
		/// </summary>
		void LateUpdate ()
		{
				if (_crosshair == null) {
						Debug.LogError ("Crosshair not found!");
				}

				Vector3 rayFromPosition = TKSource.position;
				Vector3 rayLook = TKSource.forward;

				if (PlayerController.controlInputType == PlayerController.InputType.GearVRController) {
						RaycastHit hit;
						if (Physics.Raycast (rayFromPosition, rayLook, out hit, Mathf.Infinity, MaskCrosshair)) {
								float distanceCurrent = hit.distance * 0.99f;
								// This equals 0.99·hit.point + 0.01·pointer position, one percent
								// of the way back toward the remote; the line renderer's end point
								// is then set in the pointer's local space.
								_crosshair.position = hit.point - (hit.point - remotePointer.transform.position) * (1 - 0.99f);
								_crosshair.localScale = Vector3.one * distanceCurrent;
								remotePointer.SetPosition (1, remotePointer.transform.InverseTransformPoint (_crosshair.position));
						}
				} else {
						RaycastHit hit;
						if (Physics.Raycast (rayFromPosition, rayLook, out hit, Mathf.Infinity, MaskCrosshair)) {
								float distanceCurrent = hit.distance * 0.99f;
								_crosshair.localPosition = Vector3.forward * distanceCurrent;
								_crosshair.localScale = Vector3.one * distanceCurrent;
						}
				}
		}
		
		/// <summary>
		/// Gaze comes from the parent, or from the remote when it is active. While an object is
		/// held, receivers are treated as absent. Focus exit and enter fire when the receiver
		/// changes, focus stay fires every frame, and tap down, held and up follow the grab input
		/// for the receiver that got the tap down.
		/// </summary>
		private void SendReceiverEvents ()
		{
				RaycastHit hit;
				Transform gazeWorldTransform = parentTransform;
				
				if (PlayerController.controlInputType == PlayerController.InputType.GearVRController) {
						gazeWorldTransform = remotePointer.transform;
				}
				if (Physics.Raycast (gazeWorldTransform.position, gazeWorldTransform.forward, out hit, Mathf.Infinity, MaskEventReceivers)) {
						EventReceiverInput eventReceiverFocused = hit.collider.GetComponent<EventReceiverInput> ();
						if (IsGrabbingTKObject) {
								eventReceiverFocused = null;
						}

						// Covers colliders on LayerTKInteractive that carry no receiver: focus is
						// dropped, and any tap in progress is cancelled without a tap up.
						if (eventReceiverFocused == null) {
								if (eventReceiverCurrentFocused) {
										eventReceiverCurrentFocused.SendEventReceiveFocusExit ();
								}
								eventReceiverCurrentFocused = null;
								eventReceiverCurrent = null;
								return;
						}
			
						if (eventReceiverCurrentFocused == null) {
								eventReceiverCurrentFocused = eventReceiverFocused;
								eventReceiverCurrentFocused.SendEventReceiveFocusEnter ();
						}
						
						if (eventReceiverCurrentFocused != eventReceiverFocused) {
								eventReceiverCurrentFocused.SendEventReceiveFocusExit ();
								eventReceiverCurrentFocused = eventReceiverFocused;
								eventReceiverCurrentFocused.SendEventReceiveFocusEnter ();
						}

						if (eventReceiverCurrentFocused != null) {
								eventReceiverCurrentFocused.SendEventReceiveFocusStay ();
						}

						// eventReceiverFocused is non-null at this point, so the tap down always
						// has a target.
						if (InputIsGrabDownForEventReceivers && eventReceiverCurrent == null) {
								eventReceiverCurrent = eventReceiverFocused;
								eventReceiverCurrent.SendEventReceiveTapDown ();
						}

						if (InputIsGrabHeld && eventReceiverCurrent != null) {
								eventReceiverCurrent.SendEventReceiveTapHeld ();
						}
			
						if (inputIsGrabUp && eventReceiverCurrent != null) {
								eventReceiverCurrent.SendEventReceiveTapUp ();
								eventReceiverCurrent = null;
						}
				} else {
						if (eventReceiverCurrentFocused) {
								eventReceiverCurrentFocused.SendEventReceiveFocusExit ();
						}
						eventReceiverCurrentFocused = null;
						eventReceiverCurrent = null;
				}
		}
		
		/// <summary>
		/// Sends a look-at event to the first look-at receiver hit along the parent's forward; the
		/// collider must carry a LookAtReceiver component.
		/// </summary>
		private void SentLookAtEvents ()
		{
				RaycastHit hit;
				if (Physics.Raycast (parentTransform.position, parentTransform.forward, out hit, Mathf.Infinity, MaskLookAtReceivers)) {
						LookAtReceiver lookAtReceiver = hit.collider.GetComponent<LookAtReceiver> ();
						lookAtReceiver.SendLookAtEvent ();
				}
		}

		/// <summary>
		/// tkObjThrowable is true, so every branch requires canBeThrown. Windows needs a
		/// right-button release inside the click window with Mouse Y still. The remote needs a
		/// secondary press edge, and the gamepad only needs secondary held. Touch needs a last
		/// upward swipe above 0.9, little sideways motion and the button released. Other platforms
		/// never throw.
		/// </summary>
		private bool IsThrowObjectAllowed {
				get {
						var tkObjThrowable = true;
						if(Platform.IsWindowsPlatform){
						return InputIsThrowUp && Mathf.Abs (Input.GetAxis ("Mouse Y")) < 0.005f && throwTimestampClick > 0 && powerTKThrowAllowed && tkInteractiveObject.canBeThrown == tkObjThrowable;
						}else if(Platform.IsAndroidPlatform){
								if(PlayerController.controlInputType == PlayerController.InputType.GearVRController){
									return ovrPoller.GetDown(InputType.GearVRController, InputRequest.secondary) && powerTKThrowAllowed && tkInteractiveObject.canBeThrown == tkObjThrowable ;
								}else if (PlayerController.controlInputType == PlayerController.InputType.GamePad){
									return ovrPoller.Get(InputType.GamePad, InputRequest.secondary) && powerTKThrowAllowed  && tkInteractiveObject.canBeThrown == tkObjThrowable ;
								}
								return Mathf.Abs (Input.GetAxis ("Mouse X")) < 0.01f && inputVelocityOnInputDown.y > 0.9f && !Input.GetMouseButton (0) && powerTKThrowAllowed  && tkInteractiveObject.canBeThrown == tkObjThrowable ;
						}
						return false;
				}
		}

		private bool IsEventReceiverActive {
				get {
						return eventReceiverCurrent != null;
				}
		}
		
		/// <summary>
		/// Any mouse or touch motion above 0.005 counts as a drag, not a grab. On Windows this is
		/// true for every frame the button is held, not only the frame it is pressed.
		/// </summary>
		private bool InputIsGrabDown {
				get {	
						if (InputVelocity.magnitude > 0.005f) {
								return false;
						}

						if (Platform.IsOculusModeEnabled) {
								return (Input.GetButtonDown ("Grab"));
						} else if (Platform.IsWindowsPlatform) {
								if (Input.GetMouseButton (0) || Input.GetMouseButtonDown (0)) {
										return true;
								}
						}

						if (Platform.IsAndroidPlatform && ovrPoller.Get (controlInputType, InputRequest.primary)) {
								return true;
						}
			
						return false;
				}
		}

		/// <summary>
		/// Unlike InputIsGrabDown, this uses press edges and ignores motion, and on Android the
		/// secondary button also counts as a tap.
		/// </summary>
		private bool InputIsGrabDownForEventReceivers {
				get {
						if (Platform.IsOculusModeEnabled) {
								return (Input.GetButtonDown ("Grab"));
						} else if (Platform.IsWindowsPlatform && Input.GetMouseButtonDown (0)) {
								return true;
						}

						if (Platform.IsAndroidPlatform) {
								if (ovrPoller.GetDown (controlInputType, InputRequest.primary) || ovrPoller.GetDown (controlInputType, InputRequest.secondary)) {
										return true;
								}
						}
			
						return false;
				}
		}

		private Vector2 InputVelocity {
				get {
						return new Vector2 (Input.GetAxis ("Mouse X"), Input.GetAxis ("Mouse Y"));
				}
		}

		private bool InputIsThrowDown {
				get {
						if (Platform.IsOculusModeEnabled) {
								return (Input.GetButtonDown ("Throw"));
						} else if (Platform.IsWindowsPlatform) {
								return (Input.GetMouseButtonDown (1));
						}

						return false;
				}
		}

		private bool InputIsThrowUp {
				get {
						if (Platform.IsOculusModeEnabled) {
								return (Input.GetButtonUp ("Throw"));
						} else if (Platform.IsWindowsPlatform) {
								return (Input.GetMouseButtonUp (1));
						}

						return false;
				}
		}

		private bool InputIsGrabHeld {
				get {			
						if (Platform.IsOculusModeEnabled) {
								return Input.GetButton ("Grab");
						} else if (Platform.IsWindowsPlatform) {
								return Input.GetMouseButton (0);
						} else if (Platform.IsAndroidPlatform) {
								return ovrPoller.Get (controlInputType, InputRequest.primary);
						}
			
						return false;
				}
		}

		/// <summary>
		/// On Android this is true for every frame back is held; pauseMenuShown and creditsSkipped
		/// stop repeated triggers.
		/// </summary>
		private bool InputIsPauseUp {
				get {
						if (Platform.IsOculusModeEnabled) {
								return (Input.GetKeyUp (KeyCode.JoystickButton7));
						} else if (Platform.IsWindowsPlatform) {
								return (Input.GetKeyUp (KeyCode.Escape));
						} else if (Platform.IsAndroidPlatform) {
								return ovrPoller.Get (controlInputType, InputRequest.back);
						}

						return false;
				}
		}

		/// <summary>
		/// Outside Oculus mode, a release is found when the button is up while the inputIsDown
		/// latch is still set. Clearing the latch makes it report once, and any motion above 0.005
		/// holds the report back until motion stops.
		/// </summary>
		private bool _InputIsGrabUp {
				get {
						if (Platform.IsOculusModeEnabled) {
								return (Input.GetButtonUp ("Grab"));
						}
				
						if (InputVelocity.magnitude > 0.005f) {
								return false;
						}
			
						if (Platform.IsWindowsPlatform && !Input.GetMouseButton (0) && inputIsDown) {
								inputIsDown = false;
								return true;
						} else if (Platform.IsAndroidPlatform && !ovrPoller.Get (controlInputType, InputRequest.primary) && inputIsDown) {
								inputIsDown = false;
								return true;
						}

						return false;
				}	
		}

		private bool IsTargetZDepthChanging {
				get {
						return Mathf.Abs (GetInputTargetDepthDelta) > 0;
				}
		}

		/// <summary>
		/// Android takes priority, then Oculus or the debug Xbox flag, then Windows. On Windows,
		/// Mouse Y 2 with the right button held gives 0.2 per frame. The ZDepth axis is inverted,
		/// and it resets the timer only when its magnitude is above 0.1.
		/// </summary>
		private float GetInputTargetDepthDelta {
				get {
						if (Platform.IsAndroidPlatform) {
								return GetInputTargetDepthDeltaAndroid;
						} else if (Platform.IsOculusModeEnabled || GameController.Instance.debugAllowXboxController) {
								if (Math.Abs (Input.GetAxis ("ZDepth")) > kMouseScrollMultiplier) {
										timerAfterDepthChange = kTimeToWaitAfterDepthChange;
								}
								return -Input.GetAxis ("ZDepth") * kMouseScrollMultiplier;
						} else if (Platform.IsWindowsPlatform) {
								var amount = Input.GetAxis ("Mouse Y") * kMouseScrollMultiplier * (Input.GetMouseButton (1) ? 1 : 0);
								if (Math.Abs (amount) > 0.0001f) {
										timerAfterDepthChange = kTimeToWaitAfterDepthChange;
								}
								return amount;
						}
						return 0;
				}
		}

		/// <summary>
		/// The remote returns (current − start)·0.4 once the touchpad moves more than 0.125 from
		/// where the touch began; start 0.1 and current 0.6 gives 0.2 per frame. The gamepad stick
		/// beyond 0.15 gives sign·|v|^1·0.2, so 0.5 gives 0.1. Touch adds up Mouse X, and past a
		/// dead zone of 2 it maps (start − sum)/23, squared with its sign, ×0.18; a sum of −11.5
		/// from start 0 gives 0.25·0.18 = 0.045.
		/// </summary>
		private float GetInputTargetDepthDeltaAndroid {
				get {
						float retVal = 0;
						var inputDouble = 0f;
			
						if (PlayerController.controlInputType == PlayerController.InputType.GearVRController) {
								if (!OVRInput.Get (OVRInput.Touch.PrimaryTouchpad)) {
										movedThisGearVRTouch = false;
										return 0;
								}
				
								if (!movedThisGearVRTouch) {
										movedThisGearVRTouch = true;
										startAndroidZDepthVal = OVRInput.Get (OVRInput.Axis2D.PrimaryTouchpad).y;
								}
				
								var modAndroidZDepthVal = OVRInput.Get (OVRInput.Axis2D.PrimaryTouchpad).y;
				
								if (Mathf.Abs (startAndroidZDepthVal - modAndroidZDepthVal) > 0.125f) {
						
										timerAfterDepthChange = kTimeToWaitAfterDepthChange;
						
										return (modAndroidZDepthVal - startAndroidZDepthVal) * 0.4f;
								} else {
										return 0;
								}
				
						} else if (PlayerController.controlInputType == PlayerController.InputType.GamePad) {
								inputDouble = Input.GetAxis ("Android:Joy 1:Left_Y_Axis");
								if (Mathf.Abs (inputDouble) > 0.15f) {
										timerAfterDepthChange = kTimeToWaitAfterDepthChange;
										float axisValueNormalized = Mathf.Clamp (inputDouble / inputAndroid.settingsGamepad.kMaxRange, -1, 1);
										float axisValueAdjusted = Mathf.Sign (axisValueNormalized) * Mathf.Pow (Mathf.Abs (axisValueNormalized), inputAndroid.settingsGamepad.kNonLinearity) * inputAndroid.settingsGamepad.kSensitivity;
										var result = axisValueAdjusted;
										retVal = result;
								}
						} else {
								if (Input.GetMouseButtonUp (0)) {
										startAndroidZDepthVal = 0f;
										modAndroidZDepthVal = 0;
				
										if (Mathf.Abs (startAndroidZDepthVal - modAndroidZDepthVal) > kAndroidDeadZone) {
												hackInitialGrabBool = true;
										}
										
								} else if (Input.GetMouseButtonDown (0)) {
										startAndroidZDepthVal = Input.GetAxis ("Mouse X");
										modAndroidZDepthVal = 0f;
								}
			
								modAndroidZDepthVal += Input.GetAxis ("Mouse X");
			
								if (Mathf.Abs (startAndroidZDepthVal - modAndroidZDepthVal) > kAndroidDeadZone) {
										timerAfterDepthChange = kTimeToWaitAfterDepthChange;
				
										inputDouble = startAndroidZDepthVal - modAndroidZDepthVal;
										float axisValueNormalized = Mathf.Clamp (inputDouble / 23, -1, 1);
										float axisValueAdjusted = Mathf.Sign (axisValueNormalized) * Mathf.Pow (Mathf.Abs (axisValueNormalized), 2) * 0.18f;


										var result = axisValueAdjusted;
										retVal = result;
								}
						}
			
						return retVal;
				}
		}

		/// <summary>
		/// True only when the first collider on the direct ray from TKSource is the object's own; a
		/// hit on a child collider or on nothing returns false.
		/// </summary>
		public bool IsObjectCenterVisible (GameObject gameObject)
		{
				Vector3 fromPoint = TKSource.position;
				Vector3 direction = (gameObject.transform.position - fromPoint).normalized;

				bool result1 = false;
				RaycastHit hitObstruction;
				if (Physics.Raycast (fromPoint, direction, out hitObstruction, Mathf.Infinity, MaskTKDefault)) {
						if (hitObstruction.collider.gameObject == gameObject) {
								result1 = true;
						}
				}

				return result1;
		}

		/// <summary>
		/// The body the solver pushes; null when nothing is held.
		/// </summary>
		public GameObject TKObject {
				get {
						return gameObjectHeldToSolve;
				}
		}

		public TKInterativeObject TKObjectInteractive {
				get {
						return tkInteractiveObject;
				}
		}

		public bool IsGrabbingTKObject {
				get {
						return gameObjectHeld != null;
				}
		}

		/// <summary>
		/// Set by each SolveLinear step and kept after release until the next solve.
		/// </summary>
		TKTargetPoint _focusedTKTargetPoint;

		public TKTargetPoint FocusedTKTargetPoint {
				get {
						return _focusedTKTargetPoint;
				}
		}
}

// J10 telekinesis, J11 shape slots and triggers, J12 puzzle reset, J13 gaze interactables, through the example's scene.
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[Collection(EngineStatics.Name)]
public class TelekinesisTests : IDisposable
{
	// Logs the state it is in: a recorder FSM has a state per event it listens for.
	class Log : FsmStateAction
	{
		public List<string> into;
		public override void OnEnter() { into.Add(Fsm.ActiveState.Name); Finish(); }
	}

	public void Dispose()
	{
		GameScene.Run("release Grab", "release Throw", "axis ZDepth 0");
		GameScene.Stop();
	}

	static PlayerController Player { get { return GameController.Instance.PlayerController; } }
	static Transform Head { get { return Player.transform.parent; } }
	static LevelController Level { get { return GameController.Instance.LevelController; } }
	static GameObject Find(string name) { return GameObject.Find(name); }
	static void Run(params string[] commands) { GameScene.Run(commands); }

	// Fresh progress, New Game: puzzle 1 under way.
	static readonly string[] NewGameCommands = { "head -7.13 0", "frames 2", "press Grab", "frames 2", "release Grab", "wait 1" };

	static void NewGame()
	{
		GameScene.Start();
		Run(NewGameCommands);
	}

	static void LookAt(Vector3 point)
	{
		Head.rotation = Quaternion.LookRotation(point - Head.position);
	}

	// Gaze at the object and hold Grab (the first release after a grab keeps it).
	static void Grab(GameObject go)
	{
		LookAt(go.transform.position);
		Run("frames 5", "press Grab", "frames 10", "release Grab", "frames 2");
	}

	// A recorder FSM on the scene's PuzzleFSMs object, standing in as the current puzzle's VO FSM.
	static List<string> RecordVO(params string[] events)
	{
		var log = new List<string>();
		var fsm = Recorder(log, events);
		GameController.Instance.LevelFSM.FsmVariables.GetFsmObject("VOFSM").Value = fsm;
		return log;
	}

	static PlayMakerFSM Recorder(List<string> log, params string[] events)
	{
		var fsm = Find("PuzzleFSMs").AddComponent<PlayMakerFSM>();
		fsm.AddState("Idle");
		foreach (var e in events) {
			fsm.AddState(e);
			fsm.AddAction<Log>(e).into = log;
			fsm.AddGlobalTransition(e, e);
		}
		return fsm;
	}

	static float Depth(GameObject go) { return Vector3.Distance(Head.position, go.transform.position); }

	// One action in a fresh FSM: state "Run", then "Done" on FINISHED or "Yes" on Yes.
	static PlayMakerFSM RunAction<T>(Action<T> setup = null) where T : FsmStateAction, new()
	{
		var fsm = Find("PuzzleFSMs").AddComponent<PlayMakerFSM>();
		foreach (var s in new[] { "Idle", "Run", "Done", "Yes" })
			fsm.AddState(s);
		var action = fsm.AddAction<T>("Run");
		if (setup != null) setup(action);
		fsm.AddTransition("Idle", "Go", "Run");
		fsm.AddTransition("Run", "FINISHED", "Done");
		fsm.AddTransition("Run", "Yes", "Yes");
		fsm.SendEvent("Go");
		return fsm;
	}

	static FsmOwnerDefault Owner(GameObject go) { return new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = go }; }

	static string IsHeld(GameObject go)
	{
		var yes = FsmEvent.GetFsmEvent("Yes");
		var byObject = GameScene.State(RunAction<IsObjectTKd>(a => { a.gameObject = Owner(go); a.trueEvent = yes; }));
		Assert.Equal(byObject, GameScene.State(RunAction<IsObjectWithNameTKd>(a => { a.name = go.name; a.trueEvent = yes; })));
		return byObject;
	}

	static FsmBool None() { return new FsmBool { UseVariable = true }; }


	static Color LightColour(string slot) { return Find(slot).transform.Find("Light").GetComponent<Renderer>().material.color; }

	// Clips now playing on sources attached to the object.
	static string[] Sounds(GameObject go)
	{
		return go.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying && s.clip != null).Select(s => s.clip.name).ToArray();
	}

	static AudioClip Clip(string name) { return AudioClip.Create(name, 88200, 1, 44100, false); }

	// A box added to a scene object, on that object's layer.
	static BoxCollider Box(string on, string layer, Vector3 center, Vector3 size, bool trigger = true)
	{
		var go = Find(on);
		go.layer = LayerMask.NameToLayer(layer);
		var box = go.AddComponent<BoxCollider>();
		box.center = center;
		box.size = size;
		box.isTrigger = trigger;
		return box;
	}

	// A solid box on the P1 group between the head and the point.
	static BoxCollider Wall(Vector3 point, string layer = "Default")
	{
		return Box("P1", layer, (Head.position + point) * 0.5f, Vector3.one * 1.5f, false);
	}

	static GameObject NewSphere(Vector3 at)
	{
		return (GameObject)Object.Instantiate(Find("P2_Spawner").GetComponent<Spawner>().spawnObject, at, Quaternion.identity);
	}

	static List<KeyPoseAnimator.Pose> Poses(Vector3 a, Vector3 b)
	{
		return new List<KeyPoseAnimator.Pose> { new KeyPoseAnimator.Pose { position = a, time = 0.5f }, new KeyPoseAnimator.Pose { position = b, time = 0.5f } };
	}

	static TKInterativeObject[] Spheres()
	{
		return Object.FindObjectsOfType<TKInterativeObject>().Where(t => t.type == TKInterativeObject.ShapeType.Sphere).ToArray();
	}

	// J10: gaze highlights the cube, Grab takes it, it follows the gaze at its depth, a second Grab drops it;
	// taken again, Throw sends it off along the gaze.
	[Fact]
	public void Telekinesis_HighlightGrabCarryReleaseThrow()
	{
		NewGame();
		var log = RecordVO("TKObjectGrab", "TKObjectDrop", "TKObjectThrown");
		var cube = Find("P1_Cube");
		LookAt(cube.transform.position);
		Run("frames 5");
		Assert.True(cube.GetComponent<Highlighter>().highlighted);

		float depth = Depth(cube);
		Run("press Grab", "frames 10", "release Grab", "frames 2");
		Assert.Same(cube, Player.TKObject);
		Assert.True(cube.GetComponent<Highlighter>().selected);
		Assert.False(cube.GetComponent<Rigidbody>().useGravity);
		Assert.Equal("Yes", IsHeld(cube));
		Run("head 0 0", "wait 1");
		GameScene.Near(Head.position + Head.forward * depth, cube.transform.position, 0.1f);

		GameScene.Tap();
		Assert.Null(Player.TKObject);
		Assert.True(cube.GetComponent<Rigidbody>().useGravity);
		Assert.False(cube.GetComponent<Highlighter>().selected);
		Assert.Equal(new[] { "TKObjectGrab", "TKObjectDrop" }, log);
		Assert.Equal("Done", IsHeld(cube));

		Run("wait 1");
		Grab(cube);
		Run("press Throw", "frames 2", "release Throw", "frames 2");
		Assert.Null(Player.TKObject);
		Assert.Equal("TKObjectThrown", log.Last());
		Assert.True(Vector3.Dot(cube.GetComponent<Rigidbody>().velocity, Head.forward) > 20f);
	}

	// J10: glass between head and held cube keeps it held, a wall drops it (obstructed), a drop trigger too (released).
	[Fact]
	public void Telekinesis_ObstructionsAndDropTriggersDropTheHeldObject()
	{
		NewGame();
		var log = RecordVO("TKObjectDrop", "TKObjectObstructed");
		var cube = Find("P1_Cube");
		Grab(cube);
		var wall = Wall(cube.transform.position, "LayerTKGlass");
		Find("P1").AddComponent<TKMaterial>().type = TKMaterial.TKType.Glass;
		Run("frames 10");
		Assert.Same(cube, Player.TKObject);

		Find("P1").layer = 0;
		Run("frames 2");
		Assert.Null(Player.TKObject);
		Assert.Equal(new[] { "TKObjectObstructed" }, log);

		Object.Destroy(wall);
		Run("wait 1");
		Grab(cube);
		Box("P2", "Ignore Raycast", new Vector3(0f, 1.7f, 5f), Vector3.one * 2f);
		Find("P2").AddComponent<TKDropTrigger>();
		Run("head 0 0", "wait 1");
		Assert.Null(Player.TKObject);
		Assert.Equal("TKObjectDrop", log.Last());
	}

	// Rule: a heavy object needs the heavy power (else "Attempted Interaction"); one that cannot be lifted keeps
	// its gravity and is never pushed up.
	[Fact]
	public void HeavyObject_NeedsHeavyPowerAndUnliftableStaysDown()
	{
		NewGame();
		var log = RecordVO("Attempted Interaction", "TKObjectGrab", "TKObjectGrabHeavy");
		var cube = Find("P1_Cube");
		var tk = cube.GetComponent<TKInterativeObject>();
		tk.weight = TKInterativeObject.Weight.Heavy;
		tk.canBeLifted = false;
		Grab(cube);
		Assert.Null(Player.TKObject);
		Assert.Equal("Attempted Interaction", log.Last());

		RunAction<SetTKPowers>(a => { a.setTKLiftHeavyAllowed = true; a.setTKAllowed = None(); a.setTKThrowAllowed = None(); a.setTKZDepthAllowed = None(); });
		Grab(cube);
		Assert.Same(cube, Player.TKObject);
		Assert.Equal("TKObjectGrabHeavy", log.Last());
		Assert.True(cube.GetComponent<Rigidbody>().useGravity);
		Run("head -20 -30.96", "wait 1");
		Assert.True(cube.transform.position.y < 0.6f, "lifted to " + cube.transform.position.y);
	}

	// Rule: SetTKPowers changes the powers it names and leaves every None field's setting as it was.
	[Fact]
	public void SetTKPowers_LeavesNoneFieldsAlone()
	{
		NewGame();
		var p = Player;
		p.powerTKZDepthAllowed = false;
		p.powerTKHeavyPickupAllowed = true;
		p.kTKRange = 5f;
		p.kTKMaxDistance = 9f;
		RunAction<SetTKPowers>(a => {
			a.setTKThrowAllowed = false;
			a.TKThrowForce = 12f;
			a.setTKAllowed = None();
			a.setTKLiftHeavyAllowed = None();
			a.setTKZDepthAllowed = None();
		});
		Assert.False(p.powerTKThrowAllowed);
		Assert.Equal(12f, p.kThrowForce);
		Assert.True(p.powerTKAllowed);
		Assert.False(p.powerTKZDepthAllowed);
		Assert.True(p.powerTKHeavyPickupAllowed);
		Assert.Equal(5f, p.kTKRange);
		Assert.Equal(9f, p.kTKMaxDistance);
	}

	// Rule: the held depth is clamped to 2..kTKMaxDistance; pushing against the far end tells the VO FSM.
	[Fact]
	public void Depth_ClampedBetweenMinimumAndMaximum()
	{
		NewGame();
		var log = RecordVO("Reached Max Z Depth");
		var cube = Find("P1_Cube");
		Grab(cube);
		Run("head 0 -30.96", "axis ZDepth -1", "wait 5");
		Assert.InRange(Depth(cube), 23.6f, 24.1f);
		Assert.Contains("Reached Max Z Depth", log);
		Run("axis ZDepth 1", "wait 5");
		Assert.InRange(Depth(cube), 1.9f, 2.3f);
	}

	// Rule: without a VO FSM nothing throws: the intro's end, the move on without a look-at receiver, Grab held at an
	// object past a blocker or at a heavy one without the power, a held object pushed against the far end.
	[Fact]
	public void NoVoFsm_ClipEndsAttemptsAndFarEndThrowNothing()
	{
		NewGame();
		GameController.Instance.LevelFSM.FsmVariables.GetFsmObject("VOFSM").Value = null;
		var cube = Find("P1_Cube");
		var tk = cube.GetComponent<TKInterativeObject>();
		var log = GameScene.Captured(() => {
			Run("wait 3");
			var lc = GameController.Instance.LevelController;
			lc.PuzzleMetaCurrent.puzzleLookAtReceiver = null;
			lc.OnPuzzleTransitionNext();
			tk.weight = TKInterativeObject.Weight.Heavy;
			Grab(cube);
			Wall(cube.transform.position, "LayerTKGlass").tag = "TagTKBlocker";
			Grab(cube);
			Assert.Null(Player.TKObject);
			Object.Destroy(Find("P1").GetComponent<BoxCollider>());
			tk.weight = TKInterativeObject.Weight.Lightweight;
			Run("wait 1");
			Grab(cube);
			Run("head 0 -30.96", "axis ZDepth -1", "wait 5");
		});
		Assert.Same(cube, Player.TKObject);
		Assert.InRange(Depth(cube), 23.6f, 24.1f);
		Assert.DoesNotContain("[Exception]", log);
	}

	// Rule: a target plane in the gaze sets the held depth; a clampMaxOnly plane only caps it.
	[Fact]
	public void TargetPlane_SetsDepthOrCapsIt()
	{
		NewGame();
		var cube = Find("P1_Cube");
		Grab(cube);
		Run("head 0 0", "wait 1");
		Box("P2", "LayerTKTargetPlane", new Vector3(0f, 1.7f, 4f), new Vector3(3f, 3f, 0.1f));
		var plane = Find("P2").AddComponent<TKTargetPlane>();
		Run("axis ZDepth 1", "wait 1");
		Assert.InRange(Depth(cube), 3.85f, 4.05f);

		plane.clampMaxOnly = true;
		Run("wait 1");
		Assert.InRange(Depth(cube), 1.9f, 2.3f);
		Run("axis ZDepth -1", "wait 3");
		Assert.InRange(Depth(cube), 3.85f, 4.05f);
	}

	// J10: a held object shakes with the force on it; past the last joint's break force the joint goes and it drops.
	[Fact]
	public void Shake_JointBreaksAndDropsObject()
	{
		NewGame();
		var log = RecordVO("TKObjectDrop");
		var cube = Find("P1_Cube");
		cube.AddComponent<MeshFilter>();
		var shake = cube.AddComponent<ShakeOnTKForce>();
		var joint = cube.AddComponent<Joint>();
		shake.jointsToBreak = new List<ShakeOnTKForce.JointMeta> { new ShakeOnTKForce.JointMeta { joint = joint, breakForce = 1000f } };
		Grab(cube);
		Run("wait 1");
		LookAt(cube.transform.position + Head.right * 0.3f);
		Run("frames 2");
		Assert.Same(cube, Player.TKObject);
		Assert.NotEqual(Vector3.zero, shake.ChildMeshTransform.localPosition);

		Run("head 0 0", "frames 2");
		Assert.Null(Player.TKObject);
		Assert.Null(cube.GetComponent<Joint>());
		Assert.Null(cube.GetComponent<ShakeOnTKForce>());
		Assert.Equal(new[] { "TKObjectDrop" }, log);
	}

	// J10: the crosshair sits just before what the gaze hits, scaled by that distance.
	[Fact]
	public void Crosshair_SitsAtGazeHit()
	{
		NewGame();
		Run("head 0 90", "frames 2");
		var crosshair = Head.Find("P_Crosshair");
		GameScene.Near(Vector3.forward * 3.5f * 0.99f, crosshair.localPosition, 1e-3f);
		GameScene.Near(Vector3.one * 3.5f * 0.99f, crosshair.localScale, 1e-3f);
	}

	// J10: a target point pulls the shapes in its volume to itself once released.
	[Fact]
	public void TargetPoint_PullsReleasedShapeToPoint()
	{
		NewGame();
		var slot = Find("P1_CubeSlot");
		var point = slot.AddComponent<TKTargetPoint>();
		point.effectType = TKTargetPoint.TargetPointEffectType.E_Always;
		point.cullVolume = slot.GetComponent<TKShapeDetector>();
		var cube = Find("P1_Cube");
		Grab(cube);
		LookAt(slot.transform.position + new Vector3(0.4f, 0.5f, -0.3f));
		Run("wait 1");
		GameScene.Tap();
		Run("wait 3");
		GameScene.Near(slot.transform.position, cube.transform.position, 0.1f);
	}

	// J11: a wrong shape is rejected; the cube held in its slot is not taken; released there it is accepted,
	// the puzzle completes and the cube can no longer be taken.
	[Fact]
	public void ShapeSlot_RejectsWrongShapeAcceptsReleasedCubeAndCompletes()
	{
		NewGame();
		var slotObject = Find("P1_CubeSlot");
		var slot = slotObject.GetComponent<TKShapeDetector>();
		slot.audioAccepted.clip = Clip("Accepted");
		slot.audioRejected.clip = Clip("Rejected");
		var sphere = NewSphere(new Vector3(3f, 1f, 3.9f));
		Run("frames 10");
		Assert.Equal(slot.colorRejected, LightColour("P1_CubeSlot"));
		Assert.Contains("Rejected", Sounds(slotObject));
		Assert.False(slot.IsColliderDetected(sphere.GetComponent<Collider>()));

		var cube = Find("P1_Cube");
		Grab(cube);
		LookAt(slotObject.transform.position);
		Run("wait 1");
		Assert.False(slot.IsColliderDetected(cube.GetComponent<Collider>()));
		Assert.Equal(slot.colorActive, LightColour("P1_CubeSlot"));

		GameScene.Tap();
		Run("frames 4");
		Assert.True(slot.IsColliderDetected(cube.GetComponent<Collider>()));
		Assert.Equal(slot.colorAccepted, LightColour("P1_CubeSlot"));
		Assert.Contains("Accepted", Sounds(slotObject));
		Assert.Equal("Complete", GameScene.State(GameController.Instance.LevelFSM));
		Assert.False(cube.GetComponent<TKInterativeObject>().TKAllowed);
	}

	// J11: deactivated, a consuming slot sinks and hides its shape; an injected shape completes a slot at once.
	[Fact]
	public void ShapeSlot_ConsumesOnDeactivationAndTakesInjectedShape()
	{
		NewGame();
		var slot = Find("P1_CubeSlot").GetComponent<TKShapeDetector>();
		slot.manipulateTKObjectOnCompletion = true;
		slot.returnTKObjectOnCompletion = false;
		var cube = Find("P1_Cube");
		Grab(cube);
		LookAt(slot.transform.position);
		Run("wait 1");
		GameScene.Tap();
		Run("frames 10");
		var y = cube.transform.position.y;
		Find("P1").GetComponent<ShapeTargetsComplete>().SetInactive();
		Run("frames 20");
		Assert.True(cube.GetComponent<Rigidbody>().isKinematic);
		Assert.True(cube.transform.position.y < y - 0.3f);
		Run("wait 1");
		Assert.False(cube.activeSelf);

		var sphereSlot = Find("P2_SphereSlot").GetComponent<TKShapeDetector>();
		var sphere = NewSphere(Vector3.up).GetComponent<TKInterativeObject>();
		sphereSlot.InjectTKShape(sphere);
		Assert.False(sphere.TKAllowed);
		Assert.Equal(sphereSlot.colorAccepted, LightColour("P2_SphereSlot"));
		sphereSlot.Active = false;
		Assert.True(sphere.TKAllowed);
	}

	// J11: a TK trigger fires its event on its shape and turns off; a detector signals while the shape is held
	// inside; an animate-on-release object slides once the shape is let go.
	[Fact]
	public void Triggers_FireEventsAndSlideOnRelease()
	{
		NewGame();
		var vo = RecordVO("CubeSeen");
		var cube = Find("P1_Cube");
		var p2 = Find("P2");
		var volume = new GameObject("Volume");
		volume.transform.parent = p2.transform;
		volume.transform.position = cube.transform.position;
		volume.AddComponent<BoxCollider>().isTrigger = true;
		volume.AddComponent<TKShapeDetector>();
		var trigger = p2.AddComponent<TKTrigger>();
		trigger.shapeType = TKInterativeObject.ShapeType.Cube;
		trigger.eventName = "CubeSeen";
		trigger.disableAfterEventFired = true;
		Run("frames 5");
		Assert.Equal(new[] { "CubeSeen" }, vo);
		Assert.False(p2.activeSelf);

		var slot = Find("P1_CubeSlot");
		var log = new List<string>();
		var detector = slot.AddComponent<Detector>();
		detector.desiredType = TKInterativeObject.ShapeType.Cube;
		detector.eventReceiver = Recorder(log, "In", "Out");
		detector.eventNameOnEnter = "In";
		detector.eventNameOnExit = "Out";
		var slide = slot.AddComponent<TKAnimateOnRelease>();
		slide.desiredType = TKInterativeObject.ShapeType.Cube;
		slide.gameObjectMoveTo = slot.transform.Find("Light").gameObject;
		var target = slide.gameObjectMoveTo.transform.position;
		Grab(cube);
		LookAt(slot.transform.position);
		Run("wait 1");
		Assert.Equal(new[] { "In" }, log);
		Assert.NotEqual(target, slot.transform.position);
		GameScene.Tap();
		Run("wait 1");
		Assert.Equal(new[] { "In", "Out" }, log);
		GameScene.Near(target, slot.transform.position, 1e-3f);
	}

	// J12: the reset button lights on focus; a tap puts the resettable and the switch back and respawns, also when
	// the spawned sphere is kinematic and still rests on the spawn node.
	[Fact]
	public void Reset_TapPutsPuzzleBack()
	{
		NewGame();
		var cube = Find("P1_Cube");
		var start = cube.transform.position;
		var spawner = Find("P2_Spawner").GetComponent<Spawner>();
		spawner.spawnObject.GetComponent<Rigidbody>().isKinematic = true;
		spawner.Spawn();
		Run("frames 2");
		var first = Spheres().Single();
		var switchAnim = Find("P2_Switch").GetComponent<Switch>().switchAnim;
		switchAnim.toggle = true;
		Grab(cube);
		Run("head 0 0", "wait 1");
		GameScene.Tap();
		Run("wait 1");
		Assert.True(Vector3.Distance(start, cube.transform.position) > 2f);

		var button = Find("P_ResetButton").transform;
		Run("head 0 90", "frames 2");
		Assert.True(button.Find("ButtonLight_Focused").gameObject.activeSelf);
		Run("press Grab", "frames 2");
		Assert.True(button.Find("ButtonLight_Clicked").gameObject.activeSelf);
		Assert.False(button.Find("ButtonLight_Focused").gameObject.activeSelf);
		GameScene.Near(start, cube.transform.position, 0.02f);
		Assert.False(switchAnim.toggle);
		Run("release Grab", "frames 2");
		Assert.True(first == null);
		GameScene.Near(spawner.transform.position, Spheres().Single().transform.position);
		Run("head 0 0", "wait 1");
		Assert.True(button.Find("ButtonLight_Unlit").gameObject.activeSelf);
	}

	// J12: the reset button flashes while the player's flash target is hidden, not while it is seen.
	[Fact]
	public void ResetButton_FlashesWhileTargetHidden()
	{
		NewGame();
		var cube = Find("P1_Cube");
		Player.TargetForResetButtonToFlashWhenObscured = cube.GetComponent<TKInterativeObject>();
		var flash = Find("P_ResetButton").transform.Find("ButtonLight_Unlit").GetComponent<Animation>();
		Run("frames 3");
		Assert.False(GameController.Instance.ResetSwitch.Flash);
		Assert.False(flash.isPlaying);
		Wall(cube.transform.position);
		Run("frames 3");
		Assert.True(GameController.Instance.ResetSwitch.Flash);
		Assert.True(flash.isPlaying);
	}

	// J12: the override allows a reset where none is possible; reset points set to a transform or to the
	// current place are where ForceReset puts the resettables.
	[Fact]
	public void ResetActions_OverrideResetPointsAndForceReset()
	{
		GameScene.Start();
		Assert.False(Level.CanPuzzleReset);
		RunAction<SetTKObjectResetOverride>(a => a.resetOverride = true);
		Assert.True(Level.CanPuzzleReset);

		Run(NewGameCommands);
		var cube = Find("P1_Cube");
		RunAction<SetResettableResetPosition>(a => { a.resettable = cube.GetComponent<Resettable>(); a.transform = Find("P2_Spawner").transform; });
		RunAction<ForceReset>();
		GameScene.Near(Find("P2_Spawner").transform.position, cube.transform.position, 1e-4f);

		cube.transform.position = new Vector3(0f, 0.5f, 3f);
		RunAction<UpdateResettableResetPosition>();
		cube.transform.position = new Vector3(1f, 0.5f, 2f);
		RunAction<ForceReset>();
		GameScene.Near(new Vector3(0f, 0.5f, 3f), cube.transform.position, 1e-4f);
	}

	// J12: glass hitting a fracture surface breaks into its shards; its clone comes back on reset.
	[Fact]
	public void Fracturable_BreaksAndItsCloneReturnsOnReset()
	{
		NewGame();
		Find("Floor").tag = "TagFracture";
		var cube = Find("P1_Cube");
		var start = cube.transform.position;
		var shards = new GameObject("Shards");
		shards.transform.parent = cube.transform;
		for (int i = 0; i < 2; i++)
			new GameObject("Shard", typeof(Rigidbody)).transform.parent = shards.transform;
		var glass = cube.AddComponent<Fracturable>();
		glass.fractureContainer = shards;
		glass.glassBreak = new Esper.AudioClipWithVolume();
		Run("frames 2");
		Assert.False(shards.activeSelf);
		Level.RegisterForCloneOnReset(cube);
		cube.transform.position += Vector3.up * 2f;
		Run("wait 1");
		Assert.True(cube == null);
		Assert.True(shards.activeInHierarchy);
		Assert.Same(Find("P1").transform, shards.transform.parent);

		Find("Floor").tag = "Untagged";
		Level.ForceReset();
		Run("frames 2");
		var clone = Object.FindObjectsOfType<Fracturable>().Single();
		GameScene.Near(start, clone.transform.position, 0.05f);
	}

	// J13: gaze focus and the tap's down, held and up reach the receivers: FSM events and a method call.
	[Fact]
	public void GazeReceivers_FocusAndTapReachFsmEventsAndMethod()
	{
		NewGame();
		var button = Find("P_ResetButton");
		var input = button.GetComponent<EventReceiverInput>();
		var log = new List<string>();
		input.OnEventReceiveFocusEnter += () => log.Add("Focus");
		input.OnEventReceiveFocusExit += () => log.Add("Exit");
		var send = button.AddComponent<EventSendFSMEvent>();
		send.fsmToSendEvents = Recorder(log, "Down", "Held", "Up");
		send.eventNameOnDown = "Down";
		send.eventNameOnHeld = "Held";
		send.eventNameOnUp = "Up";
		var call = button.AddComponent<EventSendCallMethod>();
		call.behaviour = Find("P2_Spawner").GetComponent<Spawner>();
		call.methodName = "Spawn";
		call.callOnUp = true;
		Run("frames 2", "head 0 90", "frames 2", "press Grab", "frames 3");
		Assert.Equal(new[] { "Focus", "Down", "Held" }, log.Distinct());
		Assert.Empty(Spheres());
		Run("release Grab", "frames 2", "head 0 0", "frames 2");
		Assert.Equal(new[] { "Focus", "Down", "Held", "Up", "Exit" }, log.Distinct());
		Assert.Single(Spheres());
	}

	// J13: switch taps toggle with alternating sounds, none while the clip runs; ReverseSwitchAnimationIfNeeded
	// waits for the reverse clip only when the switch is away from its start.
	[Fact]
	public void Switch_TogglesWithAlternatingSoundsAndReverses()
	{
		NewGame();
		var switchObject = Find("P2_Switch");
		var sw = switchObject.GetComponent<Switch>();
		sw.sfxToggle1 = Clip("Toggle1");
		sw.sfxToggle2 = Clip("Toggle2");
		sw.triggeredAnim = sw.switchAnim;
		Run("head 7.13 -90", "frames 2");
		GameScene.Tap();
		Assert.True(sw.switchAnim.toggle);
		Assert.Equal(new[] { "Toggle2" }, Sounds(switchObject));
		GameScene.Tap();
		Assert.Equal(1, sw.counter);

		Run("wait 1");
		var reverse = RunAction<ReverseSwitchAnimationIfNeeded>(a => a.switchRef = sw);
		Run("frames 2");
		Assert.Equal("Run", GameScene.State(reverse));
		Run("wait 1");
		Assert.Equal("Done", GameScene.State(reverse));

		GameScene.Tap();
		Assert.False(sw.switchAnim.toggle);
		Assert.Contains("Toggle1", Sounds(switchObject));
		Run("wait 1");
		Assert.Equal("Done", GameScene.State(RunAction<ReverseSwitchAnimationIfNeeded>(a => a.switchRef = sw)));
	}

	// J13: a key-pose receiver tweens its object to the target pose on a tap and back on the next.
	[Fact]
	public void KeyPose_TapTogglesBetweenPoses()
	{
		NewGame();
		var button = Find("P_ResetButton");
		var animator = button.AddComponent<KeyPoseAnimator>();
		var home = button.transform.localPosition;
		var up = home + Vector3.up;
		animator.poses = Poses(home, up);
		button.AddComponent<EventSendKeyPose>().keyPoseAnimator = animator;
		Run("frames 2", "head 0 90", "frames 2");
		GameScene.Tap();
		Run("wait 1");
		GameScene.Near(up, button.transform.localPosition, 1e-3f);
		Assert.Equal(1, animator.KeyPoseIndex);

		LookAt(button.transform.position);
		Run("frames 2");
		GameScene.Tap();
		Run("wait 1");
		GameScene.Near(home, button.transform.localPosition, 1e-3f);
		Assert.Equal(0, animator.KeyPoseIndex);
	}

	// J13: the loading curtain reports itself shown once each time it is shown; KeyPoseAnimatorSetIndex waits for
	// its pose, with the bodies below kinematic meanwhile; a pose asked for while one is under way is refused.
	[Fact]
	public void KeyPoseAction_WaitsForPoseAndLoadingCurtainReportsShown()
	{
		NewGame();
		var p1 = Find("P1");
		var cube = Find("P1_Cube").GetComponent<Rigidbody>();
		p1.AddComponent<ToggleRigidbodiesKinematic>();
		var animator = p1.AddComponent<KeyPoseAnimator>();
		var raised = new Vector3(0f, 0.5f, 0f);
		animator.poses = Poses(Vector3.zero, raised);
		var curtain = p1.AddComponent<LoadingScreen>();
		int shown = 0;
		curtain.OnLoadingScreenShown += () => shown++;
		Run("frames 1");
		curtain.ShowLoadingScreen(true);
		curtain.ShowLoadingScreen(true);
		Run("wait 1");
		Assert.Equal(1, shown);
		curtain.ShowLoadingScreen(false);
		Run("wait 1");
		curtain.ShowLoadingScreen(true);
		Run("wait 1");
		Assert.Equal(2, shown);
		GameScene.Near(raised, p1.transform.localPosition, 1e-3f);

		var action = RunAction<KeyPoseAnimatorSetIndex>(a => {
			a.gameObject = Owner(p1);
			a.keyPoseIndex = 0;
			a.finishOnAnimationComplete = true;
			a.setRigidbodiesAsKinematicOnAnimate = true;
		});
		Run("frames 2");
		Assert.Equal("Run", GameScene.State(action));
		Assert.True(cube.isKinematic);
		Run("wait 1");
		Assert.Equal("Done", GameScene.State(action));
		Assert.False(cube.isKinematic);
		GameScene.Near(Vector3.zero, p1.transform.localPosition, 1e-3f);

		Assert.True(animator.AnimateToPose(1));
		Assert.False(animator.AnimateToPose(0));
		Run("wait 1");
		GameScene.Near(raised, p1.transform.localPosition, 1e-3f);
	}
}

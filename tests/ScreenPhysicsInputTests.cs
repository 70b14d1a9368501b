// J16 screen and camera helpers, J18 water and physics volumes, J19 input, J20 platform variants, reloads and
// generic FSM actions, through the example's scene; then the rules they rest on.
using System;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;
using Input_ = PlayerController.InputType;
using Player = PlayerController;

[Collection(EngineStatics.Name)]
public class ScreenPhysicsInputTests : IDisposable
{
	const string PadA = "Android:Joy 1:Button A";
	static readonly OVRInput.Controller Remote = OVRInput.Controller.RTrackedRemote;

	// Statics the tests change go back to their defaults, pressed input is released.
	public void Dispose()
	{
		Application.platform = RuntimePlatform.WindowsPlayer;
		Player.controlInputType = Input_.GamePad;
		Screen.lockCursor = false;
		foreach (var axis in new[] { "Mouse X", "Mouse Y" }) Input.SetAxis(axis, 0f);
		foreach (var button in new[] { PadA, "Grab" }) Input.SetButton(button, false);
		for (int i = 0; i < 2; i++) Input.SetMouseButton(i, false);
		OVRInput.SetRawButton(OVRInput.RawButton.Y, false);
		OVRInput.SetActiveController(OVRInput.Controller.None);
		OVRInput.SetControllerConnected(Remote, false);
		OVRInput.SetLocalControllerPose(Remote, Vector3.zero, Quaternion.identity);
		GameScene.Stop();
	}

	static GameObject Obj(string name, params Type[] components)
	{
		return new GameObject(name, components);
	}

	static Rigidbody Body(string name, Vector3 position, string layer = "LayerTKInteractive")
	{
		var go = Obj(name, typeof(BoxCollider), typeof(Rigidbody));
		go.transform.position = position;
		go.layer = LayerMask.NameToLayer(layer);
		return go.GetComponent<Rigidbody>();
	}

	// An FSM on the scene's game controller, or on an object of its own.
	static PlayMakerFSM Fsm(bool onController, params string[] states)
	{
		var fsm = (onController ? GameController.Instance.gameObject : Obj("FSM")).AddComponent<PlayMakerFSM>();
		foreach (var s in states) fsm.AddState(s);
		return fsm;
	}

	// ---- J16 ----

	// J16: an FSM fades to black and gets "Fade Complete" there (its handler replacing the one set before); the
	// screen clears over timeFadeIn. A Gear VR tutorial sprite is shown, then cleared; recentring happens once per press.
	[Fact]
	public void J16_FadeActionTutorialAndRecentreOnScene()
	{
		GameScene.Start();
		var fader = GameController.Instance.CameraFader;
		var fade = fader.GetComponent<MeshRenderer>();
		var tutorial = GameController.TutorialDisplay.GetComponent<SpriteRenderer>();
		int oldHandler = 0, cleared = 0;
		fader.OnEventFadedToBlack = () => oldHandler++;
		fader.OnEventFadedToClear = () => cleared++;
		Player.controlInputType = Input_.GearVRController;
		var sprites = new[] { new Sprite(), new Sprite(), new Sprite() };

		var fsm = Fsm(true, "Fade", "Dark", "Clear");
		var action = fsm.AddAction<CameraFadeFXAction>("Fade");
		action.time = 0.5f;
		action.useTimeFadeIn = true;
		action.timeFadeIn = 1f;
		var show = fsm.AddAction<DisplayTutorialSprite>("Dark");
		show.gearVRSprites = show.goSprites = sprites;
		fsm.AddAction<ClearTutorialImage>("Clear");
		fsm.AddTransition("Fade", "Fade Complete", "Dark");
		fsm.AddTransition("Dark", "Tapped", "Clear");

		PlayerLoop.Frames(20);
		Assert.Equal("Fade", GameScene.State(fsm));
		Assert.InRange(fade.sharedMaterial.color.a, 0.5f, 0.8f);
		PlayerLoop.Frames(12);
		Assert.Equal("Dark", GameScene.State(fsm));
		Assert.Equal(0, oldHandler);
		PlayerLoop.Frames(20);
		Assert.True(tutorial.enabled);
		Assert.Same(sprites[GameController.localisationData.CurrentLanguageIndex], tutorial.sprite);
		Assert.Equal(1f, tutorial.color.a, 3);
		PlayerLoop.Frames(20);
		Assert.InRange(fade.sharedMaterial.color.a, 0.2f, 0.5f);
		PlayerLoop.Frames(25);
		Assert.False(fade.enabled);
		Assert.Equal(1, cleared);

		fsm.SendEvent("Tapped");
		PlayerLoop.Frames(20);
		Assert.False(tutorial.enabled);

		var recentre = GameController.Instance.CameraController.gameObject.AddComponent<OVRResetOrientation>();
		int before = OVRManager.display.recenterCount;
		OVRInput.SetRawButton(recentre.resetButton, true);
		PlayerLoop.Frames(10);
		Assert.Equal(before + 1, OVRManager.display.recenterCount);
	}

	// Mouse look off Oculus mode at 200 degrees a second per unit: locked with the right button up, or unlocked
	// with it held; F toggles the lock; never in Oculus mode. A second camera controller removes itself.
	[Fact]
	public void CameraController_MouseLookByCursorLock_FToggles_NotInOculusMode()
	{
		GameScene.Start();
		var gc = GameController.Instance;
		var head = gc.CameraController.transform;
		var clone = Obj("CameraController2").AddComponent<CameraController>();
		Input.SetAxis("Mouse X", 0.3f);
		PlayerLoop.Frames(60);
		Assert.True(clone == null);
		Assert.Equal(0f, head.localEulerAngles.y, 3);

		gc.debugUsePCOculus = false;
		Screen.lockCursor = true;
		PlayerLoop.Frames(60);
		Assert.Equal(60f, head.localEulerAngles.y, 1);
		Input.SetMouseButton(1, true);
		PlayerLoop.Frames(30);
		Assert.Equal(60f, head.localEulerAngles.y, 1);

		Input.SetAxis("Mouse X", 0f);
		GameScene.Run("press key F", "frames 2", "release key F");
		Assert.False(Screen.lockCursor);
		Input.SetAxis("Mouse Y", -0.15f);
		PlayerLoop.Frames(60);
		Assert.Equal(30f, head.localEulerAngles.x, 1);
	}

	// Followers: FollowRotation keeps still inside minDiff, snaps back to maxDiff beyond it, eases between, on the
	// chosen axes, by default after the head's right eye; IKTarget follows with offsets in the followed object's
	// space, by path (waiting for a path not yet there), the second follow winning. Spinners turn at degrees a
	// second; a disabled Rotate hands its spin to its body, now dynamic.
	[Fact]
	public void Followers_AndSpinners()
	{
		GameScene.Start();
		var target = Obj("Target").transform;
		target.rotation = Quaternion.Euler(40f, 50f, 0f);
		Func<float, Transform> follower = yaw => {
			var f = Obj("Follower").AddComponent<FollowRotation>();
			f.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
			f.target = target;
			f.minDiff = 10f;
			f.maxDiff = 30f;
			f.useY = true;
			return f.transform;
		};
		Transform far = follower(0f), mid = follower(25f), near = follower(45f);
		Transform tracking = Obj("TrackingSpace").transform, eye = Obj("RightEyeAnchor").transform;
		tracking.parent = GameController.Instance.CameraController.transform;
		eye.parent = tracking;
		var byDefault = Obj("Default").AddComponent<FollowRotation>();

		var hand = Obj("Hand").transform;
		hand.position = new Vector3(1f, 2f, 3f);
		hand.rotation = Quaternion.Euler(0f, 90f, 0f);
		var ik = Obj("IK").AddComponent<IKTarget>();
		ik.followTransformPath = "Hand";
		ik.followTransformOffset = new Vector3(0f, 0f, 1f);
		ik.followTransformOffsetRotation = new Vector3(0f, 90f, 0f);
		var waiting = Obj("IKWaiting").AddComponent<IKTarget>();
		waiting.followTransformPath = "Elbow";

		var cursor = Obj("WaitCursor").AddComponent<OVRWaitCursor>();
		var fan = Obj("Fan").AddComponent<Rotate>();
		fan.rotation = new Vector3(0f, 45f, 0f);
		var body = fan.gameObject.AddComponent<Rigidbody>();
		body.isKinematic = true;

		Assert.DoesNotContain("[Exception]", GameScene.Captured(() => PlayerLoop.Frame()));
		Assert.Equal(20f, far.eulerAngles.y, 2);
		Assert.Equal(0f, far.eulerAngles.x, 2);
		Assert.Equal(25f + 18.75f / 60f, mid.eulerAngles.y, 2);
		Assert.Equal(45f, near.eulerAngles.y, 3);
		Assert.Same(eye, byDefault.target);
		Assert.Same(hand, ik.followTransform);
		GameScene.Near(new Vector3(2f, 2f, 3f), ik.transform.position, 1e-3f);
		Assert.Equal(180f, ik.transform.eulerAngles.y, 2);
		ik.followTransform2 = Obj("Foot").transform;
		ik.followTransformOffset2 = Vector3.up;
		var elbow = Obj("Elbow").transform;
		PlayerLoop.Frames(59);
		Assert.Same(elbow, waiting.followTransform);
		GameScene.Near(Vector3.up, ik.transform.position, 1e-3f);
		Assert.Equal(300f, cursor.transform.eulerAngles.z, 1);
		Assert.Equal(45f, fan.transform.eulerAngles.y, 1);

		fan.enabled = false;
		Assert.False(body.isKinematic);
		// The same rate as the spin it had: 45 degrees a second about up.
		GameScene.Near(Vector3.up * (45f * Mathf.Deg2Rad), body.angularVelocity, 1e-3f);
	}

	// A new sprite over a shown one fades the old out first; pausing stops a fade at full alpha and hides the
	// sprite; the action shows nothing for other input types, and picks the sprite by language.
	[Fact]
	public void TutorialSprite_SwapFadesOutFirst_PauseFullAlpha_ActionByInputAndLanguage()
	{
		GameScene.Start();
		var tutorial = GameController.TutorialDisplay;
		var r = tutorial.GetComponent<SpriteRenderer>();
		var sprites = new[] { new Sprite(), new Sprite(), new Sprite() };
		var action = new DisplayTutorialSprite { gearVRSprites = sprites, goSprites = sprites };
		action.OnEnter();
		PlayerLoop.Frames(20);
		Assert.False(r.enabled);

		tutorial.DisplayTutorial(sprites[0]);
		PlayerLoop.Frames(20);
		tutorial.DisplayTutorial(sprites[1]);
		PlayerLoop.Frames(14);
		Assert.Same(sprites[0], r.sprite);
		Assert.True(r.color.a < 0.2f);
		PlayerLoop.Frames(8);
		Assert.Same(sprites[1], r.sprite);
		tutorial.OnPause(true);
		Assert.Equal(1f, r.color.a);
		Assert.False(tutorial.gameObject.activeSelf);
		tutorial.OnPause(false);
		Assert.True(tutorial.gameObject.activeSelf);

		Player.controlInputType = Input_.GearVRController;
		var data = GameController.localisationData;
		int start = data.CurrentLanguageIndex;
		data.NextLanguage();
		try {
			action.OnEnter();
			PlayerLoop.Frames(40);
			Assert.NotEqual(start, data.CurrentLanguageIndex);
			Assert.Same(sprites[data.CurrentLanguageIndex], r.sprite);
		} finally {
			while (data.CurrentLanguageIndex != start) data.NextLanguage();
		}
	}

	static T Inactive<T>(Material material) where T : Component
	{
		var go = Obj(typeof(T).Name, typeof(MeshRenderer));
		go.GetComponent<MeshRenderer>().sharedMaterial = material;
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static TextureSwitcher Tv(bool automatic, params TextureSwitcher.TextureWithSwitchTime[] frames)
	{
		var tv = Inactive<TextureSwitcher>(new Material((Shader)null));
		tv.screenFSM = tv.gameObject.AddComponent<PlayMakerFSM>();
		tv.failsafeTexture = new Texture2D(1, 1);
		tv.anims.Add(new TextureSwitcher.TVAnim { textures = frames.ToList(), startAutomatically = automatic });
		tv.gameObject.SetActive(true);
		return tv;
	}

	// Textures by input: the shared material takes the pad's or remote's texture, else the default. TV frames of
	// the current puzzle each show after their own time and loop, a platform frame following the input type and a
	// missing texture showing the failsafe; a manual anim waits on the screen FSM until DoSwitch.
	[Fact]
	public void TexturesByInput_TvFramesTimedLoopedPerInput_ManualWaitsForSwitch()
	{
		GameScene.Start();
		var mat = new Material((Shader)null);
		var swap = Inactive<SwapTextureForInput>(mat);
		Texture def = new Texture2D(1, 1), pad = new Texture2D(1, 1), remote = new Texture2D(1, 1);
		Action<string, Texture> set = (f, t) => typeof(SwapTextureForInput).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(swap, t);
		set("defaultTex", def);
		set("gamepadTex", pad);
		set("goTex", remote);
		Func<Input_, Texture> shown = t => {
			swap.gameObject.SetActive(false);
			Player.controlInputType = t;
			swap.gameObject.SetActive(true);
			return mat.mainTexture;
		};
		Assert.Same(pad, shown(Input_.GamePad));
		Assert.Same(def, shown(Input_.GearVRController));
		set("gearVrTex", remote);
		Assert.Same(remote, shown(Input_.GearVRController));
		Assert.Same(def, shown(Input_.Touch));

		Player.controlInputType = Input_.GamePad;
		var first = new TextureSwitcher.TextureWithSwitchTime { texName = "A", switchTime = 0.5f };
		var second = new TextureSwitcher.TextureWithSwitchTime { texName = "B", switchTime = 1f, platformDependent = true };
		var tv = Tv(true, first, second);
		var screen = tv.GetComponent<MeshRenderer>().sharedMaterial;
		first.dict["Default"] = def;
		second.dict["GamePad"] = pad;
		PlayerLoop.Frames(20);
		Assert.Null(screen.GetTexture("_BlendTex"));
		PlayerLoop.Frames(25);
		Assert.Same(def, screen.GetTexture("_BlendTex"));
		PlayerLoop.Frames(45);
		Assert.Same(pad, screen.GetTexture("_BlendTex"));
		Player.controlInputType = Input_.Touch;
		PlayerLoop.Frames(45);
		Assert.Same(def, screen.GetTexture("_BlendTex"));
		PlayerLoop.Frames(35);
		Assert.Same(tv.failsafeTexture, screen.GetTexture("_BlendTex"));

		var manual = Tv(false, new TextureSwitcher.TextureWithSwitchTime { texName = "C", switchTime = 0.5f });
		var manualScreen = manual.GetComponent<MeshRenderer>().sharedMaterial;
		manual.anims[0].textures[0].dict["Default"] = def;
		PlayerLoop.Frames(60);
		Assert.True(manual.screenFSM.enabled);
		Assert.Same(manual.failsafeTexture, manualScreen.GetTexture("_BlendTex"));
		manual.DoSwitch();
		Assert.False(manual.screenFSM.enabled);
		PlayerLoop.Frames(40);
		Assert.Same(def, manualScreen.GetTexture("_BlendTex"));
	}

	// Frosted glass and water (inactive too) under the shader scaler get their own material holding their world
	// scale; other glass is left.
	[Fact]
	public void ShaderScaler_FrostedGlassAndWaterGetOwnScaledMaterial()
	{
		GameScene.Start();
		var room = Obj("Room");
		Func<string, float, MeshRenderer> part = (shader, scale) => {
			var go = Obj("Part", typeof(MeshRenderer));
			go.transform.parent = room.transform;
			go.transform.localScale = new Vector3(scale, 1f, 1f);
			go.GetComponent<MeshRenderer>().sharedMaterial = new Material(new Shader { name = shader });
			return go.GetComponent<MeshRenderer>();
		};
		MeshRenderer glass = part("Esper/Reinforced Glass", 2f), clear = part("Esper/Reinforced Glass", 3f), water = part("Custom/Water", 4f);
		glass.gameObject.AddComponent<TKMaterial>().type = TKMaterial.TKType.GlassFrosted;
		clear.gameObject.AddComponent<TKMaterial>().type = TKMaterial.TKType.Glass;
		water.gameObject.AddComponent<VolumePhysicsFXBuoyancy>();
		water.gameObject.SetActive(false);
		var asset = glass.sharedMaterial;
		room.AddComponent<ShaderScaler>();
		PlayerLoop.Frame();

		Assert.NotSame(asset, glass.sharedMaterial);
		Assert.Equal(new Vector4(2f, 1f, 1f, 0f), glass.sharedMaterial.GetVector("_ObjectScale"));
		Assert.Equal(Vector4.zero, asset.GetVector("_ObjectScale"));
		Assert.Equal(Vector4.zero, clear.sharedMaterial.GetVector("_ObjectScale"));
		Assert.Equal(new Vector4(4f, 1f, 1f, 0f), water.sharedMaterial.GetVector("_ObjectScale"));
	}

	// ---- J18 ----

	static OneShotAudioManager WaterSounds()
	{
		var audio = OneShotAudioManager.inst;
		foreach (var n in new[] { "water_entry_fast", "water_entry_slow", "water_movement" })
			audio.namedClips.Add(AudioClip.Create(n, 44100, 1, 44100, false));
		return audio;
	}

	static VolumePhysicsFXBuoyancy Water(Vector3 position)
	{
		var go = Obj("Water", typeof(BoxCollider));
		go.transform.position = position;
		var box = go.GetComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(4f, 2f, 4f);
		var water = go.AddComponent<VolumePhysicsFXBuoyancy>();
		water.entryVelocityFast = 5f;
		water.entryMaxVolumeVelocity = 20f;
		water.deltaV = 100f;
		water.pitchRange = 0.4f;
		water.massMin = 1f;
		water.massMax = 5f;
		return water;
	}

	static TKInterativeObject Floater(Vector3 position)
	{
		var rb = Body("Crate", position);
		rb.gameObject.AddComponent<CollisionState>();
		rb.gameObject.AddComponent<BuoyancyPoints>();
		return rb.gameObject.AddComponent<TKInterativeObject>();
	}

	// J18: a crate dropped into 2 m of water splashes (the fast entry sound), is counted in the volume and, after
	// touching the bottom, bobs at the surface; a drag volume slows a body by the square of its speed, per physics step
	// and once however many of its colliders entered.
	[Fact]
	public void J18_CrateSplashesAndFloats_DragSlows()
	{
		GameScene.Start();
		var audio = WaterSounds();
		Water(new Vector3(10f, 1f, 10f));
		var crate = Floater(new Vector3(10f, 4f, 10f));
		PlayerLoop.Frames(240);
		float low = float.MaxValue, high = float.MinValue;
		for (int i = 0; i < 60; i++, PlayerLoop.Frame()) {
			low = Math.Min(low, crate.transform.position.y);
			high = Math.Max(high, crate.transform.position.y);
			Assert.Equal(1, crate.numWaterVolumes);
		}
		Assert.Contains(audio.GetComponentsInChildren<AudioSource>(), s => s.clip != null && s.clip.name == "water_entry_fast");
		Assert.InRange(low, 1.2f, 2.5f);
		Assert.InRange(high, 1.2f, 2.5f);

		var drag = Obj("Drag").AddComponent<VolumePhysicsFXDrag>();
		var slowed = Body("Slowed", new Vector3(-20f, 30f, 0f));
		var ignored = Body("Ignored", new Vector3(-20f, 35f, 0f), "Default");
		foreach (var b in new[] { slowed, ignored }) {
			b.useGravity = false;
			b.velocity = new Vector3(4f, 0f, 0f);
			drag.SendMessage("OnTriggerEnter", b.GetComponent<Collider>());
		}
		PlayerLoop.Frames(60);
		Assert.InRange(slowed.velocity.x, 2.6f, 3.0f);
		Assert.Equal(4f, ignored.velocity.x, 4);

		var many = Body("Many", new Vector3(-20f, 40f, 0f));
		many.useGravity = false;
		many.velocity = new Vector3(4f, 0f, 0f);
		var part = Obj("Part", typeof(BoxCollider));
		part.layer = many.gameObject.layer;
		part.transform.parent = many.transform;
		foreach (var c in new Collider[] { many.GetComponent<Collider>(), many.gameObject.AddComponent<BoxCollider>(), part.GetComponent<Collider>() })
			drag.SendMessage("OnTriggerEnter", c);
		PlayerLoop.deltaTime = 1f / 120f;
		try {
			var log = GameScene.Captured(() => PlayerLoop.Frames(120));
			Assert.DoesNotContain("[Exception]", log);
		} finally {
			PlayerLoop.deltaTime = 1f / 60f;
		}
		Assert.InRange(many.velocity.x, 2.6f, 3.0f);
	}

	// Water rules: a repeat enter is not counted twice, other layers are ignored, a slow entry plays the slow
	// sound at a volume by speed and a pitch by mass, and leaving clears the count and the submerged flag.
	[Fact]
	public void Buoyancy_EntryCountedOnce_SlowSoundByMass_ExitClears()
	{
		GameScene.Start();
		var audio = WaterSounds();
		var water = Water(new Vector3(30f, 1f, 30f));
		var crate = Floater(new Vector3(-30f, 20f, -30f));
		var rb = crate.GetComponent<Rigidbody>();
		rb.isKinematic = true;
		rb.velocity = new Vector3(0f, -2.5f, 0f);
		var other = Body("Other", new Vector3(-40f, 20f, 0f), "Default");
		other.isKinematic = true;
		other.gameObject.AddComponent<TKInterativeObject>();
		PlayerLoop.Frame();

		var col = crate.GetComponent<Collider>();
		water.SendMessage("OnTriggerEnter", col);
		water.SendMessage("OnTriggerEnter", col);
		water.SendMessage("OnTriggerEnter", other.GetComponent<Collider>());
		Assert.Equal(1, crate.numWaterVolumes);
		Assert.Equal(0, other.GetComponent<TKInterativeObject>().numWaterVolumes);
		var splash = audio.GetComponentsInChildren<AudioSource>().Single(s => s.isPlaying && s.clip.name.StartsWith("water"));
		Assert.Equal("water_entry_slow", splash.clip.name);
		Assert.Equal(0.25f, splash.volume, 3);
		Assert.Equal(1.2f, splash.pitch, 3);

		crate.isSubmerged = true;
		water.SendMessage("OnTriggerExit", col);
		Assert.Equal(0, crate.numWaterVolumes);
		Assert.False(crate.isSubmerged);
	}

	// Constraint triggers lock any body (flags combined) or only listed ones; target-plane triggers switch all
	// active planes or only listed ones, for any object or only listed ones; a ball drain deletes tagged
	// objects; the kinematic toggle switches only the bodies below it dynamic at enable.
	[Fact]
	public void Triggers_Constraints_TargetPlanes_KinematicToggle()
	{
		GameScene.Start();
		var a = Body("A", new Vector3(0f, 50f, 0f));
		var b = Body("B", new Vector3(5f, 50f, 0f));
		var any = Obj("LockAny").AddComponent<RBConstraintsTrigger>();
		any.constraints = new[] { RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezeRotationY };
		var listed = Obj("LockListed").AddComponent<RBConstraintsTrigger>();
		listed.constraints = new[] { RigidbodyConstraints.FreezePositionZ };
		listed.triggerAllObjectsInCollider = false;
		listed.rigidbodiesToLock = new[] { b };
		GameObject p1 = Obj("Plane1", typeof(TKTargetPlane)), p2 = Obj("Plane2", typeof(TKTargetPlane));
		var planes = Obj("Planes").AddComponent<TriggerTargetPlanes>();
		planes.objectsWhichTrigger = new[] { b.gameObject };
		planes.targetPlanesToTrigger = new[] { p1 };
		PlayerLoop.Frame();

		Action<Component, Rigidbody> enter = (trigger, body) => trigger.SendMessage("OnTriggerEnter", body.GetComponent<Collider>());
		enter(any, a);
		enter(listed, a);
		enter(listed, b);
		Assert.Equal(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationY, a.constraints);
		Assert.Equal(RigidbodyConstraints.FreezePositionZ, b.constraints);
		enter(planes, a);
		Assert.False(p1.activeSelf || p2.activeSelf);
		planes.activatePlanes = true;
		planes.triggerAllObjectsInCollider = planes.triggerAllActiveTargetPlanes = false;
		enter(planes, a);
		Assert.False(p1.activeSelf);
		enter(planes, b);
		Assert.True(p1.activeSelf);
		Assert.False(p2.activeSelf);

		var drain = Obj("Drain").AddComponent<DeleteBall>();
		b.tag = "TagTKInteractive";
		enter(drain, a);
		enter(drain, b);
		PlayerLoop.Frame();
		Assert.NotNull(a.GetComponent<Collider>());
		Assert.True(b == null);

		var root = Body("Root", new Vector3(0f, 60f, 0f));
		var frozen = Body("Frozen", new Vector3(3f, 60f, 0f));
		var leaf = Body("Leaf", new Vector3(6f, 60f, 0f));
		frozen.isKinematic = true;
		frozen.transform.parent = root.transform;
		leaf.transform.parent = frozen.transform;
		var toggle = root.gameObject.AddComponent<ToggleRigidbodiesKinematic>();
		toggle.SetKinematic(true);
		Assert.True(root.isKinematic && leaf.isKinematic);
		toggle.SetKinematic(false);
		Assert.False(root.isKinematic || leaf.isKinematic);
		Assert.True(frozen.isKinematic);
	}

	// A detector latches on enter of its target collider only, an exit-only one on the exit; the action stores
	// the latch and sends the matching event.
	[Fact]
	public void CollisionDetector_LatchesForTarget_CheckActionSendsEvent()
	{
		GameScene.Start();
		Func<float, Collider, CollisionDetector> drop = (x, target) => {
			var d = Body("Drop", new Vector3(x, 0.7f, -10f), "Default").gameObject.AddComponent<CollisionDetector>();
			d.collisionEnter = true;
			d.targetCollider = target;
			return d;
		};
		var onFloor = drop(-10f, GameObject.Find("Floor").GetComponent<Collider>());
		var onOther = drop(-12f, Body("Elsewhere", new Vector3(0f, 90f, 90f)).GetComponent<Collider>());
		var onExit = drop(-14f, null);
		onExit.collisionEnter = false;
		onExit.collisionExit = true;
		PlayerLoop.Frames(30);
		Assert.True(onFloor.CollisionHappened);
		Assert.False(onOther.CollisionHappened || onExit.CollisionHappened);
		onExit.GetComponent<Rigidbody>().isKinematic = true;
		onExit.transform.position = new Vector3(-14f, 5f, -10f);
		PlayerLoop.Frames(3);
		Assert.True(onExit.CollisionHappened);

		var fsm = Fsm(false, "Check", "Hit", "Miss");
		var check = fsm.AddAction<CheckCollisionDetector>("Check");
		check.collisionDetector = onOther;
		check.trueEvent = new FsmEvent("Yes");
		check.falseEvent = new FsmEvent("No");
		fsm.AddTransition("Check", "Yes", "Hit");
		fsm.AddTransition("Check", "No", "Miss");
		fsm.AddTransition("Miss", "Again", "Check");
		PlayerLoop.Frame();
		Assert.Equal("Miss", GameScene.State(fsm));
		Assert.False(check.store.Value);
		check.collisionDetector = onFloor;
		fsm.SendEvent("Again");
		Assert.Equal("Hit", GameScene.State(fsm));
		Assert.True(check.store.Value);
	}

	// ---- J19 ----

	// J19: on Android with a gamepad, button A on New Game starts the game through the player's polling.
	[Fact]
	public void J19_AndroidGamepadPressStartsNewGame()
	{
		GameScene.Start();
		Application.platform = RuntimePlatform.Android;
		GameController.Instance.debugUsePCOculus = false;
		GameScene.Run("head -7.13 0", "frames 2", "press " + PadA, "frames 2", "release " + PadA, "wait 1");
		Assert.Equal(Input_.GamePad, Player.controlInputType);
		Assert.True(GameController.Instance.LevelRoot.activeSelf);
		Assert.False(GameController.Instance.MenuTitleSequence.activeSelf);
	}

	// The Android input type: a gamepad stays while no touch or remote input; a touch makes it Touch, an active
	// remote GearVR (pointer shown and posed by the remote, crosshair hidden), a pad press GamePad again.
	[Fact]
	public void AndroidInputType_FollowsDeviceInUse()
	{
		GameScene.Start();
		var head = GameController.Instance.PlayerController.transform.parent;
		GameObject pointer = head.Find("RemotePointer").gameObject, crosshair = head.Find("P_Crosshair").gameObject;
		Application.platform = RuntimePlatform.Android;
		GameController.Instance.debugUsePCOculus = false;
		GameScene.Run("head 0 180");
		OVRInput.SetActiveController(Remote);
		PlayerLoop.Frames(2);
		Assert.Equal(Input_.GamePad, Player.controlInputType);

		OVRInput.SetActiveController(OVRInput.Controller.None);
		GameScene.Run("press mouse 0", "frames 2", "release mouse 0", "frames 2");
		Assert.Equal(Input_.Touch, Player.controlInputType);
		Assert.True(crosshair.activeSelf && !pointer.activeSelf);

		OVRInput.SetActiveController(Remote);
		OVRInput.SetControllerConnected(Remote, true);
		OVRInput.SetLocalControllerPose(Remote, Vector3.zero, Quaternion.Euler(0f, 30f, 0f));
		PlayerLoop.Frames(2);
		Assert.Equal(Input_.GearVRController, Player.controlInputType);
		Assert.True(pointer.activeSelf && !crosshair.activeSelf);
		Assert.Equal(30f, pointer.transform.eulerAngles.y, 2);

		GameScene.Run("press " + PadA, "frames 2", "release " + PadA, "frames 2");
		Assert.Equal(Input_.GamePad, Player.controlInputType);
	}

	// ButtonOrMouseDown sends its event on a button or mouse press; only the button is stored.
	[Fact]
	public void ButtonOrMouseDown_EventOnEither_StoresButtonOnly()
	{
		GameScene.Start();
		GameScene.Run("head 0 180");
		var fsm = Fsm(false, "Wait", "Pressed");
		var action = fsm.AddAction<ButtonOrMouseDown>("Wait");
		action.buttonName = "Grab";
		action.mouseButtonID = 0;
		action.sendEvent = new FsmEvent("Down");
		fsm.AddTransition("Wait", "Down", "Pressed");
		fsm.AddTransition("Pressed", "Again", "Wait");

		GameScene.Run("press mouse 0", "frames 2", "release mouse 0");
		Assert.Equal("Pressed", GameScene.State(fsm));
		Assert.False(action.storeResult.Value);
		fsm.SendEvent("Again");
		GameScene.Run("press Grab", "frames 2", "release Grab");
		Assert.Equal("Pressed", GameScene.State(fsm));
		Assert.True(action.storeResult.Value);
	}

	// ---- J20 ----

	// J20: Space on the demo helper reloads the level, as does GameController.Reset. FSM actions prepare a level
	// (finishing at once), find a component by name, show an object and its children while in their state, and
	// turn the found behaviour off; swapping to a level with no load stored throws, as LoadLevelShow documents.
	[Fact]
	public void J20_ReloadsAndGenericActionsOnScene()
	{
		GameScene.Start();
		var gc = GameController.Instance;
		gc.gameObject.AddComponent<Demo>();
		var marker = Obj("Marker");
		GameScene.Run("press key Space", "frames 2", "release key Space");
		Assert.True(marker == null);
		Assert.NotSame(gc, GameController.Instance);
		Assert.Equal("Main", Application.loadedLevelName);

		GameScene.Run("wait 3");
		marker = Obj("Marker");
		GameController.Instance.Reset();
		PlayerLoop.Frame();
		Assert.True(marker == null);
		GameScene.Run("wait 3");
		gc = GameController.Instance;
		Assert.True(gc.MainMenu.activeInHierarchy);

		var container = gc.MenuPause.container;
		var button = container.transform.GetChild(0).gameObject;
		button.SetActive(false);
		var found = new FsmObject { ObjectType = typeof(TutorialSprite) };
		var fsm = Fsm(true, "Prepare", "Find", "Show", "Off");
		fsm.AddAction<AsyncPrepareLevel>("Prepare").puzzleSetIndex = "1";
		var find = fsm.AddAction<FindGameObjectComponent>("Find");
		find.objectName = "TutorialSprite";
		find.storeComponent = found;
		var show = fsm.AddAction<ActivateGameObjectEsper>("Show");
		show.gameObject = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = container };
		show.resetOnExit = true;
		fsm.AddAction<SetComponentEnabled>("Off").behaviour = found;
		fsm.AddTransition("Prepare", "FINISHED", "Find");
		fsm.AddTransition("Find", "FINISHED", "Show");
		fsm.AddTransition("Show", "Done", "Off");
		PlayerLoop.Frame();

		Assert.Same(GameController.TutorialDisplay, found.Value);
		Assert.Equal("Show", GameScene.State(fsm));
		Assert.True(container.activeSelf && button.activeSelf);
		fsm.SendEvent("Done");
		Assert.False(container.activeSelf || button.activeSelf);
		Assert.False(GameController.TutorialDisplay.enabled);
		Assert.Throws<NullReferenceException>(() => new AsyncSwapToLevel().OnUpdate());
	}

	// Platform variants apply only off Oculus debug mode: behaviours on where enabled (winning over disabled),
	// off where disabled; an object listed in both is turned off.
	[Fact]
	public void PlatformVariants_EnabledWinsForBehaviours_DisabledWinsForObjects()
	{
		GameScene.Start();
		Func<RuntimePlatform[], RuntimePlatform[], bool, Behaviour> variant = (on, off, startEnabled) => {
			var target = Obj("Variant").AddComponent<Rotate>();
			target.enabled = startEnabled;
			var p = target.gameObject.AddComponent<PlatformSpecificBehaviours>();
			p.behaviours = new Behaviour[] { target };
			p.enabledOn = on;
			p.disabledOn = off;
			return target;
		};
		Func<RuntimePlatform[], RuntimePlatform[], GameObject> variantObject = (on, off) => {
			var p = Obj("VariantObject").AddComponent<PlatformSpecificGameObject>();
			p.enabledOn = on;
			p.disabledOn = off;
			return p.gameObject;
		};
		var android = new[] { RuntimePlatform.Android };
		var none = new RuntimePlatform[0];
		var debugKept = variant(none, new[] { RuntimePlatform.WindowsPlayer }, true);
		var debugObject = variantObject(none, new[] { RuntimePlatform.WindowsPlayer });
		PlayerLoop.Frame();
		Assert.True(debugKept.enabled && debugObject.activeSelf);

		GameController.Instance.debugUsePCOculus = false;
		Application.platform = RuntimePlatform.Android;
		var turnedOn = variant(android, none, false);
		var both = variant(android, android, false);
		var turnedOff = variant(none, android, true);
		var kept = variantObject(android, none);
		var bothObject = variantObject(android, android);
		PlayerLoop.Frame();
		Assert.True(turnedOn.enabled && both.enabled);
		Assert.False(turnedOff.enabled);
		Assert.True(kept.activeSelf);
		Assert.False(bothObject.activeSelf);
	}

	// Demo builds: every game type but the full game is a demo; IsDemo stores it and sends the matching event;
	// DisableForDemo hides its object on Awake in a demo only.
	[Fact]
	public void DemoBuilds_IsDemoAction_DisableForDemo()
	{
		GameScene.Start();
		foreach (GameController.GameType type in Enum.GetValues(typeof(GameController.GameType))) {
			GameController.Instance.gameType = type;
			bool demo = type != GameController.GameType.FULLGAME;
			var fsm = Fsm(false, "Check", "Demo", "Full");
			var action = fsm.AddAction<IsDemo>("Check");
			action.trueEvent = new FsmEvent("IsDemo");
			action.falseEvent = new FsmEvent("IsFull");
			fsm.AddTransition("Check", "IsDemo", "Demo");
			fsm.AddTransition("Check", "IsFull", "Full");
			var shop = Obj("StoreScreen");
			shop.AddComponent<DisableForDemo>();
			PlayerLoop.Frame();

			Assert.Equal(demo, action.store.Value);
			Assert.Equal(demo ? "Demo" : "Full", GameScene.State(fsm));
			Assert.Equal(!demo, shop.activeSelf);
		}
	}
}

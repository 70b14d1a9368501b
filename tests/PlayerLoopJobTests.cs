// J17 effect and sound pools, J23 the editor helper, and the rules of scene-free classes, run on the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[Collection(EngineStatics.Name)]
public class PlayerLoopJobTests : IDisposable
{
	public PlayerLoopJobTests()
	{
		PlayerLoop.deltaTime = 1f / 60f;
		GameScene.Stop();
	}

	// Every object the test made joined the scene, pooled copies and sounds too: an empty scene takes them away.
	public void Dispose()
	{
		PlayerLoop.deltaTime = 1f / 60f;
		GameScene.Stop();
	}

	static ParticleSystem FxPrefab(string name, float duration, bool loop)
	{
		var ps = PlayerLoop.CreatePrefab(name).AddComponent<ParticleSystem>();
		ps.duration = duration;
		ps.loop = loop;
		return ps;
	}

	static OneShotParticleSystemManager FxManager(params ParticleSystem[] prefabs)
	{
		OneShotParticleSystemManager m = null;
		PlayerLoop.Build(() => {
			m = new GameObject("FX").AddComponent<OneShotParticleSystemManager>();
			m.particleSystemPrefabs.AddRange(prefabs);
		});
		return m;
	}

	static GameObject Box(string name, Vector3 position, Vector3 size, bool body)
	{
		var go = new GameObject(name);
		go.transform.position = position;
		go.AddComponent<BoxCollider>().size = size;
		if (body) go.AddComponent<Rigidbody>();
		return go;
	}

	// J17: a named effect is played from its pool at a point, fresh and unparented.
	[Fact]
	public void ParticleManager_PlayAt_PlaysPooledCopyAtPoint()
	{
		var m = FxManager(FxPrefab("Spark", 1f, false));
		var ps = m.PlayAt("Spark", new Vector3(1f, 2f, 3f));

		Assert.True(ps.isPlaying);
		Assert.True(ps.gameObject.activeInHierarchy);
		Assert.NotNull(ps.GetComponent<ParticleSystemFromPool>());
		Assert.Null(ps.transform.parent);
		GameScene.Near(new Vector3(1f, 2f, 3f), ps.transform.position);
		Assert.Null(m.Get("NoSuchFX"));
	}

	// J17 (PlayMaker action): plays the named effect at the given transform's position.
	[Fact]
	public void PlayParticleFX_PlaysEffectAtTransform()
	{
		FxManager(FxPrefab("Splash", 1f, false));
		var at = new GameObject("Spot");
		at.transform.position = new Vector3(0f, 4f, -2f);

		new PlayParticleFX { particleType = "Splash", transform = at.transform }.OnEnter();

		var playing = Object.FindObjectsOfType<ParticleSystemFromPool>().Select(p => p.GetComponent<ParticleSystem>()).Where(p => p.isPlaying).ToList();
		Assert.Single(playing);
		GameScene.Near(at.transform.position, playing[0].transform.position);
	}

	// A one-shot copy goes back to its pool after its duration; a looping one only counts down once stopped.
	[Fact]
	public void PooledSystem_DeactivatesAfterDuration_LoopingOnlyOnceStopped()
	{
		var m = FxManager(FxPrefab("Puff", 0.5f, false), FxPrefab("Smoke", 0.5f, true));
		var puff = m.PlayAt("Puff", Vector3.zero);
		var smoke = m.PlayAt("Smoke", Vector3.zero);

		PlayerLoop.Frames(20);
		Assert.True(puff.gameObject.activeSelf);
		PlayerLoop.Frames(20);
		Assert.False(puff.gameObject.activeSelf);
		Assert.True(smoke.gameObject.activeSelf);

		smoke.Stop(true);
		PlayerLoop.Frames(40);
		Assert.False(smoke.gameObject.activeSelf);
	}

	// A free copy is handed out before growing; at maxSize the copy handed out longest ago is taken back.
	[Fact]
	public void Pool_ReusesFreeCopy_GrowsToMaxSize_ThenTakesOldest()
	{
		ParticleSystemPool pool = null;
		PlayerLoop.Build(() => {
			pool = new GameObject("Pool").AddComponent<ParticleSystemPool>();
			pool.sourcePrefab = FxPrefab("Rain", 100f, true);
			pool.initialSize = 1;
			pool.maxSize = 2;
		});
		pool.Init();

		var a = pool.Get();
		var b = pool.Get();
		Assert.NotSame(a, b);
		b.gameObject.SetActive(false);
		Assert.Same(b, pool.Get());

		Assert.Same(a, pool.Get());
		Assert.Same(b, pool.Get());
		Assert.True(a.gameObject.activeSelf && b.gameObject.activeSelf);
	}

	// J17: focus shows the highlight sized to the collider; selection replaces it with the pulse, and the
	// highlight comes back when the selection ends.
	[Fact]
	public void Highlighter_SelectionOverridesHighlight_ThenHighlightReturns()
	{
		FxManager(FxPrefab("FX_TK_Highlight", 1f, true), FxPrefab("FX_TK_Pulse", 1f, true));
		Highlighter h = null;
		PlayerLoop.Build(() => {
			var cube = Box("Cube", new Vector3(3f, 0f, 0f), Vector3.one, false);
			cube.transform.localScale = new Vector3(2f, 2f, 2f);
			h = cube.AddComponent<Highlighter>();
		});
		Func<string, ParticleSystem> effect = name => h.GetComponentsInChildren<ParticleSystem>().SingleOrDefault(p => p.isPlaying && p.name.StartsWith(name));
		float diagonal = Mathf.Sqrt(12f);

		h.highlighted = true;
		var highlight = effect("FX_TK_Highlight");
		Assert.NotNull(highlight);
		GameScene.Near(Vector3.one * (diagonal * 0.5f), highlight.transform.lossyScale);

		h.selected = true;
		Assert.False(highlight.isPlaying);
		var pulse = effect("FX_TK_Pulse");
		Assert.NotNull(pulse);
		Assert.Equal(diagonal, pulse.startSize, 4);

		h.selected = false;
		Assert.False(pulse.isPlaying);
		Assert.Equal(4f, pulse.playbackSpeed);
		Assert.NotNull(effect("FX_TK_Highlight"));
	}

	// J17: live particles are moved onto the unit sphere with their velocity along the move.
	[Fact]
	public void TKParticleFX_MovesParticlesOntoUnitSphere()
	{
		ParticleSystem ps = null;
		PlayerLoop.Build(() => {
			var go = new GameObject("Orb");
			ps = go.AddComponent<ParticleSystem>();
			go.AddComponent<TKParticleFX>();
		});
		ps.SetParticles(new[] {
			new ParticleSystem.Particle { position = new Vector3(3f, 0f, 0f) },
			new ParticleSystem.Particle { position = new Vector3(0f, 1f, 0f), velocity = Vector3.one },
		}, 2);

		PlayerLoop.Frame();

		var got = new ParticleSystem.Particle[4];
		Assert.Equal(2, ps.GetParticles(got));
		GameScene.Near(new Vector3(1f, 0f, 0f), got[0].position);
		GameScene.Near(new Vector3(1f, 0f, 0f), got[0].velocity);
		GameScene.Near(new Vector3(0f, 1f, 0f), got[1].position);
		GameScene.Near(Vector3.zero, got[1].velocity);
	}

	static OneShotAudioManager AudioManager(AudioClip named, AudioClip impact)
	{
		OneShotAudioManager m = null;
		PlayerLoop.Build(() => {
			m = new GameObject("Audio").AddComponent<OneShotAudioManager>();
			if (named != null) m.namedClips.Add(named);
			m.impactClip = impact;
		});
		return m;
	}

	// J17: a named sound plays at a point on a source of its own, which is reused once the sound has finished.
	[Fact]
	public void AudioManager_PlaysNamedSoundAtPoint_ReusesSourceOnceFinished()
	{
		var m = AudioManager(AudioClip.Create("Ding", 22050, 1, 44100, false), null);

		var first = m.PlayAt("Ding", new Vector3(0f, 0f, 5f), false, 0.7f, 1f);
		Assert.True(first.isPlaying);
		Assert.Equal("Ding", first.clip.name);
		Assert.Equal(0.7f, first.volume);
		Assert.Equal(1f, first.spatialBlend);
		GameScene.Near(new Vector3(0f, 0f, 5f), first.transform.position);
		var second = m.PlayAt("Ding", Vector3.zero, false, 1f, 1f);
		Assert.NotSame(first, second);
		Assert.Null(m.PlayAt("Missing", Vector3.zero, false, 1f, 1f));

		PlayerLoop.Frames(40);
		Assert.False(first.isPlaying);
		Assert.Same(first, m.PlayAt("Ding", Vector3.zero, false, 1f, 1f));
	}

	// J17: a sound played on a transform is attached to it at the offset, so it moves with it.
	[Fact]
	public void AudioManager_PlayOn_FollowsTarget()
	{
		var clip = AudioClip.Create("Hum", 44100, 1, 44100, false);
		var m = AudioManager(null, null);
		var target = new GameObject("Door");
		target.transform.position = new Vector3(2f, 0f, 0f);

		var source = m.PlayOn(clip, target.transform, Vector3.up, true, 0.5f);
		target.transform.position = new Vector3(-2f, 0f, 0f);

		Assert.Same(target.transform, source.transform.parent);
		GameScene.Near(new Vector3(-2f, 1f, 0f), source.transform.position);
		Assert.True(source.loop);
		Assert.Null(m.PlayOn(null, target.transform, Vector3.zero, false, 1f));
	}

	// J17 (PhysicsAudio): impacts play the impact sound, louder for faster hits; slower than the minimum is silent.
	[Fact]
	public void PhysicsAudio_ImpactVolumeFollowsSpeed_SlowHitsSilent()
	{
		var m = AudioManager(null, AudioClip.Create("Thud", 44100, 1, 44100, false));
		Rigidbody fast = null, slow = null;
		PlayerLoop.Build(() => {
			Box("Floor", Vector3.zero, new Vector3(20f, 1f, 20f), false).isStatic = true;
			fast = Box("Fast", new Vector3(-3f, 1.05f, 0f), Vector3.one, true).GetComponent<Rigidbody>();
			slow = Box("Slow", new Vector3(3f, 1.005f, 0f), Vector3.one, true).GetComponent<Rigidbody>();
			foreach (var rb in new[] { fast, slow }) {
				rb.useGravity = false;
				rb.gameObject.AddComponent<OneShotAudioManager.PhysicsAudio>();
			}
		});
		fast.velocity = new Vector3(0f, -5.5f, 0f);
		slow.velocity = new Vector3(0f, -0.5f, 0f);

		PlayerLoop.Frames(3);

		var sounds = m.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).ToList();
		Assert.Single(sounds);
		Assert.Equal("Thud", sounds[0].clip.name);
		Assert.Equal(0.5f, sounds[0].volume, 2);
		Assert.True(sounds[0].transform.position.x < 0f);
	}

	// J23: renames every descendant with a numbered suffix, a level per frame, then back to the true names.
	[Fact]
	public void PTAExtraTool_RenamesDownHierarchy_AndBack()
	{
		GameObject root = null, arm = null, leg = null, hand = null;
		PlayerLoop.Build(() => {
			root = new GameObject("Ragdoll");
			arm = new GameObject("Arm");
			leg = new GameObject("Leg");
			hand = new GameObject("Hand");
			arm.transform.parent = root.transform;
			leg.transform.parent = root.transform;
			hand.transform.parent = arm.transform;
			root.AddComponent<PTAExtraTool>().ChangeNames = true;
		});

		PlayerLoop.Frames(3);
		Assert.Equal("Ragdoll", root.name);
		foreach (var go in new[] { arm, leg, hand }) {
			Assert.Matches(@"^\w+\(\d+(\.\d+)?\)$", go.name);
			Assert.Equal(go.name.Substring(0, go.name.IndexOf('(')), go.GetComponent<TrueName>().a);
		}
		Assert.Empty(root.GetComponentsInChildren<PTAExtraTool>(true));

		root.AddComponent<PTAExtraTool>().ChangeBack = true;
		PlayerLoop.Frames(3);
		Assert.Equal(new[] { "Arm", "Leg", "Hand" }, new[] { arm.name, leg.name, hand.name });
		Assert.Empty(root.GetComponentsInChildren<PTAExtraTool>(true));
	}

	// A tool with neither flag removes itself at Start and leaves the names alone.
	[Fact]
	public void PTAExtraTool_WithoutFlags_RemovesItself()
	{
		GameObject root = null;
		PlayerLoop.Build(() => {
			root = new GameObject("Ragdoll");
			new GameObject("Arm").transform.parent = root.transform;
			root.AddComponent<PTAExtraTool>();
		});
		PlayerLoop.Frames(2);
		Assert.Null(root.GetComponent<PTAExtraTool>());
		Assert.Equal("Arm", root.transform.GetChild(0).name);
		Assert.Null(root.transform.GetChild(0).GetComponent<TrueName>());
	}

	// Points are welded down to voxelsLimit (not when the limit is below 2), in local space; volume is mass / density.
	[Fact]
	public void BuoyancyPoints_WeldsToLimit_InLocalSpace_VolumeFromMass()
	{
		Func<int, int, BuoyancyPoints> make = (slices, limit) => {
			BuoyancyPoints bp = null;
			PlayerLoop.Build(() => {
				var go = Box("Float", new Vector3(5f, 2f, 0f), Vector3.one, true);
				go.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
				go.transform.localScale = new Vector3(2f, 1f, 1f);
				go.GetComponent<Rigidbody>().mass = 50f;
				go.GetComponent<Rigidbody>().isKinematic = true;
				bp = go.AddComponent<BuoyancyPoints>();
				bp.slicesPerAxis = slices;
				bp.voxelsLimit = limit;
			});
			return bp;
		};
		var welded = make(3, 16);
		var unwelded = make(2, 16);
		var unlimited = make(3, 1);
		PlayerLoop.Frame();

		Assert.Equal(16, welded.PointNum);
		Assert.Equal(8, unwelded.PointNum);
		Assert.Equal(27, unlimited.PointNum);
		Assert.All(welded.Points, p => Assert.True(Mathf.Abs(p.x) < 0.5f && Mathf.Abs(p.y) < 0.5f && Mathf.Abs(p.z) < 0.5f, p.ToString()));
		Assert.Equal(1f / 6f, welded.PointsHalfHeight, 4);
		Assert.Equal(0.1f, welded.Volume, 4);
		GameScene.Near(new Vector3(5f, 2f, 0f), welded.transform.position);
		Assert.Equal(30f, welded.transform.rotation.eulerAngles.y, 2);
	}

	// Down and Up last one poll, on the press and release edges.
	[Fact]
	public void OVRPoller_ReportsPressAndReleaseEdgesForOnePoll()
	{
		var poller = new OVRPoller();
		var pad = PlayerController.InputType.GamePad;
		Action<bool, bool, bool> step = (held, down, up) => {
			PlayerLoop.Frame();
			poller.Update();
			Assert.Equal(new[] { held, down, up },
				new[] { poller.Get(pad, InputRequest.primary), poller.GetDown(pad, InputRequest.primary), poller.GetUp(pad, InputRequest.primary) });
		};
		try {
			Input.SetButton("Android:Joy 1:Button A", true);
			step(true, true, false);
			Assert.True(poller.HasAnyInput(pad));
			step(true, false, false);
			Input.SetButton("Android:Joy 1:Button A", false);
			step(false, false, true);
			step(false, false, false);
		} finally {
			Input.SetButton("Android:Joy 1:Button A", false);
		}
	}

	// The Gear VR pose comes from the right remote when both are connected, and is kept when none is.
	[Fact]
	public void OVRPoller_GearPose_PrefersRightRemote_KeptWhenNoneConnected()
	{
		var gear = PlayerController.InputType.GearVRController;
		var L = OVRInput.Controller.LTrackedRemote;
		var R = OVRInput.Controller.RTrackedRemote;
		var poller = new OVRPoller();
		try {
			OVRInput.SetLocalControllerPose(L, new Vector3(-1f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f));
			OVRInput.SetLocalControllerPose(R, new Vector3(1f, 0f, 0f), Quaternion.Euler(0f, 0f, 45f));
			OVRInput.SetControllerConnected(L, true);
			poller.Update();
			GameScene.Near(new Vector3(-1f, 0f, 0f), poller.GetPosition(gear, InputRequest.position));
			OVRInput.SetControllerConnected(R, true);
			poller.Update();
			GameScene.Near(new Vector3(1f, 0f, 0f), poller.GetPosition(gear, InputRequest.position));
			Assert.Equal(45f, poller.GetRotation(gear, InputRequest.rotation).eulerAngles.z, 2);

			OVRInput.SetControllerConnected(L, false);
			OVRInput.SetControllerConnected(R, false);
			OVRInput.SetLocalControllerPose(R, Vector3.zero, Quaternion.identity);
			poller.Update();
			GameScene.Near(new Vector3(1f, 0f, 0f), poller.GetPosition(gear, InputRequest.position));
		} finally {
			OVRInput.SetControllerConnected(L, false);
			OVRInput.SetControllerConnected(R, false);
			OVRInput.SetLocalControllerPose(L, Vector3.zero, Quaternion.identity);
			OVRInput.SetLocalControllerPose(R, Vector3.zero, Quaternion.identity);
		}
	}

	// Empty joystick slots do not count; changes are checked once a second and raise events and the warning.
	[Fact]
	public void ControllerDisconnect_CountsOnlyNamedSlots_ChecksOncePerSecond()
	{
		ControllerDisconnectHandler handler = null;
		MeshRenderer warning = null;
		int connects = 0, disconnects = 0;
		try {
			Input.SetJoystickNames("Pad");
			PlayerLoop.Build(() => {
				var message = new GameObject("Warning");
				warning = message.AddComponent<MeshRenderer>();
				warning.enabled = false;
				handler = new GameObject("Disconnect").AddComponent<ControllerDisconnectHandler>();
				handler.warningMessage = message;
			});
			handler.OnEventControllerConnect = () => connects++;
			handler.OnEventControllerDisconnect = () => disconnects++;

			Input.SetJoystickNames("", "");
			PlayerLoop.Frame();
			Assert.Equal(1, disconnects);
			Assert.True(warning.enabled);

			Input.SetJoystickNames("", "Pad");
			PlayerLoop.Frames(30);
			Assert.Equal(0, connects);
			PlayerLoop.Frames(40);
			Assert.Equal(1, connects);
			Assert.False(warning.enabled);
		} finally {
			Input.SetJoystickNames();
		}
	}

	// Frames advance at frameRate and catch up after a long frame, wrapping to the first texture.
	[Fact]
	public void Caustics_CatchUpAfterLongFrame_AndWrap()
	{
		var frames = new Texture[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
		var original = new Material((Shader)null);
		MeshRenderer panel = null;
		CausticsController caustics = null;
		PlayerLoop.Build(() => {
			panel = new GameObject("Panel").AddComponent<MeshRenderer>();
			panel.sharedMaterial = original;
			caustics = new GameObject("Caustics").AddComponent<CausticsController>();
			caustics.causticPanels = new Renderer[] { panel, null };
			caustics.causticFrames = frames;
			caustics.frameRate = 20f;
			caustics.causticPlane = CausticsController.CausticPlane.XZ;
		});

		PlayerLoop.deltaTime = 0.12f;
		PlayerLoop.Frame();
		var mat = panel.sharedMaterial;
		Assert.NotSame(original, mat);
		Assert.Same(frames[2], mat.mainTexture);
		Assert.True(mat.IsKeywordEnabled("XZ"));

		caustics.causticPlane = CausticsController.CausticPlane.YZ;
		PlayerLoop.deltaTime = 0.04f;
		PlayerLoop.Frame();
		Assert.Same(frames[0], mat.mainTexture);
		Assert.True(mat.IsKeywordEnabled("YZ") && !mat.IsKeywordEnabled("XZ"));
	}

	// A kinematic body under a crate counts as a static contact, with its normal; leaving drops it.
	[Fact]
	public void CollisionState_StaticContacts_CountedUntilExit()
	{
		CollisionState state = null;
		PlayerLoop.Build(() => {
			Box("Ledge", Vector3.zero, new Vector3(4f, 1f, 4f), true).GetComponent<Rigidbody>().isKinematic = true;
			state = Box("Crate", new Vector3(0f, 1.1f, 0f), Vector3.one, true).AddComponent<CollisionState>();
		});

		PlayerLoop.Frames(30);
		Assert.True(state.IsCollidingWithStatic);
		Assert.True(state.IsColliding);
		GameScene.Near(Vector3.up, state.CollisionNormals.Single());

		state.GetComponent<Rigidbody>().isKinematic = true;
		state.transform.position = new Vector3(0f, 5f, 0f);
		PlayerLoop.Frames(3);
		Assert.False(state.IsCollidingWithStatic);
		Assert.False(state.IsColliding);
		Assert.Empty(state.CollisionNormals);
	}

	// Only a resting object that cannot be lifted counts as heavy on top.
	[Fact]
	public void CollisionState_HeavyOnTop_OnlyForUnliftableObjects()
	{
		CollisionState under = null, underLight = null;
		PlayerLoop.Build(() => {
			under = Box("Shelf", Vector3.zero, new Vector3(2f, 1f, 2f), true).AddComponent<CollisionState>();
			underLight = Box("Shelf2", new Vector3(5f, 0f, 0f), new Vector3(2f, 1f, 2f), true).AddComponent<CollisionState>();
			under.GetComponent<Rigidbody>().isKinematic = underLight.GetComponent<Rigidbody>().isKinematic = true;
			Box("Anvil", new Vector3(0f, 1.1f, 0f), Vector3.one, true).AddComponent<TKInterativeObject>().canBeLifted = false;
			Box("Feather", new Vector3(5f, 1.1f, 0f), Vector3.one, true).AddComponent<TKInterativeObject>();
		});

		PlayerLoop.Frames(30);
		Assert.True(under.IsColliding && underLight.IsColliding);
		Assert.False(under.IsCollidingWithStatic);
		Assert.True(under.IsHeavyObjectOnTop);
		Assert.False(underLight.IsHeavyObjectOnTop);
	}
}

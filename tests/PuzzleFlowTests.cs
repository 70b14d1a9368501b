// J3 puzzles in order, J8 the VO queue, J9 level animations, J14 pause, J15 credits, through the example's scene; then their rules.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using ANType = LevelController.ANType;
using VOType = LevelController.VOType;

[Collection(EngineStatics.Name)]
public class PuzzleFlowTests : IDisposable
{
	public void Dispose() { GameScene.Stop(); }

	static GameController GC { get { return GameController.Instance; } }

	static PlayMakerFSM Fsm(string name) { return GameObject.Find(name).GetComponent<PlayMakerFSM>(); }



	static void PressPause() { GameScene.Run("press key JoystickButton7", "frames 2", "release key JoystickButton7", "frames 2"); }

	// Main menu, then New Game: puzzle 1 starts (its 3 s intro VO about 1 s in).
	static void NewGame()
	{
		GameScene.Start();
		GameScene.Tap("-7.13 0");
		GameScene.Run("wait 1");
	}

	static void Until(Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++) PlayerLoop.Frame();
	}

	static IEnumerator After(Coroutine c, Action then)
	{
		yield return c;
		then();
	}

	// An FSM of the test's on the scene's PuzzleFSMs object: "Idle", then "Go" to the first state, FINISHED from each to the next.
	static PlayMakerFSM TestFsm(string name, params string[] chain)
	{
		var go = new GameObject(name);
		go.transform.parent = GameObject.Find("PuzzleFSMs").transform;
		var f = go.AddComponent<PlayMakerFSM>();
		f.AddState("Idle");
		foreach (var s in chain) f.AddState(s);
		f.AddTransition("Idle", "Go", chain[0]);
		for (int i = 0; i + 1 < chain.Length; i++) f.AddTransition(chain[i], "FINISHED", chain[i + 1]);
		return f;
	}

	static AnimationClip Clip(string name, float length, params AnimationEvent[] events)
	{
		return new AnimationClip { name = name, length = length, events = events };
	}

	static AnimationEvent Event(string function, float time, string s = "", int i = 0, Object o = null, float f = 0f)
	{
		return new AnimationEvent { functionName = function, time = time, stringParameter = s, intParameter = i, objectReferenceParameter = o, floatParameter = f };
	}

	// VO clip names start with a subtitle key the table holds.
	static AudioClip Vo(string suffix, float seconds)
	{
		return AudioClip.Create("VO_P1A_01_" + suffix, (int)(seconds * 44100), 1, 44100, false);
	}

	// Puzzle 2 jumped to, its switch and its slot done: chapter complete, then the credits.
	static void ToCredits()
	{
		NewGame();
		GC.PuzzleIndex = 1;
		var p2 = Fsm("P2_FSM");
		p2.SendEvent("SwitchOn");
		GC.LevelRoot.transform.Find("P2").GetComponent<ShapeTargetsComplete>().PuzzleComplete();
		Until(() => GameScene.State(p2) == "Credits", 12f);
		Assert.Equal("Credits", GameScene.State(p2));
	}

	// J3: New Game loads the level and starts puzzle 1; the cube in its slot completes it and saves progress; looking
	// ahead goes on to puzzle 2; a second run continues there; completing puzzle 2 shows chapter complete.
	[Fact]
	public void J3_PuzzlesInOrder_NewGameCompleteSaveLookAheadContinueChapterComplete()
	{
		var folder = GameScene.Start();
		var p1 = Fsm("P1_FSM");
		var lookAhead = GC.LevelRoot.transform.Find("P1/P1_LookAhead").gameObject;
		GameScene.Tap("-7.13 0");
		GameScene.Run("wait 1");
		Assert.True(GC.LevelRoot.activeSelf);
		Assert.False(GC.MenuRoom.activeSelf);
		Assert.Equal(0, GC.PuzzleIndex);
		Assert.Equal("Play", GameScene.State(p1));
		Assert.False(Fsm("P2_FSM").enabled);
		Assert.False(lookAhead.activeSelf);

		GameScene.CubeIntoSlot();
		Assert.Equal("Complete", GameScene.State(p1));
		Assert.Equal(1, GC.Attainment.CurrentPuzzleIndex);
		GameScene.Run("wait 2");
		Assert.Equal("Next", GameScene.State(p1));
		Assert.True(lookAhead.activeSelf);
		Assert.True(GC.LevelController.IsPuzzleInSequence);

		GameScene.Run("head 0 0", "frames 30");
		Assert.Equal(1, GC.PuzzleIndex);
		Assert.False(p1.enabled);
		Assert.Equal("Play", GameScene.State(Fsm("P2_FSM")));
		Assert.False(lookAhead.activeSelf);

		GameScene.Start(folder);
		GameScene.Tap("-14.04 0");
		GameScene.Run("wait 1");
		var p2 = Fsm("P2_FSM");
		Assert.Equal(1, GC.PuzzleIndex);
		Assert.Equal("Play", GameScene.State(p2));

		p2.SendEvent("SwitchOn");
		GC.LevelRoot.transform.Find("P2").GetComponent<ShapeTargetsComplete>().PuzzleComplete();
		Assert.Equal("Complete", GameScene.State(p2));
		Until(() => GameScene.State(p2) != "Complete", 6f);
		Assert.Equal("ChapterComplete", GameScene.State(p2));
		Assert.True(GC.SequenceChapterComplete.activeSelf);
	}

	// An index outside the puzzles only logs; the same index again restarts the puzzle.
	[Fact]
	public void PuzzleIndex_OutOfRangeIsIgnored_SameIndexRestarts()
	{
		NewGame();
		var p1 = Fsm("P1_FSM");
		var p2 = Fsm("P2_FSM");
		GC.PuzzleIndex = 1;
		p2.SendEvent("SwitchOn");
		Assert.Equal("Spawn", GameScene.State(p2));

		var log = GameScene.Captured(() => { GC.PuzzleIndex++; GC.PuzzleIndex = -1; });
		Assert.Equal(2, log.Split(new[] { "Attempting to index puzzle that does not exist!" }, StringSplitOptions.None).Length - 1);
		Assert.Equal(1, GC.PuzzleIndex);
		Assert.False(p1.enabled);
		Assert.Equal("Spawn", GameScene.State(p2));

		GC.PuzzleIndex = 1;
		Assert.Equal("Play", GameScene.State(p2));
	}

	// Actions for puzzles reached out of sequence act only then: after New Game, not once a transition led there.
	[Fact]
	public void OutOfSequence_ActivateAndInjectActOnlyWhenThePuzzleWasJumpedTo()
	{
		foreach (bool inSequence in new[] { true, false }) {
			NewGame();
			var lc = GC.LevelController;
			var before = lc.PuzzleMetaCurrent.completeListener;
			if (inSequence) lc.OnPuzzleTransitionNext();
			var marker = new GameObject("Marker");
			marker.SetActive(false);
			var p2 = GC.LevelRoot.transform.Find("P2");
			var cube = GC.LevelRoot.transform.Find("P1/P1_Cube").GetComponent<TKInterativeObject>();
			var f = TestFsm("TestJump", "Jump");
			f.AddAction<ActivateIfOutOfSequence>("Jump").target = marker;
			var inject = f.AddAction<InjectTKInteractiveIntoDetector>("Jump");
			inject.targetListener = p2.GetComponent<ShapeTargetsComplete>();
			inject.targetTKShapeDetector = p2.Find("P2_SphereSlot").GetComponent<TKShapeDetector>();
			inject.targetTKInteractiveObject = cube;
			inject.ActOnlyIfPuzzleWasJumpedTo = true;
			f.SendEvent("Go");
			Assert.Equal(!inSequence, marker.activeSelf);
			Assert.Same(inSequence ? before : inject.targetListener, lc.PuzzleMetaCurrent.completeListener);
			Assert.Equal(inSequence, cube.TKAllowed);
		}
	}

	// J8: the puzzle's intro VO plays with its subtitle, and its end sends ClipComplete to the level and VO FSMs.
	[Fact]
	public void J8_VoQueue_IntroPlaysWithSubtitle_ClipCompleteReachesLevelAndVoFsms()
	{
		GameScene.Start();
		var p1 = Fsm("P1_FSM");
		var vo = TestFsm("TestVOFSM", "Heard");
		vo.AddTransition("Idle", "ClipComplete", "Heard");
		p1.FsmVariables.GetFsmObject("VOFSM").Value = vo;
		p1.AddState("Heard");
		p1.AddTransition("Play", "ClipComplete", "Heard");
		GameScene.Tap("-7.13 0");
		GameScene.Run("wait 1");

		Assert.True(GC.VOSource.isPlaying);
		Assert.Equal("VO_P1A_01_Intro", GC.VOSource.clip.name);
		Func<string, string> squeeze = s => new string(s.Where(c => !char.IsWhiteSpace(c)).ToArray());
		var shown = squeeze(GC.SubtitleContainer.textMesh.text);
		Assert.NotEmpty(shown);
		Assert.StartsWith(shown, squeeze(GameController.localisationData.GetLocalisedText("vo_p1a_01")));

		GameScene.Run("wait 1.5");
		Assert.Equal("Play", GameScene.State(p1));
		Assert.Equal("Idle", GameScene.State(vo));
		GameScene.Run("wait 1");
		Assert.Equal("Heard", GameScene.State(p1));
		Assert.Equal("Heard", GameScene.State(vo));
	}

	// A don't-queue clip plays only into an empty layer and never reports; layers share one source, so another layer's
	// clip cuts the first off and the first counts as done when the source goes quiet.
	[Fact]
	public void Vo_DontQueueAndLayerSharing()
	{
		NewGame();
		GameScene.Run("wait 3");
		var lc = GC.LevelController;
		var src = GC.VOSource;
		int a = 0, b = 0, c = 0, d = 0;
		lc.VOQueueClip("Music", Vo("A", 1f), false, VOType.Sequence, 0f, () => a++);
		lc.VOQueueClip("Music", Vo("B", 1f), false, VOType.Sequence, 0f, () => b++, true);
		Assert.Equal("VO_P1A_01_A", src.clip.name);
		GameScene.Run("wait 2.5");
		Assert.Equal(1, a);
		Assert.Equal(0, b);
		Assert.False(src.isPlaying);

		lc.VOQueueClip("Music", Vo("C", 0.5f), false, VOType.Sequence, 0f, () => c++, true);
		Assert.True(src.isPlaying);
		Assert.Equal("VO_P1A_01_C", src.clip.name);
		GameScene.Run("wait 1");
		Assert.Equal(0, c);

		lc.VOQueueClip("Layer1", Vo("Long", 2f), false, VOType.Sequence, 0f, () => a++);
		GameScene.Run("wait 0.5");
		lc.VOQueueClip("Layer2", Vo("D", 1f), false, VOType.Sequence, 0f, () => d++);
		Assert.Equal("VO_P1A_01_D", src.clip.name);
		GameScene.Run("wait 1.2");
		Assert.Equal(2, a);
		Assert.Equal(1, d);
	}

	// Play-immediately drops the layer's queue; a loop repeats until stopped; a delayed clip plays once its delay is over.
	[Fact]
	public void Vo_PlayImmediatelyLoopAndDelay()
	{
		NewGame();
		GameScene.Run("wait 3");
		var lc = GC.LevelController;
		var src = GC.VOSource;
		int a = 0, b = 0, c = 0, d = 0, e = 0;
		lc.VOQueueClip("T", Vo("A", 1f), false, VOType.Sequence, 0f, () => a++);
		lc.VOQueueClip("T", Vo("B", 1f), false, VOType.Sequence, 0f, () => b++);
		lc.VOQueueClip("T", Vo("C", 1f), true, VOType.Sequence, 0f, () => c++);
		Assert.Equal("VO_P1A_01_C", src.clip.name);
		GameScene.Run("wait 1.5");
		Assert.Equal(new[] { 0, 0, 1 }, new[] { a, b, c });

		lc.VOQueueClip("T", Vo("Loop", 0.5f), false, VOType.Loop, 0f, () => e++);
		GameScene.Run("wait 1.2");
		Assert.True(src.isPlaying);
		Assert.Equal(0, e);
		lc.StopCurrentVOLoop();
		GameScene.Run("wait 0.6");
		Assert.False(src.isPlaying);
		Assert.Equal(1, e);

		lc.VOQueueClip("T", Vo("Late", 0.5f), false, VOType.Sequence, 1f, () => d++);
		GameScene.Run("wait 0.5");
		Assert.False(src.isPlaying);
		GameScene.Run("wait 0.7");
		Assert.True(src.isPlaying, "a delayed VO clip plays once its delay is over");
		Assert.Equal("VO_P1A_01_Late", src.clip.name);
		GameScene.Run("wait 0.6");
		Assert.Equal(1, d);
	}

	// WaitForVO holds its state while VO plays and sends its event on the first quiet frame; StopVOClip stops the VO.
	[Fact]
	public void WaitForVO_HoldsUntilTheVoStops()
	{
		NewGame();
		var waiter = TestFsm("TestWaiter", "Wait");
		waiter.AddAction<WaitForVO>("Wait").finishEvent = FsmEvent.GetFsmEvent("VO Done");
		waiter.AddState("Done");
		waiter.AddTransition("Wait", "VO Done", "Done");
		var stopper = TestFsm("TestStopper", "Stop");
		stopper.AddAction<StopVOClip>("Stop");
		waiter.SendEvent("Go");
		GameScene.Run("frames 10");
		Assert.Equal("Wait", GameScene.State(waiter));
		stopper.SendEvent("Go");
		Assert.False(GC.VOSource.isPlaying);
		GameScene.Run("frames 1");
		Assert.Equal("Done", GameScene.State(waiter));
	}

	// J9: the switch's tap queues its clip on the level root's track; the clip's event sends SwitchOn to the puzzle,
	// which spawns the sphere; completion frees the switch and removes the clip.
	[Fact]
	public void J9_LevelAnimation_SwitchClipEventDrivesThePuzzle()
	{
		NewGame();
		GC.PuzzleIndex = 1;
		var p2 = Fsm("P2_FSM");
		var sw = GameObject.Find("P2_Switch").GetComponent<EventSendAnimator>();
		var anim = GC.LevelRootAnimation;
		GameScene.Tap("7.13 -90");
		var state = anim["AN_P2_Switch"];
		Assert.True(state != null && state.enabled);
		Assert.Equal("P2_Switch".GetHashCode(), state.layer);
		Assert.Equal(1f, state.speed);
		Assert.False(sw.CanToggle);
		Assert.Equal("Play", GameScene.State(p2));

		GameScene.Run("wait 0.6");
		Assert.Equal("Spawn", GameScene.State(p2));
		Assert.Contains(Object.FindObjectsOfType<TKInterativeObject>(), t => t.name.StartsWith("P2_Sphere"));
		Assert.Null(anim["AN_P2_Switch"]);
		Assert.True(sw.CanToggle);
	}

	// Instant clips in a row are all posed at once; the state finishes after the frame. Without finishOnAnimComplete
	// the VO event goes out on entry only.
	[Fact]
	public void PlayLevelRootAnimation_InstantChainPosesAllInOneFrame()
	{
		NewGame();
		var f = TestFsm("TestPose", "Pose", "Posed");
		var first = f.AddAction<PlayLevelRootAnimation>("Pose");
		first.clipData = Clip("AN_Test_PoseA", 1f);
		first.track = "PoseA";
		first.animationType = ANType.Instant;
		var second = f.AddAction<PlayLevelRootAnimation>("Pose");
		second.clipData = Clip("AN_Test_PoseB", 1f);
		second.track = "PoseB";
		second.reverse = true;
		second.animationType = ANType.Instant;
		f.SendEvent("Go");
		var anim = GC.LevelRootAnimation;
		Assert.Equal(1f, anim["AN_Test_PoseA"].normalizedTime);
		Assert.Equal(0f, anim["AN_Test_PoseB"].normalizedTime);
		Assert.Equal("Pose", GameScene.State(f));
		GameScene.Run("frames 2");
		Assert.Equal("Posed", GameScene.State(f));

		var vo = TestFsm("TestVO", "Once");
		vo.AddState("Twice");
		vo.AddTransition("Idle", "Cue", "Once");
		vo.AddTransition("Once", "Cue", "Twice");
		GC.LevelFSM.FsmVariables.GetFsmObject("VOFSM").Value = vo;
		var g = TestFsm("TestCue", "Cue");
		var cue = g.AddAction<PlayLevelRootAnimation>("Cue");
		cue.clipData = Clip("AN_Test_Cue", 0.5f);
		cue.track = "Cue";
		cue.eventToVOFSM = "Cue";
		g.SendEvent("Go");
		Assert.Equal("Once", GameScene.State(vo));
		GameScene.Run("wait 1");
		Assert.Equal("Once", GameScene.State(vo));
	}

	// A Loop clip replays until a clip is queued behind it; a reversed clip runs from its end to its start.
	[Fact]
	public void ANQueue_LoopAndReverse()
	{
		NewGame();
		var lc = GC.LevelController;
		var anim = GC.LevelRootAnimation;
		int loops = 0, reversed = 0;
		lc.ANQueueClip("T", Clip("AN_Test_Loop", 0.5f), false, false, ANType.Loop, 0f, () => loops++);
		GameScene.Run("wait 1.2");
		Assert.True(anim.IsPlaying("AN_Test_Loop"));
		Assert.Equal(0, loops);

		lc.ANQueueClip("T", Clip("AN_Test_Rev", 0.5f), false, true, ANType.Sequence, 0f, () => reversed++);
		Assert.Null(anim["AN_Test_Rev"]);
		Until(() => loops > 0, 1f);
		Assert.Null(anim["AN_Test_Loop"]);
		var rev = anim["AN_Test_Rev"];
		Assert.True(rev.enabled);
		Assert.Equal(-1f, rev.speed);
		Assert.InRange(rev.normalizedTime, 0.9f, 1f);
		GameScene.Run("wait 0.6");
		Assert.Equal(1, reversed);
		Assert.Equal(1, loops);
	}

	// Play-immediately keeps only the playing clip ahead of the new one; a delayed clip plays once its delay is over.
	[Fact]
	public void ANQueue_PlayImmediatelyAndDelay()
	{
		NewGame();
		var lc = GC.LevelController;
		var anim = GC.LevelRootAnimation;
		int[] done = new int[5];
		Action<int, bool, float> queue = (i, now, delay) =>
			lc.ANQueueClip("Q", Clip("AN_Test_" + i, 0.5f), now, false, ANType.Sequence, delay, () => done[i]++);
		queue(0, false, 0f);
		queue(1, false, 0f);
		queue(2, false, 0f);
		queue(3, true, 0f);
		Assert.True(anim.IsPlaying("AN_Test_0"));
		GameScene.Run("wait 0.7");
		Assert.True(anim.IsPlaying("AN_Test_3"));
		GameScene.Run("wait 0.6");
		Assert.Equal(new[] { 1, 0, 0, 1, 0 }, done);
		Assert.Null(anim["AN_Test_1"]);

		queue(4, false, 1f);
		GameScene.Run("wait 0.5");
		Assert.Null(anim["AN_Test_4"]);
		GameScene.Run("wait 0.7");
		Assert.True(anim.IsPlaying("AN_Test_4"), "a delayed level clip plays once its delay is over");
		GameScene.Run("wait 0.6");
		Assert.Equal(1, done[4]);
	}

	// Animation events: a sound on a named child (forward-only plays, reverse-only does not), the tennis ball launcher
	// (the ball flies along the launch point's child offset and is gone 5 s later), and an object disabling itself.
	[Fact]
	public void AnimationEvents_SoundTennisBallAndDisable()
	{
		NewGame();
		var lc = GC.LevelController;
		var root = GC.LevelRoot.transform;
		var bawlz = root;
		foreach (var n in new[] { "Kinematics", "P6", "CAGroupP6E", "BAWLZ" }) {
			var go = new GameObject(n);
			go.transform.parent = bawlz;
			bawlz = go.transform;
		}
		var launcher = new GameObject("Launcher").transform;
		launcher.parent = root;
		launcher.position = new Vector3(0f, 3f, 0f);
		new GameObject("Aim").transform.parent = launcher;
		launcher.GetChild(0).localPosition = new Vector3(0f, 0.5f, 1f);
		var ball = PlayerLoop.CreatePrefab("TennisBall");
		ball.AddComponent<Rigidbody>().isKinematic = true;
		ball.AddComponent<TennisBall>();
		lc.tBall = ball;
		lc.tBallLaunchPosition = launcher;
		var forward = AudioClip.Create("SFX_Forward", 44100, 1, 44100, false);
		var backward = AudioClip.Create("SFX_Backward", 44100, 1, 44100, false);
		var flap = new GameObject("Flap");
		flap.transform.parent = root;
		flap.AddComponent<AnimationEventFuncs>();
		var flapAnim = flap.AddComponent<Animation>();
		flapAnim.AddClip(Clip("AN_Flap", 0.3f, Event("DisableGameObject", 0.2f)), "AN_Flap");
		flapAnim.Play("AN_Flap");

		lc.ANQueueClip("Events", Clip("AN_Test_Events", 0.5f, Event("PlaySoundOn", 0.1f, "P_ResetButton", 1, forward, 0.5f),
			Event("PlaySoundOn", 0.1f, "P_ResetButton", -1, backward), Event("FireBall", 0.2f)), false);
		Until(() => bawlz.childCount > 0, 1f);
		var launched = bawlz.GetChild(0).GetComponent<Rigidbody>();
		Assert.NotNull(launched.GetComponent<TennisBall>());
		Assert.False(launched.isKinematic);
		Assert.Equal(new Vector3(0f, 10f, 20f), launched.velocity);
		var sounds = root.Find("P_ResetButton").GetComponentsInChildren<AudioSource>();
		Assert.Contains(sounds, s => s.clip == forward && s.volume == 0.5f);
		Assert.DoesNotContain(sounds, s => s.clip == backward);
		Assert.False(flap.activeSelf);

		GameScene.Run("wait 4.5");
		Assert.Equal(1, bawlz.childCount);
		GameScene.Run("wait 1");
		Assert.Equal(0, bawlz.childCount);
	}

	// ShowPowerUpFX plays the blackout clip and the unlock effect at the origin; PlayAnimatorAnimation in reverse starts
	// at the end and finishes when it passes the start.
	[Fact]
	public void ShowPowerUpFXAndPlayAnimatorAnimation()
	{
		NewGame();
		var f = TestFsm("TestFX", "FX", "Door", "Done");
		f.AddAction<ShowPowerUpFX>("FX").animationName = "AN_Blackout";
		var door = f.AddAction<PlayAnimatorAnimation>("Door");
		var animator = new GameObject("Door").AddComponent<Animator>();
		door.animatorComponent = animator;
		door.layerToPlay = "Open";
		door.playForward = false;
		door.finishOnAnimComplete = true;
		f.SendEvent("Go");
		Assert.True(GC.BlackoutQuad.IsPlaying("AN_Blackout"));
		Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("FX_TK_PowerUnlock") && p.isPlaying && p.transform.position.magnitude < 1e-4f);
		Assert.Equal("Door", GameScene.State(f));
		Assert.Equal(-1f, animator.speed);
		Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Open"));
		Assert.Equal(1f, animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
		GameScene.Run("wait 0.5");
		Assert.Equal("Door", GameScene.State(f));
		GameScene.Run("wait 0.7");
		Assert.Equal("Done", GameScene.State(f));
	}

	// J14: the pause key fades out, freezes and detaches sounds, freezes level clips, hides the level and shows the pause
	// menu; Resume puts all back, and a pausable coroutine goes on only then.
	[Fact]
	public void J14_PauseAndResume()
	{
		NewGame();
		var src = GC.VOSource;
		var sounds = src.transform.parent;
		GC.LevelController.ANQueueClip("Long", Clip("AN_Test_Long", 5f), false);
		var clip = GC.LevelRootAnimation["AN_Test_Long"];
		var menu = GC.MenuPause.container;
		var tutorial = GC.GetComponentInChildren<TutorialSprite>(true).gameObject;
		var pausable = GC.gameObject.AddComponent<CoroutinePausable>();
		bool through = false;

		PressPause();
		Assert.True(GC.paused);
		Assert.False(GC.SubtitleContainer.gameObject.activeSelf);
		Assert.False(tutorial.activeSelf);
		pausable.StartCoroutine(After(pausable._sync(), () => through = true));
		GameScene.Run("wait 0.5");
		Assert.False(GC.LevelRoot.activeSelf);
		Assert.True(menu.activeSelf);
		Assert.Equal(0f, src.pitch);
		Assert.Null(src.transform.parent);
		Assert.Equal(0f, clip.speed);
		float voAt = src.time, clipAt = clip.time;
		GameScene.Run("wait 1");
		Assert.Equal(voAt, src.time);
		Assert.True(src.isPlaying);
		Assert.False(through);

		GameScene.Tap("0 0");
		GameScene.Run("wait 0.5");
		Assert.False(GC.paused);
		Assert.False(GC.PlayerController.pauseMenuShown);
		Assert.True(GC.LevelRoot.activeSelf);
		Assert.False(menu.activeSelf);
		Assert.True(GC.SubtitleContainer.gameObject.activeSelf);
		Assert.True(tutorial.activeSelf);
		Assert.Equal(1f, src.pitch);
		Assert.Same(sounds, src.transform.parent);
		Assert.Equal(1f, clip.speed);
		Assert.InRange(clip.time, clipAt, clipAt + 0.5f);
		Assert.True(through);

		// Paused in the menu room nothing is hidden, so resuming leaves the level hidden.
		GC.ShowRoomMenu();
		var log = GameScene.Captured(() => { GC.Pause(); GameScene.Run("wait 0.5"); GC.Resume(); GameScene.Run("wait 0.5"); });
		Assert.False(GC.LevelRoot.activeSelf);
		Assert.True(GC.SubtitleContainer.gameObject.activeSelf);
		Assert.DoesNotContain("[Exception]", log);
	}

	// J15: credits after the chapter: fade, level hidden, images in the current language cycling, names and titles
	// cycling; after the last name the game resets.
	[Fact]
	public void J15_Credits_RollInTheCurrentLanguageThenReset()
	{
		var lang = GameController.localisationData;
		var was = lang.GetCurrentLanguageCode();
		try {
			while (lang.GetCurrentLanguageCode() != "ZH") lang.NextLanguage();
			ToCredits();
			var gc = GC;
			var credits = gc.MenuCredits;
			Assert.False(GC.SequenceChapterComplete.activeSelf);
			Assert.False(gc.MenuTitleSequence.activeSelf);
			Assert.True(credits.gameObject.activeSelf);
			Assert.False(gc.PlayerController.pauseMenuEnabled);
			Func<string> image = () => credits.imageRenderer.material.GetTexture("_MainTex").name;
			GameScene.Run("wait 1.1");
			Assert.False(gc.LevelRoot.activeSelf);
			GameScene.Run("wait 2");
			Assert.Equal("Credits_ZH_1", image());
			GameScene.Run("wait 4.5");
			Assert.Equal("Ada Example", credits.nameMesh.text);
			Assert.Equal("Design", credits.titleMesh.text);
			GameScene.Run("wait 5");
			Assert.Equal("Ben Sample", credits.nameMesh.text);
			Assert.Equal("Code", credits.titleMesh.text);
			Assert.Equal("Credits_ZH_2", image());
			Until(() => GC != gc, 8f);
			Assert.NotSame(gc, GC);
			Assert.False(GC.LevelRoot.activeSelf);
		} finally {
			while (lang.GetCurrentLanguageCode() != was) lang.NextLanguage();
		}
	}

	// The pause button during the credits skips them (no pause menu): fade out, then the game reloads.
	[Fact]
	public void Credits_PauseButtonSkipsToAReload()
	{
		ToCredits();
		var gc = GC;
		GameScene.Run("wait 3");
		PressPause();
		Assert.False(gc.paused);
		Assert.False(gc.MenuPause.container.activeSelf);
		Assert.Same(gc, GC);
		GameScene.Run("wait 1.1");
		Assert.NotSame(gc, GC);
	}

	// Textures step on each animation event and wrap after the last.
	[Fact]
	public void ImageCreditSequence_StepsAndWraps()
	{
		GameScene.Start();
		var go = GC.MenuCredits.imageRenderer.gameObject;
		go.transform.parent.gameObject.SetActive(true);
		var seq = go.AddComponent<ImageCreditSequence>();
		seq.textures = new Texture[] { new Texture2D(1, 1) { name = "One" }, new Texture2D(1, 1) { name = "Two" } };
		var anim = go.AddComponent<Animation>();
		anim.AddClip(Clip("AN_Images", 1f, Event("UpdateCredits", 0.1f), Event("UpdateCredits", 0.4f), Event("UpdateCredits", 0.7f)), "AN_Images");
		anim.Play("AN_Images");
		Func<string> shown = () => go.GetComponent<Renderer>().materials[0].GetTexture("_MainTex").name;
		GameScene.Run("wait 0.2");
		Assert.Equal("One", shown());
		GameScene.Run("wait 0.3");
		Assert.Equal("Two", shown());
		GameScene.Run("wait 0.3");
		Assert.Equal("One", shown());
	}

	// The action's fade to black sends "Fade Complete" (never FINISHED), then the screen clears over the fade-in time.
	[Fact]
	public void CameraFadeFXAction_SendsFadeComplete()
	{
		GameScene.Start();
		var f = TestFsm("TestFade", "Fade", "Wrong");
		var fade = f.AddAction<CameraFadeFXAction>("Fade");
		fade.time = 0.5f;
		fade.useTimeFadeIn = true;
		fade.timeFadeIn = 1f;
		f.AddState("Dark");
		f.AddTransition("Fade", "Fade Complete", "Dark");
		var sheet = GC.CameraFader.GetComponent<Renderer>();
		f.SendEvent("Go");
		GameScene.Run("wait 0.3");
		Assert.Equal("Fade", GameScene.State(f));
		Assert.InRange(sheet.material.color.a, 0.2f, 0.95f);
		GameScene.Run("wait 0.3");
		Assert.Equal("Dark", GameScene.State(f));
		GameScene.Run("wait 0.5");
		Assert.True(sheet.enabled);
		GameScene.Run("wait 0.6");
		Assert.False(sheet.enabled);
	}
}

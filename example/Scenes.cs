/*
 * Builds the example's scenes in code. Register maps Startup to a lone StartupSample whose
 * sceneToLoad is Main, and maps Main to BuildMain. BuildMain makes shared prefabs first, then the
 * globals and head, the menus, the level and its two puzzles. It wires them together through
 * component fields and PlayMaker FSMs that small helpers such as Obj, Button, Dispatcher, Call and
 * Activate assemble. Several links are made by name: GameObject.Find, transform.Find, reflected
 * field names and CallMethod method names. Renaming an object or member, or moving a step ahead of
 * what it looks up, breaks the scene quietly.
 */
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.SceneManagement;

// The two scenes of the example, built in code as the editor would have saved them. The head is
// P_GlobalControllers/CameraController at (0, 1.7, 0) looking along +Z.
public static class Scenes
{
	public static void Register()
	{
		SceneRegistry.Register("Startup", () => new GameObject("StartupSample").AddComponent<StartupSample>().sceneToLoad = "Main");
		SceneRegistry.Register("Main", BuildMain);
	}

	/// <summary>
	/// Some steps depend on earlier ones: PuzzleFSMs must exist before PuzzleFsm searches for it,
	/// and the reset button's lights before transform.Find. The title FSM's states are added only
	/// at the end, after every button that dispatches to it has been made.
	/// </summary>
	static void BuildMain()
	{
		// Assets
		var fx = new[] { "FX_TK_Highlight", "FX_TK_Pulse", "FX_Reset", "FX_TK_PowerUnlock", "FX_TK_ShockWave" }.Select(n => {
			var ps = PlayerLoop.CreatePrefab(n).AddComponent<ParticleSystem>();
			// Only the highlight and pulse effects loop; the other three run once over their
			// one-second duration. The list goes to OneShotParticleSystemManager near the end of
			// the method.
			ps.loop = n == "FX_TK_Highlight" || n == "FX_TK_Pulse";
			ps.duration = 1f;
			return ps;
		}).ToList();
		// The sphere prefab becomes the P2 spawner's spawnObject.
		var sphere = TKObject(PlayerLoop.CreatePrefab("P2_Sphere"), TKInterativeObject.ShapeType.Sphere);
		// The card is the chapter select's prefabPuzzleSelectContainer. Its title sits on the
		// event receiver layer so that the gaze can select it.
		var card = PlayerLoop.CreatePrefab("P_PuzzleSelectCard");
		Obj("Image", card.transform, new Vector3(0f, 1f, 0.05f), typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = Mat(Color.white);
		var cardTitle = Text("Title", card.transform, Vector3.zero);
		cardTitle.gameObject.layer = LayerMask.NameToLayer("LayerEventReceiver");
		cardTitle.gameObject.AddComponent<EventReceiverInput>().highlightOnFocus = false;

		// Game controller, globals, head
		var gameController = Obj("GameController", null, Vector3.zero).AddComponent<GameController>();
		Obj("TutorialSprite", gameController.transform, new Vector3(0f, 1.2f, 3f), typeof(SpriteRenderer), typeof(TutorialSprite));

		var globals = Obj("P_GlobalControllers", null, Vector3.zero);
		var titleFsm = globals.AddComponent<PlayMakerFSM>();
		// The title FSM starts disabled and is handed to GlobalControllers as titleSequence.
		titleFsm.enabled = false;
		globals.AddComponent<GlobalControllers>().titleSequence = titleFsm;
		// This is a second PlayMakerFSM on the same object. The subtitles toggle reaches it
		// through dispatchTo, not by a component lookup.
		var subtitlesFsm = globals.AddComponent<PlayMakerFSM>();
		var head = Obj("CameraController", globals.transform, new Vector3(0f, 1.7f, 0f), typeof(CameraController));
		var blackout = head.AddComponent<Animation>();
		// The clip is registered under its own name so it can be played by name. The same
		// Animation is listed in animationsToPause.
		blackout.AddClip(Clip("AN_Blackout", 0.5f), "AN_Blackout");
		Obj("Speaker", Obj("Sounds", globals.transform, Vector3.zero).transform, Vector3.zero, typeof(AudioSource));

		// PlayerController sits at zero offset under the head, so its transform.parent is the head
		// that Commands.Head rotates.
		var player = Obj("PlayerController", head.transform, Vector3.zero).AddComponent<PlayerController>();
		Obj("P_Crosshair", head.transform, Vector3.forward, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = Mat(Color.white);
		// remotePointer is a private field, so it is set by reflection.
		SetField(player, "remotePointer", Obj("RemotePointer", head.transform, Vector3.zero).AddComponent<LineRenderer>());

		var subtitles = Text("SubtitleContainer", head.transform, new Vector3(0f, -0.6f, 3f)).gameObject.AddComponent<Subtitles>();
		subtitles.textMesh = subtitles.GetComponent<TextMesh>();
		subtitles.fadeTime = 0.25f;
		var fade = Obj("CameraFadeFX", head.transform, new Vector3(0f, 0f, 0.2f), typeof(MeshRenderer));
		// The fade starts as opaque black (alpha 1), which Commands.Show prints as fade: 1.00
		// while the renderer is enabled.
		fade.GetComponent<MeshRenderer>().material = Mat(new Color(0f, 0f, 0f, 1f));
		fade.AddComponent<CameraFadeFX>();

		// Titles, menus and credits
		var menus = Obj("TitlesCreditsMenus", null, Vector3.zero);
		var titleSequence = Obj("TitleSequence", menus.transform, Vector3.zero);

		var mainMenu = Obj("MainMenu", titleSequence.transform, new Vector3(0f, 1.7f, 4f));
		// The main menu starts inactive. The title FSM's Menu state activates it.
		mainMenu.SetActive(false);
		var menuMain = mainMenu.AddComponent<MenuMain>();
		// Continue sends OnContinue to the title FSM, which moves from Menu to Continue and there
		// calls GameController.OnGameContinue.
		menuMain.buttonResume = Dispatcher("Continue", mainMenu, new Vector3(0f, 1f, 0f), "menu_continue", "OnContinue", titleFsm);
		// NewGame sends no event of its own and carries MenuButtonNewGame. From Menu, OnNewGame
		// leads to NewGame and OnNewGameWarning leads to Warning.
		menuMain.buttonNewGame = Dispatcher("NewGame", mainMenu, new Vector3(0f, 0.5f, 0f), "menu_newgame", null, titleFsm);
		menuMain.buttonNewGame.gameObject.AddComponent<MenuButtonNewGame>();
		menuMain.buttonPuzzleSelect = Dispatcher("PuzzleSelect", mainMenu, Vector3.zero, "menu_puzzleselect", "OnPuzzleSelect", titleFsm);
		menuMain.buttonToggleLanguage = Button<MenuButtonLanguageToggle>("Language", mainMenu, new Vector3(0f, -0.5f, 0f));
		var subtitlesToggle = Button<MenuButtonToggle>("Subtitles", mainMenu, new Vector3(0f, -1f, 0f));
		// The toggle has two label keys, one for on and one for off. Each click sends
		// OnToggleSubtitles to the subtitles FSM, which flips between its On and Off states.
		subtitlesToggle.toggleTextLookups = new[] { "menu_subtitles_on", "menu_subtitles_off" };
		subtitlesToggle.eventToDispatch = "OnToggleSubtitles";
		subtitlesToggle.dispatchTo = subtitlesFsm;

		var warning = Obj("NewGameWarning", titleSequence.transform, new Vector3(0f, 1.7f, 4f));
		warning.SetActive(false);
		Label("Text", warning.transform, new Vector3(0f, 0.8f, 0f), "menu_newgame_warning");
		// Yes leads from Warning to NewGame; No returns to Menu.
		Dispatcher("Yes", warning, new Vector3(-1f, 0f, 0f), "menu_yes", "OnNewGame", titleFsm);
		Dispatcher("No", warning, new Vector3(1f, 0f, 0f), "menu_no", "OnCancel", titleFsm);

		var chapters = Obj("ChapterSelect", titleSequence.transform, new Vector3(0f, 2.2f, 4f));
		chapters.SetActive(false);
		var chapterSelect = chapters.AddComponent<MenuContainerChapterSelect>();
		chapterSelect.prefabPuzzleSelectContainer = card;
		chapterSelect.fsmLevelControl = titleFsm;
		// The arrows have no label key, event or target, and show "<" and ">" as plain text.
		chapterSelect.buttonLeft = Dispatcher("Left", chapters, new Vector3(-1.2f, -1f, 0f), null, null, null);
		chapterSelect.buttonRight = Dispatcher("Right", chapters, new Vector3(1.2f, -1f, 0f), null, null, null);
		chapterSelect.buttonLeft.textMesh.text = "<";
		chapterSelect.buttonRight.textMesh.text = ">";
		// The chained assignment gives both arrows the same 0.6 by 0.3 collider in place of the 2
		// by 0.4 box that Button sets.
		chapterSelect.buttonLeft.GetComponent<BoxCollider>().size = chapterSelect.buttonRight.GetComponent<BoxCollider>().size = new Vector3(0.6f, 0.3f, 0.1f);
		// Back returns from ChapterSelect to Menu. The "Puzzle Set Selected" event leads on to
		// PuzzleSet.
		Dispatcher("Back", chapters, new Vector3(0f, -1.5f, 0f), "menu_back", "OnBack", titleFsm);

		var credits = Obj("Credits", menus.transform, new Vector3(0f, 1.7f, 4f)).AddComponent<CreditSequence>();
		credits.nameMesh = Text("Name", credits.transform, new Vector3(0f, 0.3f, 0f));
		credits.titleMesh = Text("Title", credits.transform, new Vector3(0f, -0.1f, 0f));
		credits.imageRenderer = Obj("Image", credits.transform, new Vector3(0f, 1.2f, 0f), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		credits.imageRenderer.material = Mat(Color.white);
		credits.namesTitles = new[] {
			new CreditSequence.namesAndTitles { name = "Ada Example", title = "Design" },
			new CreditSequence.namesAndTitles { name = "Ben Sample", title = "Code" },
		};
		credits.creditImagesEN = new Texture[] { Tex("Credits_EN_1"), Tex("Credits_EN_2") };
		// There is one texture array per language, each made by Tex as a 4x4 texture with the
		// given name.
		credits.creditImagesZH = new Texture[] { Tex("Credits_ZH_1"), Tex("Credits_ZH_2") };
		var thanks = Obj("ThanksForPlaying", menus.transform, Vector3.zero);
		thanks.SetActive(false);
		// The player holds references to the credits and thanks objects; ThanksForPlaying starts
		// inactive.
		player.HACK_CreditsRef = credits.gameObject;
		player.HACK_ThanksForPlayingRef = thanks;

		var pauseMenu = Obj("ORPauseMenu", null, new Vector3(0f, 1.7f, 3f)).AddComponent<MenuPause>();
		pauseMenu.container = Obj("Container", pauseMenu.transform, Vector3.zero);
		pauseMenu.container.SetActive(false);
		Dispatcher("Resume", pauseMenu.container, Vector3.zero, "menu_resume", null, null).gameObject.AddComponent<MenuButtonPauseResume>();
		Button<MenuButtonLanguageToggle>("Language", pauseMenu.container, new Vector3(0f, -0.5f, 0f));
		// pauseMenu refers to the MenuPause object itself, not to its Container. The Container
		// starts inactive and holds Resume and Language.
		player.pauseMenu = pauseMenu.gameObject;

		Obj("P_Room_Menu_Clone_Optmised", null, Vector3.zero);
		var floor = Obj("Floor", null, new Vector3(0f, -0.5f, 0f), typeof(BoxCollider));
		// With its centre at y -0.5 and a height of 1, the floor's top is at y 0, so objects
		// placed at y 0.5 sit half a unit above it.
		floor.GetComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
		floor.layer = LayerMask.NameToLayer("LayerEnvironmentCollision");
		floor.isStatic = true;

		// Level
		Obj("PuzzleFSMs", null, Vector3.zero);
		var levelRoot = Obj("LevelRoot", null, Vector3.zero);
		var levelController = levelRoot.AddComponent<LevelController>();
		var levelAnimation = levelRoot.AddComponent<Animation>();
		// Both the head's blackout and the level root's animations are registered for pausing.
		gameController.animationsToPause = new[] { blackout, levelAnimation };

		var chapterComplete = Label("SequenceChapterComplete", null, new Vector3(0f, 2.5f, 4f), "chapter_complete").gameObject;
		chapterComplete.AddComponent<ActionOnDisable>();
		var chapterFsm = chapterComplete.AddComponent<PlayMakerFSM>();
		chapterFsm.AddState("Show");
		chapterFsm.AddState("Hide");
		var chapterAnim = chapterFsm.AddAction<PlayLevelRootAnimation>("Show");
		chapterAnim.clipData = Clip("AN_ChapterComplete", 3f);
		chapterAnim.track = "ChapterComplete";
		// Show plays a 3 s clip on the level root's ChapterComplete track and finishes when the
		// clip ends. FINISHED then leads to Hide, which deactivates the label itself,
		// non-recursively.
		chapterAnim.finishOnAnimComplete = true;
		chapterFsm.AddTransition("Show", "FINISHED", "Hide");
		Activate(chapterFsm, "Hide", chapterComplete, false, false);

		var resetButton = Obj("P_ResetButton", levelRoot.transform, new Vector3(4f, 1.7f, 0f), typeof(BoxCollider));
		resetButton.layer = LayerMask.NameToLayer("LayerEventReceiver");
		resetButton.AddComponent<EventReceiverInput>().highlightOnFocus = false;
		resetButton.AddComponent<ResetSwitch>();
		foreach (var light in new[] { "ButtonLight_Unlit", "ButtonLight_Focused", "ButtonLight_Clicked" })
			Obj(light, resetButton.transform, Vector3.zero, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = Mat(Color.white);
		// transform.Find needs the child named exactly ButtonLight_Unlit, created just above. Its
		// one-second clip loops and is also added under its own name.
		var flash = resetButton.transform.Find("ButtonLight_Unlit").gameObject.AddComponent<Animation>();
		flash.clip = Clip("AN_ResetButton_Flash", 1f);
		flash.clip.wrapMode = WrapMode.Loop;
		flash.AddClip(flash.clip, flash.clip.name);

		// Puzzle 1: put the cube in the cube slot, then look ahead to go on.
		var p1 = Obj("P1", levelRoot.transform, Vector3.zero);
		var p1Fsm = PuzzleFsm("P1_FSM");
		// The cube starts at (-3, 0.5, 5), opposite its slot at (3, 0.5, 5), and can be reset.
		TKObject(Obj("P1_Cube", p1.transform, new Vector3(-3f, 0.5f, 5f)), TKInterativeObject.ShapeType.Cube).gameObject.AddComponent<Resettable>();
		var p1Complete = p1.AddComponent<ShapeTargetsComplete>();
		p1Complete.detectorsRequiredToComplete = new[] { Slot("P1_CubeSlot", p1.transform, new Vector3(3f, 0.5f, 5f), TKInterativeObject.ShapeType.Cube) };
		var lookAt = Obj("P1_LookAhead", p1.transform, new Vector3(0f, 1.7f, 8f), typeof(BoxCollider));
		lookAt.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.2f);
		// The look-ahead box is 8 units ahead at head height. Looking at it sends OnPuzzleNext to
		// P1, which matters only in the Next state, the one state with that transition.
		lookAt.layer = LayerMask.NameToLayer("LayerLookAtReceiver");
		var lookAtReceiver = lookAt.AddComponent<LookAtReceiver>();
		lookAtReceiver.fsmToSendEvent = p1Fsm;
		lookAtReceiver.eventName = "OnPuzzleNext";

		p1Fsm.AddState("Begin");
		p1Fsm.AddState("Play");
		p1Fsm.AddState("Complete");
		p1Fsm.AddState("Next");
		p1Fsm.AddState("Advance");
		// Begin hands the completion listener and the look-at receiver to SetPuzzleBegan. P1 keeps
		// the default puzzleIndex, while P2 sets 1.
		var p1Began = p1Fsm.AddAction<SetPuzzleBegan>("Begin");
		p1Began.completeListener = p1Complete;
		p1Began.puzzleLookAtReceiver = lookAtReceiver;
		Call(p1Fsm, "Begin", player, "PauseMenuEnabled", new FsmBool { Value = true });
		VO(p1Fsm, "Begin", "VO_P1A_01_Intro", 3f, false);
		p1Fsm.AddAction<SetPuzzleComplete>("Complete");
		// Only the Complete states pass true for waitForEnd.
		VO(p1Fsm, "Complete", "VO_P1A_02_End", 2f, true);
		p1Fsm.AddAction<SetPuzzleTransitionNext>("Next");
		// Advance deactivates the look-ahead box before NextPuzzleIndex runs.
		Activate(p1Fsm, "Advance", lookAt, false, false);
		p1Fsm.AddAction<NextPuzzleIndex>("Advance");
		// The chain runs Idle, Begin, Play, Complete, Next and Advance. Only OnPuzzleStart,
		// OnPuzzleComplete and OnPuzzleNext come from outside; each FINISHED comes from its
		// state's actions.
		p1Fsm.AddTransition("Idle", "OnPuzzleStart", "Begin");
		p1Fsm.AddTransition("Begin", "FINISHED", "Play");
		p1Fsm.AddTransition("Play", "OnPuzzleComplete", "Complete");
		p1Fsm.AddTransition("Complete", "FINISHED", "Next");
		p1Fsm.AddTransition("Next", "OnPuzzleNext", "Advance");

		// Puzzle 2: the switch's level clip makes the spawner drop a sphere for the sphere slot; then
		// chapter complete and the credits.
		var p2 = Obj("P2", levelRoot.transform, Vector3.zero);
		var p2Fsm = PuzzleFsm("P2_FSM");
		var switchObject = Obj("P2_Switch", p2.transform, new Vector3(-4f, 1.2f, 0f), typeof(BoxCollider), typeof(MeshRenderer));
		switchObject.GetComponent<BoxCollider>().size = new Vector3(1f, 0.5f, 0.5f);
		switchObject.GetComponent<MeshRenderer>().material = Mat(Color.gray);
		switchObject.layer = LayerMask.NameToLayer("LayerEventReceiver");
		switchObject.AddComponent<EventReceiverInput>().highlightOnFocus = false;
		var switchAnimator = switchObject.AddComponent<EventSendAnimator>();
		switchAnimator.track = "P2_Switch";
		switchAnimator.clipData = Clip("AN_P2_Switch", 0.5f);
		// The event at 0.4 s falls inside the 0.5 s clip. It calls SendLevelFSMEvent with
		// "SwitchOn", which moves P2 from Play to Spawn.
		switchAnimator.clipData.events = new[] { new AnimationEvent { functionName = "SendLevelFSMEvent", stringParameter = "SwitchOn", time = 0.4f } };
		switchObject.AddComponent<Switch>().switchAnim = switchAnimator;
		var spawner = Obj("P2_Spawner", p2.transform, new Vector3(-3f, 1.5f, -5f)).AddComponent<Spawner>();
		// The spawner stands at (-3, 1.5, -5), across from the sphere slot at (3, 0.5, -5).
		spawner.spawnObject = sphere.gameObject;
		var p2Complete = p2.AddComponent<ShapeTargetsComplete>();
		p2Complete.detectorsRequiredToComplete = new[] { Slot("P2_SphereSlot", p2.transform, new Vector3(3f, 0.5f, -5f), TKInterativeObject.ShapeType.Sphere) };

		p2Fsm.AddState("Begin");
		p2Fsm.AddState("Play");
		p2Fsm.AddState("Spawn");
		p2Fsm.AddState("Complete");
		p2Fsm.AddState("ChapterComplete");
		p2Fsm.AddState("Credits");
		var p2Began = p2Fsm.AddAction<SetPuzzleBegan>("Begin");
		p2Began.completeListener = p2Complete;
		p2Began.puzzleIndex = 1;
		VO(p2Fsm, "Begin", "VO_P2A_01_Intro", 3f, false);
		Call(p2Fsm, "Spawn", spawner, "Spawn");
		p2Fsm.AddAction<SetPuzzleComplete>("Complete");
		VO(p2Fsm, "Complete", "VO_P2A_02_End", 2f, true);
		p2Fsm.AddAction<ShowChapterComplete>("ChapterComplete");
		// The pause menu is switched off before the credits start.
		Call(p2Fsm, "Credits", player, "PauseMenuEnabled", new FsmBool { Value = false });
		p2Fsm.AddAction<ShowCredits>("Credits");
		p2Fsm.AddTransition("Idle", "OnPuzzleStart", "Begin");
		p2Fsm.AddTransition("Begin", "FINISHED", "Play");
		// Play has no OnPuzzleComplete transition, so P2 can complete only after the switch has
		// moved it into Spawn, where the spawner's Spawn is called.
		p2Fsm.AddTransition("Play", "SwitchOn", "Spawn");
		p2Fsm.AddTransition("Spawn", "OnPuzzleComplete", "Complete");
		p2Fsm.AddTransition("Complete", "FINISHED", "ChapterComplete");
		p2Fsm.AddTransition("ChapterComplete", "FINISHED", "Credits");
		// Array order is puzzle order: index 0 is P1 and index 1 is P2. This matches P2's
		// puzzleIndex and the PuzzleIndex lookup in Commands.Show.
		levelController.puzzleFSMs = new[] { p1Fsm, p2Fsm };

		var particles = Obj("OneShotParticleSystemManager", null, Vector3.zero).AddComponent<OneShotParticleSystemManager>();
		particles.particleSystemPrefabs = fx;
		// 4410 mono samples at 44100 Hz make a 0.1 s impact clip.
		Obj("OneShotAudioManager", null, Vector3.zero).AddComponent<OneShotAudioManager>().impactClip = AudioClip.Create("SFX_Impact", 4410, 1, 44100, false);

		// Title FSM: the main menu and where it leads.
		titleFsm.FsmVariables.AddInt("SelectedPuzzleSet", 0);
		foreach (var s in new[] { "Menu", "Warning", "ChapterSelect", "NewGame", "Continue", "PuzzleSet" })
			titleFsm.AddState(s);
		Activate(titleFsm, "Menu", mainMenu, true, true);
		Activate(titleFsm, "Warning", warning, true, true);
		Activate(titleFsm, "ChapterSelect", chapters, true, true);
		Call(titleFsm, "NewGame", gameController, "OnGameNew");
		Call(titleFsm, "Continue", gameController, "OnGameContinue");
		Call(titleFsm, "PuzzleSet", gameController, "OnPuzzleSetSelect", new FsmInt("SelectedPuzzleSet") { UseVariable = true });
		// Leaving the menus for NewGame, Continue or PuzzleSet deactivates the whole TitleSequence
		// along with its panels.
		foreach (var s in new[] { "NewGame", "Continue", "PuzzleSet" })
			Activate(titleFsm, s, titleSequence, false, false);
		titleFsm.AddTransition("Menu", "OnContinue", "Continue");
		titleFsm.AddTransition("Menu", "OnNewGame", "NewGame");
		titleFsm.AddTransition("Menu", "OnNewGameWarning", "Warning");
		titleFsm.AddTransition("Menu", "OnPuzzleSelect", "ChapterSelect");
		titleFsm.AddTransition("Warning", "OnNewGame", "NewGame");
		titleFsm.AddTransition("Warning", "OnCancel", "Menu");
		titleFsm.AddTransition("ChapterSelect", "Puzzle Set Selected", "PuzzleSet");
		titleFsm.AddTransition("ChapterSelect", "OnBack", "Menu");

		// Subtitles FSM: the toggle flips the global SubtitlesOn through the button's own getters
		// (IsEnabled is true, IsLabel false), as CallMethod is the only way to write a variable here.
		subtitlesFsm.AddState("On");
		subtitlesFsm.AddState("Off");
		// Each state writes into the FSM variable named SubtitlesOn, not a local value, because
		// UseVariable is set.
		Call(subtitlesFsm, "On", subtitlesToggle, "get_IsEnabled").storeResult = new FsmVar(new FsmBool("SubtitlesOn") { UseVariable = true });
		Call(subtitlesFsm, "Off", subtitlesToggle, "get_IsLabel").storeResult = new FsmVar(new FsmBool("SubtitlesOn") { UseVariable = true });
		subtitlesFsm.AddTransition("On", "OnToggleSubtitles", "Off");
		subtitlesFsm.AddTransition("Off", "OnToggleSubtitles", "On");
	}

	/// <summary>
	/// The constructor adds the listed components. The parent is set before localPosition, so the
	/// position is relative to it, or is in world space when parent is null.
	/// </summary>
	static GameObject Obj(string name, Transform parent, Vector3 localPosition, params System.Type[] components)
	{
		var go = new GameObject(name, components);
		go.transform.parent = parent;
		go.transform.localPosition = localPosition;
		return go;
	}

	static Material Mat(Color color)
	{
		// Only the colour is set; Commands.Show reads its alpha.
		return new Material((Shader)null) { color = color };
	}

	static TextMesh Text(string name, Transform parent, Vector3 localPosition)
	{
		var go = Obj(name, parent, localPosition, typeof(MeshRenderer));
		go.GetComponent<MeshRenderer>().material = Mat(Color.white);
		var text = go.AddComponent<TextMesh>();
		// Every text uses the MiddleCenter anchor with a white material.
		text.anchor = TextAnchor.MiddleCenter;
		return text;
	}

	static TextMesh Label(string name, Transform parent, Vector3 localPosition, string key)
	{
		var text = Text(name, parent, localPosition);
		text.gameObject.AddComponent<EventReceiverLanguageChange>();
		// The key is looked up as localised text, and EventReceiverLanguageChange lets the label
		// react when the language changes.
		text.gameObject.AddComponent<LocalisableText>().autoLocaliseLabel = key;
		return text;
	}

	static T Button<T>(string name, GameObject parent, Vector3 localPosition) where T : MenuButtonBase
	{
		var go = Text(name, parent.transform, localPosition).gameObject;
		go.layer = LayerMask.NameToLayer("LayerEventReceiver");
		// The collider is what the gaze hits; 2 by 0.4 covers a line of button text. The show and
		// hide arrays start empty, not null.
		go.AddComponent<BoxCollider>().size = new Vector3(2f, 0.4f, 0.1f);
		go.AddComponent<EventReceiverInput>().highlightOnFocus = false;
		go.AddComponent<EventReceiverLanguageChange>();
		go.AddComponent<EventReceiverEnableDisable>();
		var button = go.AddComponent<T>();
		button.textMesh = go.GetComponent<TextMesh>();
		button.buttonsToEnableOnClick = new MenuButtonShowHide[0];
		button.buttonsToDisableOnClick = new MenuButtonShowHide[0];
		return button;
	}

	/// <summary>
	/// label, evt and to may each be null, as for the arrows and the Resume button.
	/// </summary>
	static MenuButtonDispatcher Dispatcher(string name, GameObject parent, Vector3 localPosition, string label, string evt, PlayMakerFSM to)
	{
		var button = Button<MenuButtonDispatcher>(name, parent, localPosition);
		button.labelLookup = label;
		button.eventToDispatch = evt;
		button.dispatchTo = to;
		return button;
	}

	static TKInterativeObject TKObject(GameObject go, TKInterativeObject.ShapeType type)
	{
		foreach (var t in new[] { typeof(Rigidbody), typeof(BoxCollider), typeof(CollisionState), typeof(Highlighter) })
			go.AddComponent(t);
		go.AddComponent<MeshRenderer>().material = Mat(Color.white);
		go.layer = LayerMask.NameToLayer("LayerTKInteractive");
		// The layer and tag together mark the object as telekinetic and interactive; the shape
		// type decides which slot accepts it.
		go.tag = "TagTKInteractive";
		var tk = go.AddComponent<TKInterativeObject>();
		tk.type = type;
		return tk;
	}

	// A trigger the gaze passes through, with the "Light" the detector colours.
	static TKShapeDetector Slot(string name, Transform parent, Vector3 localPosition, TKInterativeObject.ShapeType type)
	{
		var go = Obj(name, parent, localPosition, typeof(BoxCollider));
		go.layer = LayerMask.NameToLayer("Ignore Raycast");
		var trigger = go.GetComponent<BoxCollider>();
		trigger.isTrigger = true;
		// The trigger sits on Ignore Raycast, so the gaze passes through it, and is a 1.6-unit
		// cube. Its Light child is 0.45 below the centre. The four audio holders are set to empty
		// instances.
		trigger.size = new Vector3(1.6f, 1.6f, 1.6f);
		Obj("Light", go.transform, Vector3.down * 0.45f, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = Mat(Color.white);
		var detector = go.AddComponent<TKShapeDetector>();
		detector.desiredType = type;
		detector.audioAccepted = new Esper.AudioClipWithVolume();
		detector.audioRejected = new Esper.AudioClipWithVolume();
		detector.audioEject = new Esper.AudioClipWithVolume();
		detector.audioConsume = new Esper.AudioClipWithVolume();
		return detector;
	}

	// A puzzle FSM starts off and idle; GameController turns it on and sends OnPuzzleStart. It is
	// its own VO FSM. It sits outside LevelRoot, which pausing turns off (an FSM restarts when enabled).
	static PlayMakerFSM PuzzleFsm(string name)
	{
		// GameObject.Find needs PuzzleFSMs already in the scene, so every PuzzleFsm call must come
		// after it is created. VOFSM points at the FSM itself.
		var fsm = Obj(name, GameObject.Find("PuzzleFSMs").transform, Vector3.zero).AddComponent<PlayMakerFSM>();
		fsm.enabled = false;
		fsm.FsmVariables.AddObject("VOFSM", fsm);
		fsm.AddState("Idle");
		return fsm;
	}

	static void VO(PlayMakerFSM fsm, string state, string clip, float seconds, bool waitForEnd)
	{
		var action = fsm.AddAction<QueueVOClip>(state);
		// The sample count is seconds times 44100 at 44100 Hz, so a 3 s line is 132300 mono
		// samples.
		action.clipData = AudioClip.Create(clip, (int)(seconds * 44100), 1, 44100, false);
		action.finishOnAudioComplete = waitForEnd;
	}

	static CallMethod Call(PlayMakerFSM fsm, string state, Object target, string method, params NamedVariable[] parameters)
	{
		var action = fsm.AddAction<CallMethod>(state);
		action.behaviour = target;
		action.methodName = method;
		// Each parameter is wrapped in an FsmVar. The action is returned so that callers can set
		// storeResult.
		action.parameters = parameters.Select(p => new FsmVar(p)).ToArray();
		return action;
	}

	static void Activate(PlayMakerFSM fsm, string state, GameObject go, bool activate, bool resetOnExit)
	{
		var action = fsm.AddAction<ActivateGameObjectEsper>(state);
		// The target is named explicitly rather than being the FSM's owner, and recursive is off.
		action.gameObject = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = go };
		action.activate = activate;
		action.recursive = false;
		action.resetOnExit = resetOnExit;
	}

	static AnimationClip Clip(string name, float length)
	{
		// Only the name and length are set; events, if any, are added by the caller, as for the
		// switch clip.
		return new AnimationClip { name = name, length = length };
	}

	static Texture2D Tex(string name)
	{
		return new Texture2D(4, 4) { name = name };
	}

	// A serialised private field, as a saved scene sets it.
	static void SetField(object target, string field, object value)
	{
		// Only private instance fields are searched, so a misspelt or public name makes GetField
		// return null and the call throw.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}
}

// J1 start-up, J2 main menu, J4 chapter select, J5 progress, J6 languages, J7 subtitles, through the example's scene;
// then the Attainment wrap and clamp rules and the main menu's visibility by progress and game type.
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[Collection(EngineStatics.Name)]
public class MenuAndProgressTests : System.IDisposable
{
	public void Dispose() { GameScene.Stop(); }

	const string Stick = "Android:Joy 1:Left_X_Axis";

	static GameController Game { get { return GameController.Instance; } }
	static PlayMakerFSM TitleFsm { get { return Game.Globals.GetComponent<GlobalControllers>().titleSequence; } }
	static FsmBool SubtitlesOn { get { return PlayMakerGlobals.Instance.Variables.FindFsmBool("SubtitlesOn"); } }

	static Transform Menu(string path) { return Game.MenuTitleSequence.transform.Find(path); }
	static float Alpha(Component c) { return c.GetComponent<Renderer>().material.color.a; }

	static void English()
	{
		while (GameController.localisationData.CurrentLanguageIndex != 0) GameController.localisationData.NextLanguage();
	}

	// J1: Startup loads Main; the localisation comes from Resources; the controller finds its scene objects, hides
	// the level, loads progress; the globals are set, the title FSM runs, and each load opens from black. A
	// second GlobalControllers removes itself and leaves the globals alone. A DontDestroyOnLoad object outlives a reload.
	[Fact]
	public void J1_StartupLoadsMainAndFadesInFromBlack()
	{
		GameScene.Start();
		var gc = Game;
		Assert.Equal("Main", Application.loadedLevelName);
		Assert.Equal("New Game", GameController.localisationData.GetLocalisedText("menu_newgame"));
		Assert.Equal("P_GlobalControllers", gc.Globals.name);
		Assert.Equal(new[] { "PlayerController", "CameraController", "SubtitleContainer", "CameraFadeFX", "ORPauseMenu", "Speaker", "Credits", "LevelRoot" },
			new Component[] { gc.PlayerController, gc.CameraController, gc.SubtitleContainer, gc.CameraFader, gc.MenuPause, gc.VOSource, gc.MenuCredits, gc.LevelController }.Select(c => c.name));
		Assert.False(gc.LevelRoot.activeSelf);
		Assert.False(gc.SequenceChapterComplete.activeSelf);
		Assert.False(gc.MenuCredits.gameObject.activeSelf);
		Assert.True(gc.Attainment.IsLoaded);
		Assert.Same(gc.Globals.GetComponent<GlobalControllers>(), PlayMakerGlobals.Instance.Variables.GetFsmObject("GlobalController").Value);
		Assert.False(PlayMakerGlobals.Instance.Variables.GetFsmBool("WatchedIntro").Value);
		Assert.Equal("Menu", GameScene.State(TitleFsm));
		Assert.True(Menu("MainMenu").gameObject.activeInHierarchy);
		var twin = Object.Instantiate(gc.Globals);
		GameScene.Run("frames 2");
		Assert.True(twin == null);
		Assert.Same(gc.Globals.GetComponent<GlobalControllers>(), PlayMakerGlobals.Instance.Variables.GetFsmObject("GlobalController").Value);

		var kept = GameObject.Find("Floor");
		kept.AddComponent<DontDestroyOnLoad>();
		try {
			GameScene.Run("frames 1");
			Application.LoadLevel(0);
			for (int i = 0; i < 60 && Game == null; i++) PlayerLoop.Frame();
			GameScene.Run("frames 1");
			Assert.True(gc == null, "the old controller goes with its scene");
			Assert.True(kept != null, "the DontDestroyOnLoad object survives the reload");
			var fade = Game.CameraFader;
			Assert.True(fade.GetComponent<Renderer>().enabled);
			Assert.True(Alpha(fade) > 0.95f, "opens black");
			GameScene.Run("wait 1");
			Assert.InRange(Alpha(fade), 0.2f, 0.8f);
			GameScene.Run("wait 1.2");
			Assert.False(fade.GetComponent<Renderer>().enabled);
		} finally {
			Object.DestroyImmediate(kept);
		}
	}

	// J2: gaze focus colours a button and looking away restores it; a tap sends the button's event to the title FSM.
	[Fact]
	public void J2_MainMenuFocusColoursAndTapDispatches()
	{
		GameScene.Start();
		var newGame = Menu("MainMenu/NewGame").GetComponent<MenuButtonDispatcher>();
		newGame.colorOnFocused = Color.yellow;
		GameScene.Run("head -7.13 0", "frames 2");
		Assert.Equal(Color.yellow, newGame.GetComponent<Renderer>().material.color);
		GameScene.Run("head 30 0", "frames 2");
		Assert.Equal(newGame.colorOnActive, newGame.GetComponent<Renderer>().material.color);

		GameScene.Tap("-7.13 0");
		Assert.Equal("NewGame", GameScene.State(TitleFsm));
		GameScene.Run("wait 1");
		Assert.True(Game.LevelRoot.activeSelf);
		Assert.Equal(0, Game.PuzzleIndex);
		Assert.Equal("Play", GameScene.State(Game.LevelFSM));
	}

	// J2: with progress, New Game asks first; No goes back, Yes starts afresh and clears the progress.
	[Fact]
	public void NewGame_WarnsWhenProgressExists()
	{
		var folder = GameScene.Start();
		Game.Attainment.Save();
		GameScene.Start(folder);
		GameScene.Tap("-7.13 0");
		Assert.Equal("Warning", GameScene.State(TitleFsm));
		Assert.True(Menu("NewGameWarning").gameObject.activeSelf);
		Assert.False(Game.LevelRoot.activeSelf);
		GameScene.Tap("0 14.04");
		Assert.Equal("Menu", GameScene.State(TitleFsm));
		Assert.False(Game.Attainment.IsFirstPlaythrough);

		GameScene.Tap("-7.13 0");
		GameScene.Tap("0 -14.04");
		GameScene.Run("wait 1");
		Assert.Equal("Play", GameScene.State(Game.LevelFSM));
		Assert.True(Game.Attainment.IsFirstPlaythrough);
		Assert.Equal(0, Game.Attainment.NumPuzzlesUnlocked);
	}

	// J2: a toggle cycles its label and sends its event, and a second tap right after the first only fails; its tap
	// shows and hides the buttons it names, fading; a disabled button greys and ignores taps; a group hides its
	// buttons and then itself.
	[Fact]
	public void Buttons_ToggleCyclesAndButtonsAndGroupsFade()
	{
		GameScene.Start();
		var mainMenu = Menu("MainMenu").gameObject;
		var resume = Menu("MainMenu/Continue").gameObject.AddComponent<MenuButtonShowHide>();
		var newGame = Menu("MainMenu/NewGame").gameObject.AddComponent<MenuButtonShowHide>();
		var toggle = Menu("MainMenu/Subtitles").GetComponent<MenuButtonToggle>();
		GameScene.Run("frames 1");
		Assert.True(Alpha(newGame) < 0.2f, "a shown button fades in");
		GameScene.Run("wait 0.4");
		Assert.Equal(1f, Alpha(newGame));

		toggle.buttonsToEnableOnClick = new[] { resume };
		toggle.buttonsToDisableOnClick = new[] { newGame };
		GameScene.Tap("14.04 0");
		Assert.Equal("Subtitles: Off", toggle.textMesh.text);
		Assert.False(SubtitlesOn.Value);
		Assert.True(resume.gameObject.activeSelf);
		Assert.InRange(Alpha(resume), 0.01f, 0.99f);
		Assert.InRange(Alpha(newGame), 0.01f, 0.99f);
		GameScene.Run("wait 0.4");
		Assert.Equal(1f, Alpha(resume));
		Assert.False(newGame.gameObject.activeSelf);
		GameScene.Tap("14.04 0");
		GameScene.Tap();
		Assert.Equal("Subtitles: On", toggle.textMesh.text);
		Assert.True(SubtitlesOn.Value);

		toggle.GetComponent<EventReceiverEnableDisable>().SendEventReceiveDisable();
		Assert.Equal(toggle.colorOnInactive, toggle.GetComponent<Renderer>().material.color);
		toggle.buttonsToDisableOnClick = new[] { resume };
		GameScene.Tap("14.04 0");
		Assert.Equal("Subtitles: On", toggle.textMesh.text);
		Assert.Equal(1f, Alpha(resume));

		var group = mainMenu.AddComponent<MenuGroupShowHide>();
		group.Hide();
		GameScene.Run("wait 0.2");
		Assert.InRange(Alpha(resume), 0.01f, 0.99f);
		Assert.True(mainMenu.activeSelf);
		GameScene.Run("wait 0.3");
		Assert.False(mainMenu.activeSelf);
	}

	// MenuMain: Continue needs a past playthrough, Puzzle Select an unlocked puzzle; outside the full game
	// Continue, Puzzle Select and Language are hidden.
	[Fact]
	public void MenuMain_VisibilityByProgressAndGameType()
	{
		var folder = GameScene.Start();
		var shown = new System.Func<string, bool>(b => Menu("MainMenu/" + b).gameObject.activeSelf);
		Assert.False(shown("Continue"));
		Assert.False(shown("PuzzleSelect"));
		Assert.True(shown("NewGame") && shown("Language") && shown("Subtitles"));

		Attainment.UnlockAllPuzzles();
		GameScene.Start(folder);
		Assert.False(shown("Continue"));
		Assert.True(shown("PuzzleSelect"));

		Game.Attainment.Save();
		GameScene.Start(folder);
		Assert.True(shown("Continue") && shown("PuzzleSelect") && shown("Language"));

		Game.gameType = GameController.GameType.DEMO_2CHAPTER;
		Menu("MainMenu").gameObject.SetActive(false);
		Menu("MainMenu").gameObject.SetActive(true);
		Assert.False(shown("Continue") || shown("PuzzleSelect") || shown("Language"));
		Assert.True(shown("NewGame"));
	}

	// J4: one card per selectable unlocked puzzle, "chapter:step" and its title; the arrows and the stick move
	// the row, and a tap on the centred card starts that puzzle.
	[Fact]
	public void J4_ChapterSelectScrollsAndSelects()
	{
		var folder = GameScene.Start();
		Attainment.UnlockAllPuzzles();
		GameScene.Start(folder);
		GameScene.Tap("0 0");
		Assert.Equal("ChapterSelect", GameScene.State(TitleFsm));
		var chapters = Menu("ChapterSelect");
		var cards = Enumerable.Range(0, chapters.childCount).Select(i => chapters.GetChild(i)).Where(t => t.Find("Image") != null).ToList();
		Assert.Equal(LevelController.GetPuzzleCount() - 2, cards.Count);
		Assert.Equal("1:1\nFirst Steps", cards[0].GetComponentInChildren<TextMesh>().text);
		Assert.Equal("2:1\nSwitches", cards[5].GetComponentInChildren<TextMesh>().text);

		try {
			GameScene.Tap("7.13 16.7");
			GameScene.Run("axis " + Stick + " 1", "frames 1", "axis " + Stick + " 0");
			GameScene.Tap("7.13 -16.7");
		} finally {
			Input.SetAxis(Stick, 0f);
		}
		GameScene.Run("wait 5");
		Assert.InRange(cards[1].localPosition.x, -0.5f, 0.5f);
		Assert.True(cards[0].localPosition.x < -1.5f);
		GameScene.Tap("-7.13 0");
		GameScene.Run("wait 1");
		Assert.Equal(1, Game.PuzzleIndex);
		Assert.Equal("Play", GameScene.State(Game.LevelFSM));
	}

	// J5: completing the first puzzle is kept for the next run: Continue and Puzzle Select show, and Continue
	// goes on to the second puzzle.
	[Fact]
	public void J5_ProgressKeptAcrossRuns()
	{
		var folder = GameScene.Start();
		GameScene.Tap("-7.13 0");
		GameScene.Run("wait 1");
		GameScene.CubeIntoSlot();
		Assert.Equal("Complete", GameScene.State(Game.LevelFSM));

		GameScene.Start(folder);
		var progress = Game.Attainment;
		Assert.False(progress.IsFirstPlaythrough);
		Assert.Equal(1, progress.CurrentPuzzleIndex);
		Assert.Equal(1, progress.NumPuzzlesUnlocked);
		Assert.True(Menu("MainMenu/Continue").gameObject.activeSelf);
		GameScene.Tap("-14.04 0");
		GameScene.Run("wait 1");
		Assert.Equal(1, Game.PuzzleIndex);
		Assert.Equal("Play", GameScene.State(Game.LevelFSM));
	}

	// Attainment: the next puzzle is saved, wrapping to the first after the last and held to the last three
	// before that; unlocks never drop on a replay; Clear forgets all; UnlockAllPuzzles unlocks every puzzle.
	[Fact]
	public void Attainment_WrapClampAndUnlocks()
	{
		GameScene.Start();
		var puzzles = GameObject.Find("PuzzleFSMs");
		var fsms = Game.LevelController.puzzleFSMs.ToList();
		while (fsms.Count < LevelController.GetPuzzleCount()) {
			var extra = puzzles.AddComponent<PlayMakerFSM>();
			extra.enabled = false;
			fsms.Add(extra);
		}
		Game.LevelController.puzzleFSMs = fsms.ToArray();
		var saved = new System.Func<Attainment>(() => { var a = new Attainment(); a.Load(); return a; });
		System.Action<int> complete = i => { Game.PuzzleIndex = i; Game.Attainment.Save(); };

		complete(25);
		Assert.Equal(24, saved().CurrentPuzzleIndex);
		Assert.Equal(26, saved().NumPuzzlesUnlocked);
		Assert.False(saved().IsFirstPlaythrough);
		complete(26);
		Assert.Equal(0, saved().CurrentPuzzleIndex);
		Assert.Equal(27, saved().NumPuzzlesUnlocked);
		complete(3);
		Assert.Equal(4, saved().CurrentPuzzleIndex);
		Assert.Equal(27, saved().NumPuzzlesUnlocked);

		Attainment.Clear();
		Assert.True(saved().IsFirstPlaythrough);
		Assert.Equal(0, saved().CurrentPuzzleIndex);
		Assert.Equal(0, saved().NumPuzzlesUnlocked);
		Attainment.UnlockAllPuzzles();
		Assert.Equal(27, saved().NumPuzzlesUnlocked);
		Assert.True(saved().IsFirstPlaythrough);
	}

	// J6: the language button cycles the languages; labels, toggles, wrapped texts, fonts and sizes follow at once,
	// materials and credits images pick the current language.
	[Fact]
	public void J6_LanguageToggleUpdatesEveryListener()
	{
		GameScene.Start();
		try {
			var language = Menu("MainMenu/Language").GetComponent<TextMesh>();
			var newGame = Menu("MainMenu/NewGame").GetComponent<TextMesh>();
			var fonts = new[] { "EN", "ZH" }.Select(n => new Font { name = n, material = new Material((Shader)null) { mainTexture = new Texture2D(2, 2) { name = n } } }).ToArray();
			var localiser = newGame.gameObject.AddComponent<TextMeshLocaliser>();
			localiser.localisationSetups = new[] {
				new TextMeshLocaliser.CustomLanguageSetup { font = fonts[0], characterSize = 0.1f, fontSize = 40 },
				new TextMeshLocaliser.CustomLanguageSetup { font = fonts[1], characterSize = 0.05f, fontSize = 60 },
			};
			var warning = Menu("NewGameWarning").gameObject;
			warning.SetActive(true);
			var warningText = warning.transform.Find("Text").GetComponent<TextMesh>();
			warningText.GetComponent<LocalisableText>().characterWrapSize = 16;
			GameScene.Run("frames 1");
			Assert.Same(fonts[0], newGame.font);

			GameScene.Tap("7.13 0");
			Assert.Equal("中文", language.text);
			Assert.Equal("新游戏", newGame.text);
			Assert.Equal("字幕：开", Menu("MainMenu/Subtitles").GetComponent<TextMesh>().text);
			Assert.Equal("开始新游戏将清除你的进度。\n确定吗？", warningText.text);
			Assert.Same(fonts[1], newGame.font);
			Assert.Equal(0.05f, newGame.characterSize);
			Assert.Equal(60, newGame.fontSize);
			Assert.Equal("ZH", newGame.GetComponent<Renderer>().material.mainTexture.name);

			var materials = new[] { new Material((Shader)null), new Material((Shader)null) };
			var crosshair = GameObject.Find("P_Crosshair");
			crosshair.AddComponent<LocalisableMaterial>().localisedMaterials = materials;
			GameScene.Run("frames 1");
			Assert.Same(materials[1], crosshair.GetComponent<MeshRenderer>().sharedMaterial);

			Game.MenuCredits.RollCredits();
			GameScene.Run("wait 2.2");
			Assert.Equal("Credits_ZH_1", Game.MenuCredits.imageRenderer.material.mainTexture.name);

			GameScene.Tap("7.13 0");
			Assert.Equal("English", language.text);
			Assert.Equal("New Game", newGame.text);
			Assert.Equal("Starting a new game\nerases your progress.\nAre you sure?", warningText.text);
			Assert.Same(fonts[0], newGame.font);
			Assert.Equal(40, newGame.fontSize);
		} finally {
			English();
		}
	}

	// J7: the puzzle's action places the container; the intro VO's line shows word-wrapped, fades in, stays for its
	// length (characters / the language's divider), fades out and clears; SubtitlesOn off hides it meanwhile.
	[Fact]
	public void J7_SubtitlesShowWrappedTimedAndFaded()
	{
		GameScene.Start();
		var subtitles = Game.SubtitleContainer;
		var fsm = Game.Globals.GetComponents<PlayMakerFSM>()[1];
		fsm.AddState("Adjust");
		var adjust = fsm.AddAction<AdjustSubtitleContainer>("Adjust");
		adjust._characterSize = 0.06f;
		adjust._anchor = TextAnchor.UpperLeft;
		adjust._position = new Vector3(0f, 2f, 3f);
		fsm.AddTransition(GameScene.State(fsm), "Adjust", "Adjust");
		fsm.SendEvent("Adjust");
		Assert.Equal(0.06f * 0.667f, subtitles.textMesh.characterSize, 5);
		Assert.Equal(TextAnchor.UpperLeft, subtitles.textMesh.anchor);
		Assert.Equal(new Vector3(0f, 2f, 3f), subtitles.transform.position);

		const string line = "\nWelcome back. Look at the cube and hold\nGrab to lift it. Then drop it into the\nslot.";
		float shownFor = line.Length / 15.5f, elapsed = 0f;
		System.Action<float> until = t => { for (; elapsed < t - 1e-4f; elapsed += PlayerLoop.deltaTime) PlayerLoop.Frame(); };
		try {
			GameScene.Run("head -7.13 0", "frames 2", "press Grab");
			for (int i = 0; i < 60 && subtitles.textMesh.text == ""; i++) PlayerLoop.Frame();
		} finally {
			Input.SetButton("Grab", false);
		}
		Assert.Equal(line, subtitles.textMesh.text);
		var render = subtitles.GetComponent<Renderer>();
		until(0.05f);
		Assert.InRange(render.material.color.a, 0.01f, 0.99f);
		until(1f);
		Assert.Equal(1f, render.material.color.a);
		try {
			SubtitlesOn.Value = false;
			until(1.02f);
			Assert.False(render.enabled);
		} finally {
			SubtitlesOn.Value = true;
		}
		until(1.04f);
		Assert.True(render.enabled);
		until(shownFor - 0.1f);
		Assert.Equal(line, subtitles.textMesh.text);
		Assert.InRange(render.material.color.a, 0.01f, 0.99f);
		until(shownFor + 0.1f);
		Assert.Equal("", subtitles.textMesh.text);
		Assert.False(subtitles.enabled);
	}
}

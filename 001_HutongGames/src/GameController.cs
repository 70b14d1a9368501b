/*
 * Runs the game's top level from one scene-wide singleton. It finds the global controllers, menus
 * and the level root by scene name, picks the active puzzle by enabling one PlayMaker FSM from the
 * level controller, and pauses or resumes the level. Pausing and resuming both fade the camera to
 * black first. The fade callback, FadeComplete, then saves the speed, time, pitch and parent of
 * running animations and sounds, or puts them back. Puzzle loads wait two frames before hooking
 * the level root again and choosing the puzzle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;


///
///  Controls all puzzle and room level switching
///
/// THE GENERAL RULES ON HOW A LEVEL SHOULD OPERATE
/// The game controller will load an instance of the level scene need to house the puzzle.
/// This level, will contain a levelRoot controller.

/// Only the puzzle controller (the game controller for a level) will control the state of class the puzzle is in
/// This class will also control the display of the correct amount of DOF. 
/// Only the puzzle controller will communciate with the levelRoot controller.
/// Parts of the level communicated with eachother all the way up from outter to inner. e.g. A Fuse updates a Socket which updates the puzzle which updates the door.
///yes, Outter been the top of the heirarchy, and inner been the bottom of the heirarchy. 
/// 
/// Each puzzle should always return all components back to the positions and states they started. This is so we can reset the puzzle to any time state.
/// 
///

public class GameController : MonoBehaviour 
{
	/// <summary>
	/// Speed and time saved on pause for each clip of each paused Animation; filled by FadeComplete
	/// on pause and cleared there on resume.
	/// </summary>
	private readonly Dictionary<Animation, Dictionary<AnimationClip, AnimData>> animDataByAnim = new Dictionary<Animation, Dictionary<AnimationClip, AnimData>>();
	private struct AnimData
	{
		public float speed;
		public float time;
		
		public AnimData(float _speed, float _time)
		{
			speed = _speed;
			time = _time;
		}
	}
	
	/// <summary>
	/// Playing audio source saved on pause with the pitch and parent to give back on resume.
	/// </summary>
	private struct SoundData
	{
		public AudioSource source;  
		public float pitch;
		public Transform parent;
		
		public SoundData(AudioSource _source, float _pitch, Transform _parent)
		{
			source = _source;  
			pitch = _pitch;
			parent = _parent;
		}
	}
	
	public enum GameType
	{
		DEMO_2CHAPTER,
		DEMO_SAMSUNG3MIN,
		FULLGAME
	};
	
	
	public List<AnimationClip> nonPausedClips = new List<AnimationClip>();
    public bool debugCheatUnlockPuzzles = false;
    public bool debugIgnoreAttainment = false;
    public bool debugAllowXboxController = false;
    public bool debugSkipTitleSequence = false;
    public bool debugUsePCOculus = true;
    public GameType gameType = GameType.FULLGAME;
	/// <summary>
	/// True for both demo types; only FULLGAME counts as the full game.
	/// </summary>
	public bool IsDemo { get { return gameType != GameType.FULLGAME; } }
    public bool demoVersion = false;

	/// <summary>
	/// Static, so Awake loads and sets it up once, even when a duplicate controller is created
	/// later.
	/// </summary>
	public static GameLocalisationData localisationData;
	
	// singleton
	private static GameController _instance;
	public static TutorialSprite TutorialDisplay { get; private set; }
    /// <summary>
    /// Looks up the object named "GameController" on first use and caches its component; returns
    /// null while no such object is found.
    /// </summary>
    public static GameController Instance
    {
        get 
		{
			if (_instance != null)
			{
				return _instance; 
			}
		
			GameObject controller = GameObject.Find("GameController");            
			if (controller == null)
			{
				return null;
			}
			
			_instance = controller.GetComponent<GameController>();
			return _instance;
		}
    }
	
	
	private GameObject _globals;
	public GameObject Globals
	{
		get { return _globals; }
	}
	
	private PlayerController _playerController;
	public PlayerController PlayerController
	{
		get { return _playerController; }
	}
	
	private Attainment _attainment = new Attainment();
	public Attainment Attainment
	{
		get { return _attainment; }
	}
	
	private CameraController _cameraController;
	public CameraController CameraController
	{
		get { return _cameraController; }
	}
	
	private LevelController _levelController;

	private Subtitles _subtitleContainer;
	public Subtitles SubtitleContainer
	{
		get { return _subtitleContainer; }
	}
	
	private CameraFadeFX _cameraFadeFX;
	public CameraFadeFX CameraFader
	{
		get { return _cameraFadeFX; }	
	}

	private GameObject _menuTitle;
	public GameObject MainMenu
	{
		get { return _menuTitle; }
	}

    private MenuPause _menuPause;
    public MenuPause MenuPause
    {
        get { return _menuPause; }
    }

	private GameObject _menuTitleSequence;
	public GameObject MenuTitleSequence
	{
		get { return _menuTitleSequence; }
	}
	
	private CreditSequence _menuCredits;
	public CreditSequence MenuCredits
	{
		get { return _menuCredits; }
	}
	
	private GameObject _menuRoom;
	public GameObject MenuRoom
	{
		get { return _menuRoom; }
	}
	
	private GameObject _levelRoot;
	public GameObject LevelRoot
	{
		get { return _levelRoot; }
	}
	
	private Animation _levelAnimation;
	public Animation LevelRootAnimation
	{
		get { return _levelAnimation; }
	}
	
	public LevelController LevelController
	{
		get { return _levelController; }
	}
	
	public PlayMakerFSM LevelFSM
	{
		get { return LevelController.puzzleFSMs[_puzzleIndex]; }
	}
	
	public PlayMakerFSM VOFSM
	{
		get { return LevelController.puzzleFSMs[_puzzleIndex].FsmVariables.GetFsmObject("VOFSM").Value as PlayMakerFSM; }
	}

	
	private AudioSource _voSource;
	public AudioSource VOSource
	{
		get { return _voSource; }
	}	
	
	private Animation _blackoutQuad;
	public Animation BlackoutQuad
	{
		get { return _blackoutQuad; }
	}
	
	/// <summary>
	/// Each reference is fetched only while still null, so repeat calls just fill gaps.
	/// GameObject.Find sees only active objects, so these must first be found before LevelRoot is
	/// deactivated.
	/// </summary>
	public void GetLevelRootControllerHooks()
	{
		if(_levelRoot == null)
		{
			_levelRoot = GetGlobalGameObject("LevelRoot");
		}
		
		if(_levelAnimation == null)
		{
			_levelAnimation = GetGlobalComponent<Animation>("LevelRoot");
		}
		
        if (_levelController == null)
        {
            _levelController = GetGlobalComponent<LevelController>("LevelRoot");
        }

		if(_resetSwitch == null)
		{
			_resetSwitch = GetGlobalComponent<ResetSwitch>("P_ResetButton");
		}

		// Slot 1 of the inspector array is kept for the level root animation, so the array needs
		// at least two entries.
		animationsToPause[1] = _levelAnimation;
	}

	public Animation[] animationsToPause;
	/*
	 * Last minute addition of completed items sign 
	 */
	private GameObject _sequenceChapterComplete;
	public GameObject SequenceChapterComplete
	{
		get { return _sequenceChapterComplete; }
	}

	private ResetSwitch _resetSwitch;
	public ResetSwitch ResetSwitch
	{
		get { return _resetSwitch; }
	}

	
	// Use this for initialization
	private void Prepare()
	{
		if(_globals == null)
		{
			// Every lookup is guarded by a null check, so calling Prepare again keeps the
			// references it already has; names with '/' are hierarchy paths for GameObject.Find.
			_globals = GetGlobalGameObject("P_GlobalControllers");
		}
		
		if(_playerController == null)
		{
			_playerController = GetGlobalComponent<PlayerController>("PlayerController");
		}
		
		if(_cameraController == null)
		{
			_cameraController = GetGlobalComponent<CameraController>("CameraController");
		}
		
		if(_subtitleContainer == null)
		{
			_subtitleContainer = GetGlobalComponent<Subtitles>("SubtitleContainer");
		}
		
		if(_cameraFadeFX == null)
		{
			_cameraFadeFX = GetGlobalComponent<CameraFadeFX>("CameraFadeFX");
		}

		if(_menuTitle == null)
		{
			_menuTitle = GetGlobalGameObject("TitlesCreditsMenus");
		}

        if (_menuPause == null)
        {
            _menuPause = GetGlobalComponent<MenuPause>("ORPauseMenu");
        }

		if(_menuRoom == null)
		{
			_menuRoom = GetGlobalGameObject("P_Room_Menu_Clone_Optmised");
		}
		
		if(_voSource == null)
		{
			_voSource = GetGlobalComponent<AudioSource>("P_GlobalControllers/Sounds/Speaker");
		}

		if(_blackoutQuad == null)
		{
			_blackoutQuad = GetGlobalComponent<Animation>("P_GlobalControllers/CameraController");
		}

		if(_menuTitleSequence == null)
		{
			_menuTitleSequence = GetGlobalGameObject("TitlesCreditsMenus/TitleSequence");
		}

		if(_menuCredits == null)
		{
			_menuCredits = GetGlobalComponent<CreditSequence>("TitlesCreditsMenus/Credits");
		} 

		if(TutorialDisplay == null)
		{
			TutorialDisplay = GetComponentInChildren<TutorialSprite>();
		}

		if(_sequenceChapterComplete == null)
		{
			_sequenceChapterComplete = GetGlobalGameObject("SequenceChapterComplete");
		}


		GetLevelRootControllerHooks();

		// Hidden only after the hooks above are cached, because Find would no longer see the level
		// root once it is inactive.
		LevelRoot.SetActive(false);
		SequenceChapterComplete.SetActive(false);
	}


    private GameObject GetGlobalGameObject(string name)
    {
        GameObject go = GameObject.Find(name);

        if (go == null)
        {
            Debug.LogWarning("Failed to find: '" + name + "' GameObject in scene!");
        }

        return go;
    }
	
	/// <summary>
	/// Logs a warning and returns null when either the object or the component is missing, so
	/// callers get null rather than an exception.
	/// </summary>
	private T GetGlobalComponent<T>(string name) where T : Component
	{
		GameObject obj = GameObject.Find(name);

        if (obj == null)
        {
            Debug.LogWarning("Failed to find: '" + name + "' GameObject in scene!");
            return null;
        }

		T component = obj.GetComponent<T>();

        if (component == null)
        {
            Debug.LogWarning("Failed to get: '" + typeof(T).FullName + "' component from gameobject " + obj.name + "!");
            return null;
        }

		return component;
	}
	
	void Awake()
	{
		if(localisationData == null)
		{
			localisationData = (GameLocalisationData)Resources.Load("Localisation/GameLocalisationData");
			localisationData.Setup();
		}
		
		// Whichever object named "GameController" is found first becomes the instance; any other
		// copy destroys itself before Prepare runs.
		if (Instance != this)
		{
			Debug.LogWarning("GameController already exists, destroying clone!");
			Destroy(gameObject);
			return;
		}
		
		// increase gravity
		Physics.gravity = Vector3.down * 52;
		
		Prepare();

		_sequenceChapterComplete.SetActive(false);
		MenuCredits.gameObject.SetActive(false);

        // The title menu is hidden, and OnGameInitialise then jumps straight to the level's start
        // puzzle.
        if (debugIgnoreAttainment)
        {
			_menuTitle.SetActive(false);
        }

	}

    void Start()
    {
        OnGameInitialise();
		
		StartCoroutine(WaitForThing());
    }
	
	IEnumerator WaitForThing ()
	{
		yield return new WaitForSeconds(0.2f);	
	}

    private static int kLevelIndexMainMenu = 1;
    private static int kLevelIndexPuzzles = 2;

	/// <summary>
	///  WHEN LEVEL IS LOADED FROM THE EDITOR LEVEL SELECT
	/// </summary>
	public void OnTestModeBegan()  
	{
		animationTestMode = true;
	}

	public void OnTestModeEnded()
	{
		animationTestMode = false;
	}
	
	/// <summary>
	/// Sources silenced by the last pause; emptied again when the level resumes.
	/// </summary>
	private readonly List<SoundData> playingSources = new List<SoundData>(); 
	
	/// <summary>
	/// Runs when the camera has faded to black. The pause flag decides which way to go: pause if
	/// set, resume if it is cleared while the pause menu is shown, and nothing otherwise.
	/// </summary>
	public void FadeComplete()
	{
		if (_paused)
		{
			if (PlayerController.IsGrabbingTKObject)
			{
				PlayerController.DropTKObject();
			}
			
			// With the level hidden, nothing is frozen and the pause menu is not shown.
			if (LevelRoot.activeSelf)
			{
				AudioSource[] allSources = GameObject.FindObjectsOfType<AudioSource>();
				
				foreach (var source in allSources)
				{
					if (source.isPlaying)
					{
						this.playingSources.Add(new SoundData(source, source.pitch, source.transform.parent));
						// Moving the source to the scene root keeps it from being deactivated with
						// LevelRoot below, and pitch 0 holds it in place.
						source.transform.parent = null;
						source.pitch = 0;
					}
				}
				
	
				foreach (var anim in animationsToPause)
				{
					var clipData = new Dictionary<AnimationClip, AnimData>();
					// Add throws on a key that is already present, so each pause must be followed
					// by the resume branch, which clears this dictionary, before the next pause.
					animDataByAnim.Add(anim, clipData);
					
					foreach (AnimationState state in anim)
					{
						// Only running clips outside nonPausedClips are frozen; if a clip has
						// several states, the first state's speed and time are the ones kept.
						if (state.enabled && !nonPausedClips.Contains(state.clip))
						{
							if(!clipData.ContainsKey(state.clip))
							{
								clipData.Add(state.clip, new AnimData(state.speed, state.time));	
							}
							
							state.speed = 0;
						}
					}
				}
				
				LevelRoot.SetActive(false);
				
				MenuPause.Show(true);
			}
		}
		else if (MenuPause.container.activeSelf)
		{
			LevelRoot.SetActive(true);
			SubtitleContainer.gameObject.SetActive(true);
			
			foreach (var data in this.playingSources)
			{
				data.source.transform.parent = data.parent;
				data.source.pitch = data.pitch;
			}
			
			playingSources.Clear(); 				
			

			
			foreach (var anim in animationsToPause)
			{
				var clipData = animDataByAnim[anim];
				
				foreach (AnimationState state in anim)
				{
					AnimData data;
					// States with no saved entry, such as clips that were not running at pause,
					// are left as they are.
					if (!nonPausedClips.Contains(state.clip) && clipData.TryGetValue(state.clip, out data))
					{
						state.speed = data.speed;
						state.time = data.time;
						state.enabled = true;
					}
				}
			}
			
			animDataByAnim.Clear();

			MenuPause.Show(false);

            SubtitleContainer.gameObject.SetActive(true);

		}
		else
		{
			// Resumed from a pause that hid nothing (the level was not showing): only the
			// subtitles that Pause hid come back.
			SubtitleContainer.gameObject.SetActive(true);
		}
	}

	public bool paused
	{
		get { return _paused; }
		set
		{
			if (value)
			{
				Pause();
			}
			else
			{
				Resume();
			}
		}
	}

	/// <summary>
	/// Sets the flag before the fade, so FadeComplete takes the pause branch when the screen turns
	/// black; calling it while already paused does nothing.
	/// </summary>
	public void Pause()
	{
		if (!_paused)
		{
			_paused = true;
			CameraFader.FadeOut(0.25f);
			CameraFader.OnEventFadedToBlack = FadeComplete;
			SubtitleContainer.gameObject.SetActive(false);
            TutorialDisplay.OnPause(true);

		}
	}

    /// <summary>
    /// Uses the same fade-out as Pause; the cleared flag is what makes FadeComplete restore the
    /// level.
    /// </summary>
    public void Resume()
    {
		if (_paused)
		{
			_paused = false;
			CameraFader.FadeOut(0.25f);
			CameraFader.OnEventFadedToBlack = FadeComplete;
			
			TutorialDisplay.OnPause(false);

		}
    }

	private int _puzzleIndex;
	
    public void ShowRoomMenu()
    {
        // The bool test on a Unity object also covers a level root that was never found.
        if (LevelRoot)
        {
            LevelRoot.SetActive(false);
        }

        MenuRoom.SetActive(true);
        GameController.TutorialDisplay.ClearTutorial();
    }

    public void ShowRoomPuzzle()
    {
        if (LevelRoot)
        {
            LevelRoot.SetActive(true);
        }

        MenuRoom.SetActive(false);
    }

    public void OnGameInitialise()
    {
        // Runs once per controller; later calls return at once.
        if (_isInitialised)
        {
            return;
        }

        _isInitialised = true;

        if (debugIgnoreAttainment)
        {
            PuzzleIndex = LevelController.StartPuzzleIndex;
            return;
        }        
        
        Attainment.Load();
    }

    /// <summary>
    /// False until a puzzle-scene load operation exists, then true once it has finished.
    /// </summary>
    public bool CanShowMenu
    {
        get
        {
            if (_asyncOpPuzzlesLoaded == null)
            {
                return false;
            }

            return _asyncOpPuzzlesLoaded.isDone;
        }
    }

    public void OnGameNew()
    {
        // Clears the stored progress and reloads it, so the new game starts from empty attainment
        // at puzzle 0.
        global::Attainment.Clear();
        _attainment.Load();

        LoadPuzzleScene(0);
    }

    public void OnGameContinue()
    {
        // A negative saved index is raised to 0, e.g. -1 loads puzzle 0.
        LoadPuzzleScene(Mathf.Max(Attainment.CurrentPuzzleIndex, 0));
    }

    public void OnPuzzleSetSelect(int puzzleSet)
    {
        LoadPuzzleScene(puzzleSet);
    }

	public void Reset()
	{
		// Reloads the current scene in the background; ResetForceNow reloads it at once.
		Application.LoadLevelAsync(Application.loadedLevelName);
	}
	
	public void ResetForceNow()
	{
		Application.LoadLevel(Application.loadedLevelName);
	}

    public void LoadLevel(string levelName)
    {
    }
	
	public void LoadLevelShow()
	{
		// Lets a pending background level load switch scenes; needs that operation to have been
		// started.
		_asyncOpLevelLoad.allowSceneActivation = true;
	}

    void LoadPuzzleScene(int puzzleIndex)
    {
        // The coroutine runs to its first yield before LevelRoot is activated on the next line, so
        // the level is active during the two-frame wait.
        StartCoroutine(WaitFrameForLevelLoad(puzzleIndex));
        LevelRoot.SetActive(true);
    }

    IEnumerator WaitFrameForLevelLoad(int puzzleIndex)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Hooks are fetched again with the level root active, and only then is the puzzle chosen.
        GetLevelRootControllerHooks();

        ShowRoomPuzzle();
        PuzzleIndex = puzzleIndex;	
    }
    
    /// <summary>
    ///  WHEN LEVEL IS LOADED FROM THE EDITOR LEVEL SELECT
    /// </summary>
    public void OnTestModeBegan(GameObject Object)
    {
    }
	
	/// <summary>
	/// Ignored in animation test mode. Out-of-range values log an error and keep the current
	/// puzzle; with 3 FSMs, a value of 3 or -1 changes nothing. Otherwise the old FSM is disabled
	/// and the new one enabled and sent "OnPuzzleStart"; setting the same index sends that event
	/// again.
	/// </summary>
	public int PuzzleIndex
	{
		get { return _puzzleIndex; }
      	set
       	{
			if (animationTestMode)
			{
				return;
			}

            var puzzleFSMs = LevelController.puzzleFSMs;
            int nextPuzzle = value;

			if (nextPuzzle < 0 || nextPuzzle >= puzzleFSMs.Length)
			{
				Debug.LogError("Attempting to index puzzle that does not exist!");	
				return;
			}
			
			puzzleFSMs[_puzzleIndex].enabled = false;
			_puzzleIndex = nextPuzzle;
			puzzleFSMs[_puzzleIndex].enabled = true;

			LevelController.puzzleFSMs[_puzzleIndex].SendEvent("OnPuzzleStart");
		}		
	}

	/// <summary>
	/// Set by OnTestModeBegan and cleared by OnTestModeEnded; while true, PuzzleIndex cannot be
	/// changed.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private bool animationTestMode = false; 

    #region Oculus Functions
	[DllImport("OculusPlugin", EntryPoint = "OVR_VrModeParms_SetCpuLevel")]
	private static extern void OVR_VrModeParms_SetCpuLevel(int cpuLevel);

	[DllImport("OculusPlugin", EntryPoint = "OVR_VrModeParms_SetGpuLevel")]
	private static extern void OVR_VrModeParms_SetGpuLevel(int gpuLevel);

	[DllImport("OculusPlugin", EntryPoint = "OVR_VrModeParms_SetAllowPowerSave")]
	private static extern void OVR_VrModeParms_SetAllowPowerSave(bool allow);

	[DllImport("OculusPlugin", EntryPoint = "OVR_IsPowerSaveActive")]
	private static extern bool OVR_IsPowerSaveActive();
	#endregion Oculus Functions
	
	private bool _isInitialised;
	private bool _paused;
	/// <summary>
	/// Background load that LoadLevelShow lets activate.
	/// </summary>
	private AsyncOperation _asyncOpLevelLoad;
	/// <summary>
	/// Checked by CanShowMenu; the menu stays unavailable while this is null.
	/// </summary>
	private AsyncOperation _asyncOpPuzzlesLoaded;
	
	
	


}

/*
 * Cycles textures into the _BlendTex slot of the renderer's first material, choosing the sequence
 * by the game controller's current puzzle index. Awake loads every frame's textures from Resources
 * and maps each sequence to its puzzle. While the game is not paused, Update resets on a puzzle
 * change, counts switchTime down, and at zero shows the current frame and advances with
 * wraparound. A puzzle with no sequence, or one not started automatically, shows failsafeTexture
 * and enables the PlayMaker FSM until DoSwitch starts the sequence.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextureSwitcher : CoroutinePausable
{
    [System.SerializableAttribute]
    public class TextureWithSwitchTime
    {
        public string texName;
        public float switchTime;
        /// <summary>
        /// Keyed by "Touch", "GamePad" and "GearVrRemote" for platform-dependent textures, or by
        /// "Default" otherwise. Filled in Awake.
        /// </summary>
        public Dictionary<string, Texture> dict = new Dictionary<string, Texture>();
		public bool platformDependent = false;
    }

    private Material tvMat;
    private float switchTime;
    public int currentPuzzle = -1;
    public int numFramesInCurrent = 0;
    public int frameInCurrent = 0;
    private bool animateScreen = false;
    public PlayMakerFSM screenFSM;
    public Texture failsafeTexture;
    
    [System.Serializable]
    public class TVAnim
    {
        public List<TextureWithSwitchTime> textures;
        public int displayOnPuzzle = 0;
        public bool startAutomatically = true;
    }

    public List<TVAnim> anims = new List<TVAnim>();
    public Dictionary<int, TVAnim> puzzleTriggers = new Dictionary<int, TVAnim>();

    void Awake()
    {

        tvMat = GetComponent<Renderer>().materials[0];

        foreach (TVAnim tvAnim in anims)
        {
            // If two sequences share a displayOnPuzzle value, the later one in the list replaces
            // the earlier.
            puzzleTriggers[tvAnim.displayOnPuzzle] = tvAnim;

            //Load each texture from resource folder
            foreach (TextureWithSwitchTime t in tvAnim.textures)
            {
				if(t.platformDependent)
				{
	                // Resources.Load yields null for a missing asset. Update then falls back to
	                // failsafeTexture.
	                t.dict.Add("Touch", (Texture)Resources.Load("TV Instructions/TouchPad/" + t.texName, typeof(Texture2D)));
	                t.dict.Add("GamePad", (Texture)Resources.Load("TV Instructions/Controller/" + t.texName, typeof(Texture2D)));
	                t.dict.Add("GearVrRemote", (Texture)Resources.Load("TV Instructions/GearVrRemote/" + t.texName, typeof(Texture2D)));
				}
				else
				{
					t.dict.Add("Default",(Texture)Resources.Load("TV Instructions/" + t.texName, typeof(Texture2D)));
				}
            }
        }
        
        screenFSM.enabled = false;
    }

    void Update()
    {
        if (GameController.Instance.paused)
            return;

        // On a puzzle change, running coroutines stop and the frame index restarts at 0 before the
        // new sequence is chosen.
        if (GameController.Instance.PuzzleIndex != currentPuzzle)
        {
            StopAllCoroutines();

            frameInCurrent = 0;
            screenFSM.enabled = false;
        
            currentPuzzle = GameController.Instance.PuzzleIndex;
            if (puzzleTriggers.ContainsKey(currentPuzzle))
            {
				numFramesInCurrent = puzzleTriggers[currentPuzzle].textures.Count;

				if(puzzleTriggers[currentPuzzle].startAutomatically)
				{
					// The countdown starts from the first frame's own switchTime, so the previous
					// texture stays until it expires. Each frame is then shown for its own
					// switchTime.
					switchTime = puzzleTriggers[currentPuzzle].textures[frameInCurrent].switchTime;
					animateScreen = true;
				}
				else
				{
					screenFSM.enabled = true;
					animateScreen = false;
				}
            }
            else
            {
                screenFSM.enabled = true;
                animateScreen = false;
            }
        }

        // Clamped at zero, so a long pause in animation cannot push the timer negative.
        switchTime = Mathf.Max(switchTime - Time.deltaTime, 0);
        if (switchTime <= 0 && animateScreen)
        {
			Texture result = null;
			if(puzzleTriggers[currentPuzzle].textures[frameInCurrent].platformDependent)
			{
	            // An input type not listed leaves result null, so failsafeTexture is shown.
	            switch (PlayerController.controlInputType)
	            {
	                case PlayerController.InputType.Touch:
	                    result = puzzleTriggers[currentPuzzle].textures[frameInCurrent].dict["Touch"];
	                    break;
	                case PlayerController.InputType.GamePad:
	                    result = puzzleTriggers[currentPuzzle].textures[frameInCurrent].dict["GamePad"];
	                    break;
	                case PlayerController.InputType.GearVRController:
	                    result = puzzleTriggers[currentPuzzle].textures[frameInCurrent].dict["GearVrRemote"];
	                    break;
	                default:
	                    break;
	            }
			}
			else
				result = puzzleTriggers[currentPuzzle].textures[frameInCurrent].dict["Default"];

            tvMat.SetTexture("_BlendTex", result != null ? result : failsafeTexture);
            switchTime = puzzleTriggers[currentPuzzle].textures[frameInCurrent].switchTime;
            frameInCurrent++;
            // With 3 frames, frameInCurrent goes 0, 1, 2 and then wraps to 0.
            if (frameInCurrent >= numFramesInCurrent)
                frameInCurrent = 0;
        }
        else if (!animateScreen)
        {
            tvMat.SetTexture("_BlendTex", failsafeTexture);
        }
    }

    /// <summary>
    /// Starts a sequence that was not started automatically. It indexes puzzleTriggers by
    /// currentPuzzle, so the current puzzle must have a sequence.
    /// </summary>
    public void DoSwitch()
    {
        screenFSM.enabled = false;
        switchTime = puzzleTriggers[currentPuzzle].textures[frameInCurrent].switchTime;
        animateScreen = true;
    }

}

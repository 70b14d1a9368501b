/*
 * Runs a puzzle level. Voice-over clips are queued per named layer and animation clips per hashed
 * id, and Update advances both queues every frame. The controller tracks objects that a puzzle
 * reset must restore, destroy, re-spawn or replace from clones. It relays puzzle begin, complete
 * and transition calls to PlayMaker FSMs held by GameController. The current PuzzleMeta decides
 * whether a reset is allowed. All queued animation clips live on one cached Animation, and all
 * voice-over layers share one AudioSource.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine.SceneManagement;

public class LevelController : MonoBehaviour
{
    #region Nested Classes
    
    /// <summary>
    /// Describes the active puzzle. puzzleIndex stays -1 until a caller sets it, and ANQueueClip
    /// treats index 15 as a special case.
    /// </summary>
    public class PuzzleMeta
    {
        public LookAtReceiver puzzleLookAtReceiver;
        public ShapeTargetsComplete completeListener;
        public int puzzleIndex = -1;
    }

    /// <summary>
    /// clone is an inactive copy made at registration, and ForceReset activates it in place of the
    /// original.
    /// </summary>
    private class CloneMeta
    {
        public GameObject clone;
        public GameObject original;
    }

    /// <summary>
    /// layer holds the hash of id and is also used as the AnimationState layer. delay counts down
    /// in Update before the clip starts, and OnEventComplete runs when Update retires the clip.
    /// </summary>
    public class ANClip
    {
        public AnimationClip data;
        public string id;
        public int layer;
        public bool reverse;
        public ANType type = ANType.Sequence;
        public float delay = 0f;
        public Action OnEventComplete;
    }

    /// <summary>
    /// delay counts down in Update before the clip plays, and clipComplete runs when Update
    /// dequeues the clip after the AudioSource stops.
    /// </summary>
    public class VOClip
    {
        public AudioClip clip;
        public string layer;
        public VOType type = VOType.Sequence;
        public float delay = 0f;
        public Action clipComplete;
        public string subtitleName;
    }

    #endregion

    #region Serialized Fields
    /// <summary>
    /// Impulse strength handed to TennisBall.Launch in FireBall.
    /// </summary>
    public float strength = 20.0f;
    public int StartPuzzleIndex = 0;
    public PlayMakerFSM[] puzzleFSMs;
    public Transform defaultAnimSoundPoint;
    #endregion

    #region Static Methods, Fields, Properties

    private static Dictionary<int, string> mapPuzzleKeys;
    private static Dictionary<int, string> mapPuzzleNumbers;

    /// <summary>
    /// Matches the 27 entries, indices 0 to 26, in both maps below. Any other index makes the two
    /// lookups throw KeyNotFoundException.
    /// </summary>
    public static int GetPuzzleCount() { return 27; }
    public static string GetPuzzleKeyFromPuzzleIndex(int index) { return mapPuzzleKeys[index]; }
    public static string GetPuzzleNumberFromPuzzleIndex(int index) { return mapPuzzleNumbers[index]; }

	/// <summary>
	/// Fills both maps once, before first use. Indices run through groups of five, four, four,
	/// four, four and six puzzles, so index 9 maps to key "puzzle3a" and number "3:1".
	/// </summary>
	static LevelController()
	{
		mapPuzzleKeys = new Dictionary<int, string>()
		{
			{  0, "puzzle1a" },
			{  1, "puzzle1b" },
			{  2, "puzzle1c" },
			{  3, "puzzle1d" },
			{  4, "puzzle1e" },

			{  5, "puzzle2a" },
			{  6, "puzzle2b" },
			{  7, "puzzle2c" },
			{  8, "puzzle2d" },

			{  9, "puzzle3a" },
			{ 10, "puzzle3b" },
			{ 11, "puzzle3c" },
			{ 12, "puzzle3d" },

			{ 13, "puzzle4a" },
			{ 14, "puzzle4b" },
			{ 15, "puzzle4c" },
			{ 16, "puzzle4d" },

			{ 17, "puzzle5a" },
			{ 18, "puzzle5b" },
			{ 19, "puzzle5c" },
			{ 20, "puzzle5d" },

			{ 21, "puzzle6a" },
			{ 22, "puzzle6b" },
			{ 23, "puzzle6c" },
			{ 24, "puzzle6d" },
			{ 25, "puzzle6e" },
			{ 26, "puzzle6f" },
        };
	   mapPuzzleNumbers = new Dictionary<int, string>()
		{
			{  0, "1:1" },
			{  1, "1:2" },
			{  2, "1:3" },
			{  3, "1:4" },
			{  4, "1:5" },

			{  5, "2:1" },
			{  6, "2:2" },
			{  7, "2:3" },
			{  8, "2:4" },
			
			{  9, "3:1" },
			{ 10, "3:2" },
			{ 11, "3:3" },
			{ 12, "3:4" },

			{ 13, "4:1" },
			{ 14, "4:2" },
			{ 15, "4:3" },
			{ 16, "4:4" },

			{ 17, "5:1" },
			{ 18, "5:2" },
			{ 19, "5:3" },
			{ 20, "5:4" },

			{ 21, "6:1" },
			{ 22, "6:2" },
			{ 23, "6:3" },
			{ 24, "6:4" },
			{ 25, "6:5" },
			{ 26, "6:6" },
		};
	}

    #endregion

    #region VO Controls

    /// <summary>
    /// Each layer keeps its own queue, but all layers play through the single voSource. Starting a
    /// clip on one layer therefore replaces whatever another layer was playing.
    /// </summary>
    private readonly Dictionary<string, Queue<VOClip>> voQueueByLayer = new Dictionary<string, Queue<VOClip>>();

    private AudioSource voSource;

    void Awake()
    {
        isPuzzleInSequence = false;
        // GameController.Instance must already exist when this object wakes.
        voSource = GameController.Instance.VOSource;
    }

    /// <summary>
    /// The front of a layer's queue is the clip playing or waiting to play. With playImmediatly and
    /// a non-empty queue, the queue is emptied, the source stopped and the new clip started. An
    /// undelayed clip on an empty queue starts at once, and a delayed one is left for Update to
    /// count down. With dontPlayIfQueueRequired the clip is never enqueued: it is dropped if the
    /// queue was busy, and if it plays, Update never runs its clipComplete.
    /// </summary>
    public void VOQueueClip(string layer, AudioClip clip, bool playImmediatly, VOType type, float delay, Action clipComplete, bool dontPlayIfQueueRequired = false)
    {
        VOClip vo = new VOClip();
        vo.clip = clip;
        vo.layer = layer;
        vo.type = type;
        vo.delay = delay;
        vo.clipComplete += clipComplete;

        Queue<VOClip> voQueue;
        if (!voQueueByLayer.TryGetValue(layer, out voQueue))
        {
            voQueue = new Queue<VOClip>();
            voQueueByLayer.Add(layer, voQueue);
        }

        if (playImmediatly && voQueue.Count > 0)
        {
            voQueue.Clear();
            this.VOStop();
            this.VOClipPlay(vo);
        }

        if (voQueue.Count == 0 && vo.delay <= 0)
        {
            this.VOClipPlay(vo);
        }

        if (!dontPlayIfQueueRequired)
        {
            voQueue.Enqueue(vo);
        }
    }

	/// <summary>
	/// Turning looping off lets the current pass finish; voSource then stops, and Update moves that
	/// layer's queue on.
	/// </summary>
	public void StopCurrentVOLoop()
	{
		voSource.loop = false;
	}

    /// <summary>
    /// StopAllCoroutines cancels any pending DispatchClipComplete, so only the newest clip reports
    /// completion. It also cancels a pending ResetSpawners. The subtitle key is the first nine
    /// characters of the clip name, lowercased; for a 14-character name, characters 0 to 8 are
    /// kept. Remove throws ArgumentOutOfRangeException if the name is shorter than nine characters.
    /// </summary>
    void VOClipPlay(VOClip voClip)
    {
        StopAllCoroutines();
        voSource.clip = voClip.clip;
        voSource.loop = voClip.type == VOType.Loop;
        voSource.Play();
        StartCoroutine(DispatchClipComplete(voClip.clip.length));

        string _subtitleName = string.Empty;
        _subtitleName = voClip.clip.name;
        _subtitleName = _subtitleName.Remove(9, voClip.clip.name.Length - 9);
        GameController.Instance.SubtitleContainer.DisplayText(_subtitleName.ToLower());
    }

    public void VOStop()
    {
        voSource.Stop();
    }

    public bool IsVOPlaying
    {
        get { return voSource.isPlaying; }
    }

    /// <summary>
    /// Waits one clip length in scaled time, even for a looping clip, then sends ClipComplete to
    /// VOFSM when present and always to LevelFSM.
    /// </summary>
    public IEnumerator DispatchClipComplete(float clipLength)
    {
        yield return new WaitForSeconds(clipLength);

        if (GameController.Instance.VOFSM != null)
            GameController.Instance.VOFSM.SendEvent("ClipComplete");
        GameController.Instance.LevelFSM.SendEvent("ClipComplete");
    }
    #endregion
    #region ShapeTargeting

    public bool ResetTKObjectOverride { get { return resetTKObjectOverride; } }

    public bool CurrentPuzzleComplete { get { return currentPuzzleComplete; } }

    /// <summary>
    /// Registration lists consumed by ForceReset. Add allows duplicates, and Remove drops only the
    /// first match.
    /// </summary>
    private List<Resettable> _activeResettables = new List<Resettable>();
    private List<Switch> _activeSwitchEventAnimators = new List<Switch>();
    private List<GameObject> _destroyOnReset = new List<GameObject>();
    private List<ISpawn> _spawnOnReset = new List<ISpawn>();
    /// <summary>
    /// ForceReset sets this and the next Update clears it, so scripts that run after a reset within
    /// the same frame see it true.
    /// </summary>
    [HideInInspector]
    public bool JustReset;

    private PuzzleMeta _puzzleMetaCurrent = new PuzzleMeta();

    /// <summary>
    /// Awake sets this false and OnPuzzleTransitionNext sets it true. Nothing here sets it back.
    /// </summary>
    private bool isPuzzleInSequence = false;

    private List<CloneMeta> _cloneOnReset = new List<CloneMeta>();

    public bool IsPuzzleInSequence { get { return this.isPuzzleInSequence; } }

    /// <summary>
    /// Both objects are found by absolute scene path. The protector is made dynamic, moved under
    /// the launcher group and given an impulse of 100 along the normalized direction.
    /// </summary>
    public void ExplodeTennisBallLauncherTop()
    {
        GameObject tennisLauncher = GameObject.Find("/LevelRoot/Kinematics/P6/CAGroupP6E/Launcher/SM_TennisballLauncher/TennisLauncher_Protector");
        GameObject tennisLauncherContainer = GameObject.Find("/LevelRoot/Kinematics/P6/CAGroupP6E/Launcher");
        tennisLauncher.GetComponent<Rigidbody>().isKinematic = false;
        tennisLauncher.transform.parent = tennisLauncherContainer.transform;
        tennisLauncher.GetComponent<Rigidbody>().AddForce(new Vector3(0.2f, 0.7f, -0.5f).normalized * 100f, ForceMode.Impulse);
    }

    public void DoTKGainPowerParticleEffect()
    {
        // The effect is parented to the camera, so it follows the view.
        OneShotParticleSystemManager.inst.Play("FX_TK_PowerUnlock", Vector3.zero, Quaternion.identity, Vector3.one, GameController.Instance.CameraController.transform, true);
    }

    /// <summary>
    /// Called from OnPuzzleBegan, so a reset returns each resettable to where it stood when the
    /// current puzzle began.
    /// </summary>
    public void UpdateResettablesResetPositions()
    {
        foreach(Resettable resettable in _activeResettables)
        {
            resettable.UpdateResetPosition();
        }
    }

    public void SetResettableActive(Resettable gameObject)
    {
        _activeResettables.Add(gameObject);
    }

    public void SetResettableInactive(Resettable gameObject)
    {
        _activeResettables.Remove(gameObject);
    }

    public void SetSwitchEventAnimatorActive(Switch gameObject)
    {
        _activeSwitchEventAnimators.Add(gameObject);
    }

    public void SetSwitchEventAnimatorInactive(Switch gameObject)
    {
        _activeSwitchEventAnimators.Remove(gameObject);
    }

    public void RegisterForDestroyOnReset(GameObject gameObject)
    {
        _destroyOnReset.Add(gameObject);
    }

    /// <summary>
    /// Copies the object as it is now, then hides the copy under the same parent with the same
    /// position, rotation and scale. ForceReset can then swap it in.
    /// </summary>
    public void RegisterForCloneOnReset(GameObject gameObject)
    {
        CloneMeta meta = new CloneMeta();

        meta.clone = Instantiate(gameObject);
        meta.original = gameObject;
        meta.clone.SetActive(false);
        meta.clone.transform.parent = gameObject.transform.parent;
        meta.clone.transform.position = gameObject.transform.position;
        meta.clone.transform.rotation = gameObject.transform.rotation;
        meta.clone.transform.localScale = gameObject.transform.localScale;

        _cloneOnReset.Add(meta);
    }

    /// <summary>
    /// Destroys the clone and removes only the first entry whose original matches.
    /// </summary>
    public void UnRegisterForCloneOnReset(GameObject gameObject)
    {
        for(int i = 0; i < _cloneOnReset.Count; i++)
        {
            CloneMeta meta = _cloneOnReset[i];

            if(meta.original == gameObject)
            {
                Destroy(meta.clone);
                _cloneOnReset.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// The Unity null check on original skips entries whose original has been destroyed, so their
    /// clone keeps its last pose.
    /// </summary>
    public void UpdateCloneResetPositions()
    {
        foreach(CloneMeta cloneMeta in _cloneOnReset)
        {
            if (cloneMeta.original)
            {
                cloneMeta.clone.transform.parent = cloneMeta.original.transform.parent;
                cloneMeta.clone.transform.position = cloneMeta.original.transform.position;
                cloneMeta.clone.transform.rotation = cloneMeta.original.transform.rotation;
                cloneMeta.clone.transform.localScale = cloneMeta.original.transform.localScale;
            }
        }
    }

    /// <summary>
    /// Duplicates are ignored here, so one spawner fires once per reset however often it registers.
    /// </summary>
    public void RegisterForSpawnOnReset(ISpawn spawn)
    {
        if(_spawnOnReset.Contains(spawn))
        {
            return;
        }
        _spawnOnReset.Add(spawn);
    }

    public bool IsResettableActive(Resettable gameObject)
    {
        return _activeResettables.Contains(gameObject);
    }

    public void SetResetOverride(bool resetOverride)
    {
        resetTKObjectOverride = resetOverride;
    }

    /// <summary>
    /// Resets only when CanPuzzleReset allows it. ForceReset skips that check.
    /// </summary>
    public void ResetPuzzle()
    {
        if (!CanPuzzleReset) return;

        ForceReset();
    }

    /// <summary>
    /// Order matters. Resettables are reactivated before Reset is called, registered objects are
    /// destroyed and their list cleared, and clones are activated and their list cleared. Each
    /// clone is therefore used once, and objects must register again to be restored by a later
    /// reset. Spawners run in a coroutine at the end of the frame, after the destroyed objects are
    /// gone.
    /// </summary>
    public void ForceReset()
    {
        JustReset = true;

        foreach (Resettable resettable in _activeResettables)
        {
            resettable.gameObject.SetActive(true);
            resettable.Reset();
        }

        foreach (Switch animator in _activeSwitchEventAnimators)
        {
            animator.Reset();
        }

        foreach (GameObject gameObject in _destroyOnReset)
        {
            Destroy(gameObject);
        }
        _destroyOnReset.Clear();

        foreach (CloneMeta meta in _cloneOnReset)
        {
            meta.clone.SetActive(true);
        }
        _cloneOnReset.Clear();

        StartCoroutine(ResetSpawners());
    }

    /// <summary>
    /// True whenever the override is set. Otherwise the current puzzle must have a listener that is
    /// not yet complete. Before the first OnPuzzleBegan, the default PuzzleMeta has no listener, so
    /// this is false.
    /// </summary>
    public bool CanPuzzleReset
    {
        get
        {
            if (resetTKObjectOverride)
                return true;

            return _puzzleMetaCurrent.completeListener != null &&
                   !_puzzleMetaCurrent.completeListener.complete;
        }
    }

    /// <summary>
    /// Null entries are skipped. Because a later VOClipPlay calls StopAllCoroutines, this can be
    /// cancelled before it runs.
    /// </summary>
    private System.Collections.IEnumerator ResetSpawners()
    {
        yield return new WaitForEndOfFrame();

        foreach (ISpawn spawn in _spawnOnReset)
        {
            if (spawn != null)
            {
                spawn.Spawn();
            }
        }
    }

    #endregion

    #region Unity Methods
    /// <summary>
    /// In the editor, logs every animation event that has an empty function name, with its state
    /// name and time. It can also be run from the component's context menu.
    /// </summary>
    [ContextMenu("Validate")]
    void OnValidate()
    {
        if (animationCached == null)
        {
            animationCached = GetComponent<Animation>();
        }

        foreach (AnimationState state in animationCached)
        {
            foreach (AnimationEvent eventAnimation in state.clip.events)
            {
                if (string.IsNullOrEmpty(eventAnimation.functionName))
                {
                    Debug.LogError(state.name + " has an event with no function name at " + eventAnimation.time);
                }
            }
        }
    }

    private bool resetTKObjectOverride = false;
    private bool currentPuzzleComplete = false;
    private Animation animationCached;


    /// <summary>
    /// Prefers the level root Animation from GameController over any component picked up by
    /// OnValidate, and takes it only once.
    /// </summary>
    void Update()
    {
        if (animationCached == null)
        {
            animationCached = GameController.Instance.LevelRootAnimation;
        }

        JustReset = false;

        #region Vo Queue

        // A delayed front clip counts down and plays once its delay reaches zero. For example, a
        // 0.5 second delay lasts about 30 frames at 60 fps. An undelayed front clip counts as
        // finished once the shared source is silent: its callback runs, it is dequeued, and the
        // next clip starts at once unless it has its own delay.
        foreach (KeyValuePair<string, Queue<VOClip>> kvp in voQueueByLayer)
        {
            Queue<VOClip> qVO = kvp.Value;

            if (qVO.Count == 0)
            {
                continue;
            }

            VOClip voClip = qVO.Peek();
            if (voClip.delay > 0)
            {
                voClip.delay -= Time.deltaTime;
                if (voClip.delay <= 0) VOClipPlay(voClip);
            }
            else if (!voSource.isPlaying)
            {
                if (voClip.clipComplete != null)
                {
                    voClip.clipComplete(); /// the clip is complete, so run the handler for this.
                }

                qVO.Dequeue();

                if (qVO.Count > 0)
                {
                    voClip = qVO.Peek();

                    if (voClip.delay <= 0)
                    {
                        VOClipPlay(voClip);
                    }
                }
            }
        }

        #endregion
        #region Animation Queue

        // A delayed front clip counts down and then plays. When the front clip stops playing and
        // others wait behind it, it is removed and the next one started before its callback runs.
        // When it is the last clip, a Loop clip replays, so it repeats until another clip is
        // queued behind it, while Sequence and Instant clips are removed and their callback runs.
        foreach (KeyValuePair<int, Queue<ANClip>> kvp in _animationMap)
        {
            Queue<ANClip> qAN = kvp.Value;
            if (qAN.Count == 0)
            {
                continue;
            }

            ANClip anClip = qAN.Peek();
            if (anClip.delay > 0)
            {
                anClip.delay -= Time.deltaTime;
                if (anClip.delay <= 0) _ANClipPlay(anClip);
            }
            else if (!_ANIsClipPlaying(anClip))
            {
                if (qAN.Count > 1)
                {
                    qAN.Dequeue();
                    _ANRemoveClip(anClip); //this clip is done.  
                    _ANClipPlay(qAN.Peek());

                    if (anClip.OnEventComplete != null)
                        anClip.OnEventComplete();
                }
                else
                {
                    if (anClip.type == ANType.Loop)
                    {
                        _ANClipPlay(anClip);
                    }
                    else if (anClip.type == ANType.Sequence || anClip.type == ANType.Instant)
                    {
                        qAN.Dequeue();
                        _ANRemoveClip(anClip); //this clip is done.
                        if (anClip.OnEventComplete != null)
                            anClip.OnEventComplete();
                    }
                }
            }
        }

        #endregion
    }

    #endregion

    #region Animation Queue

    /// <summary>
    /// Sequence plays once, Loop repeats while it is the last clip in its queue, and Instant
    /// samples the end pose directly.
    /// </summary>
    public enum ANType
    {
        Sequence,
        Loop,
        Instant
    }

    private enum TargetPointEffectType
    {
        E_OnlyWhenTKed,
        E_OnlyWhenReleased,
        E_Always
    }

    public enum VOType
    {
        Sequence,
        Loop,
    }

    /// <summary>
    /// Keyed by the hash of a clip id, so every clip queued under the same id shares one queue.
    /// </summary>
    Dictionary<int, Queue<ANClip>> _animationMap = new Dictionary<int, Queue<ANClip>>();

    /// <summary>
    /// With playImmediatly and a busy queue, only the front clip is kept and the waiting clips are
    /// dropped. On puzzle index 15 the new clip starts at once and is never enqueued, so Update
    /// will not run its OnEventComplete. Otherwise the front clip is put back and the new clip
    /// queued behind it, so Update starts the new clip when the front one ends.
    /// </summary>
    public void ANQueueClip(string id, AnimationClip data, bool playImmediatly, bool reverse = false, ANType type = ANType.Sequence, float delay = 0.0f, Action OnEventComplete = null)
    {
        int layer = id.GetHashCode();
        ANClip clip = new ANClip();
        clip.id = id;
        clip.data = data;
        clip.layer = layer;
        clip.reverse = reverse;
        clip.type = type;
        clip.delay = delay;
        clip.OnEventComplete += OnEventComplete;

        if (!_animationMap.ContainsKey(layer))
        {
            _animationMap[layer] = new Queue<ANClip>();
        }
        Queue<ANClip> qAN = _animationMap[layer];

        if (playImmediatly && qAN.Count > 0)
        {
            ANClip anClip = qAN.Dequeue();
            qAN.Clear();

            if (GameController.Instance.LevelController.PuzzleMetaCurrent.puzzleIndex == 15)
            {
                _ANClipPlay(clip);
                return;
            }
            else
            {
                qAN.Enqueue(anClip);
            }
        }


        if (qAN.Count == 0 && delay <= 0)
        {
            _ANClipPlay(clip);
        }

        qAN.Enqueue(clip);
    }

    /// <summary>
    /// Returns while the clip is still delayed; Update plays it after the countdown. A clip missing
    /// from the Animation is added under its asset name. Forward clips start at normalized time 0
    /// with speed 1, and reversed clips start at 1 with speed -1. Instant clips sample their end
    /// pose, 1 forward or 0 reversed, before Play.
    /// </summary>
    private void _ANClipPlay(ANClip clip)
    {
        if (clip == null) return;

        if (clip.delay > 0)
        {
            return;
        }

        if (animationCached == null)
        {
            animationCached = GameController.Instance.LevelRootAnimation;
        }

        string clipDataName = clip.data.name;
        AnimationState state = animationCached[clipDataName];
        if (state == null)
        {
            animationCached.AddClip(clip.data, clipDataName);
            state = animationCached[clipDataName];
        }

        if (clip.type != ANType.Instant)
        {
            state.layer = clip.layer;
            state.speed = clip.reverse ? -1f : 1;
            state.normalizedTime = clip.reverse ? 1 : 0;
        }
        else
        {
            state.layer = clip.layer;
            state.speed = clip.reverse ? -1f : 1;
            state.normalizedTime = clip.reverse ? 0 : 1;
            state.enabled = true;
            animationCached.Sample();
            state.enabled = false;
        }

        animationCached.Play(clipDataName);
    }

    /// <summary>
    /// Returns false for a null clip; otherwise checks by clip name.
    /// </summary>
    public bool ANIsClipPlaying(AnimationClip clipData)
    {
        if (clipData == null)
        {
            return false;
        }

        return animationCached.IsPlaying(clipData.name);
    }

    private bool _ANIsClipPlaying(ANClip clip)
    {
        return animationCached.IsPlaying(clip.data.name);
    }

    /// <summary>
    /// Removing by name deletes the AnimationState, so _ANClipPlay adds it again the next time that
    /// clip is played.
    /// </summary>
    private void _ANRemoveClip(ANClip clip)
    {
        animationCached.RemoveClip(clip.data.name);
    }

    private void _ANStopClip(ANClip clip)
    {
        animationCached.Stop(clip.data.name);
    }
    #endregion
    #region Animation Events

    /// <summary>
    /// intParameter 0 plays in both directions, 1 only forward and -1 only in reverse, compared
    /// with the sign of the state speed. stringParameter is a child path under this transform. A
    /// floatParameter of 0 means full volume, and the volume is then scaled by
    /// soundEventsVolumeMultiplier. The sound follows the found transform.
    /// </summary>
    public void PlaySoundOn(AnimationEvent data)
    {
        if (data.intParameter == 0 || data.intParameter == Math.Sign(data.animationState.speed))
        {
            AudioClip audioClip = (AudioClip)data.objectReferenceParameter;
            Transform transform = this.transform.Find(data.stringParameter);
            float volume = data.floatParameter == 0 ? 1f : data.floatParameter;

            OneShotAudioManager.inst.PlayOn(audioClip, transform, Vector3.zero, false, volume * soundEventsVolumeMultiplier);
        }
    }

    /// <summary>
    /// Same filtering as PlaySoundOn, but the sound stays at the transform's position at the moment
    /// of the event.
    /// </summary>
    public void PlaySoundAt(AnimationEvent data)
    {
        if (data.intParameter == 0 || data.intParameter == Math.Sign(data.animationState.speed))
        {
            AudioClip audioClip = (AudioClip)data.objectReferenceParameter;
            Transform transform = this.transform.Find(data.stringParameter);
            float volume = data.floatParameter == 0 ? 1f : data.floatParameter;

            OneShotAudioManager.inst.PlayAt(audioClip, transform.position, false, volume * soundEventsVolumeMultiplier);
        }
    }

    [RangeAttribute(0, 1f)]
    public float soundEventsVolumeMultiplier = 1f; // this is only here for adjustments in the editor.

    /// <summary>
    /// Passes the event's stringParameter to LevelFSM as the event name.
    /// </summary>
    public void SendLevelFSMEvent(AnimationEvent data)
    {
        GameController.Instance.LevelFSM.SendEvent(data.stringParameter);
    }
    #endregion

    #region Puzzle Support
    /// <summary>
    /// The previous listener is deactivated before the meta is swapped, and the new puzzle's
    /// look-at receiver is hidden until OnPuzzleTransitionNext. meta.completeListener must not be
    /// null. Reset positions are then snapshot from the current layout.
    /// </summary>
    public void OnPuzzleBegan(PuzzleMeta meta)
    {
        currentPuzzleComplete = false;

        if (_puzzleMetaCurrent.completeListener)
        {
            _puzzleMetaCurrent.completeListener.SetInactive();
        }

        _puzzleMetaCurrent = meta;

        if (_puzzleMetaCurrent.puzzleLookAtReceiver != null)
        {
            _puzzleMetaCurrent.puzzleLookAtReceiver.gameObject.SetActive(false);
        }
        _puzzleMetaCurrent.completeListener.SetActive();

        UpdateResettablesResetPositions();
    }

    /// <summary>
    /// Marks the puzzle complete and, when asked, stops its listener. It then notifies subscribers
    /// and saves attainment.
    /// </summary>
    public void OnPuzzleComplete(bool deactivateListeners)
    {
        currentPuzzleComplete = true;

        if (deactivateListeners)
        {
            if (_puzzleMetaCurrent.completeListener != null)
            {
                _puzzleMetaCurrent.completeListener.SetInactive();
            }
        }

        if (OnEventPuzzleComplete != null)
            OnEventPuzzleComplete();

        GameController.Instance.Attainment.Save();
    }

    /// <summary>
    /// Without a look-at receiver, OnPuzzleNext is sent to the FSMs at once. With one, the events
    /// are not sent here; the receiver is shown again instead.
    /// </summary>
    public void OnPuzzleTransitionNext()
    {
        isPuzzleInSequence = true;

        if (_puzzleMetaCurrent.puzzleLookAtReceiver == null)
        {
            GameController.Instance.LevelFSM.SendEvent("OnPuzzleNext");
            if (GameController.Instance.VOFSM != null)
                GameController.Instance.VOFSM.SendEvent("OnPuzzleNext");
        }
        else
        {
            _puzzleMetaCurrent.puzzleLookAtReceiver.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The parent is found by scene path on the first shot and reused afterwards. Each ball starts
    /// at the launch point and is launched with strength.
    /// </summary>
    public void FireBall()
    {
        GameObject tBallClone = Instantiate(tBall, tBallLaunchPosition.position, Quaternion.identity);
        if (BallParent == null)
        {
            BallParent = GameObject.Find("LevelRoot/Kinematics/P6/CAGroupP6E/BAWLZ").transform;
        }
        tBallClone.transform.parent = BallParent;
        tBallClone.GetComponent<TennisBall>().Launch(tBallLaunchPosition, strength);
    }

    public GameObject tBall;
    public Transform tBallLaunchPosition;
    private Transform BallParent;

    public void WallsReachedKillingDistance()
    {
        GameController.Instance.LevelFSM.SendEvent("Walls Reached Killing Distance");
        GameController.Instance.VOFSM.SendEvent("Walls Reached Killing Distance");
    }

    /// <summary>
    /// Also stops the current listener, so the puzzle no longer reports completion after the walls
    /// stop.
    /// </summary>
    public void WallsReachedStopDistance()
    {
        GameController.Instance.LevelFSM.SendEvent("Walls Reached Stop Distance");
        GameController.Instance.VOFSM.SendEvent("Walls Reached Stop Distance");
        if (_puzzleMetaCurrent.completeListener != null)
        {
            _puzzleMetaCurrent.completeListener.SetInactive();
        }
    }

    public PuzzleMeta PuzzleMetaCurrent
    {
        get { return _puzzleMetaCurrent; }
    }

    /// <summary>
    /// Invoked from OnPuzzleComplete after the complete flag is set.
    /// </summary>
    public Action OnEventPuzzleComplete;

    #endregion
}

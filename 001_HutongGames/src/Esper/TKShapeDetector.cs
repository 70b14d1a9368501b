/*
 * Watches a trigger volume for telekinesis-interactive objects (TKInterativeObject) of a chosen
 * shape, keeps a list of those inside, tints a child "Light" material to show its state and plays
 * audio cues. Unity trigger callbacks filter each collider through IsColliderDetectable and, when
 * suppression is on, IsColliderGrabbedWithTK, then route it to AddCollider or RemoveCollider,
 * which keep _collidersInDetector and raise OnDetectorEnter/OnDetectorExit. Active and _complete
 * are shared state: clearing Active also clears _complete, and SetDetectorColour lets both
 * override the colour it is asked for. InjectTKShape or SetComplete lock a shape in, and
 * EjectConsume deactivates the detector and then pushes out or sinks the objects it holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Esper;

namespace Esper
{
    /// <summary>
    /// Pairs a clip with the volume that is passed to OneShotAudioManager.PlayOn.
    /// </summary>
    [System.Serializable]
    public class AudioClipWithVolume
    {
        public AudioClip clip;
        public float volume;
    }
}

public class TKShapeDetector : MonoBehaviour
{
    public TKInterativeObject.ShapeType desiredType = TKInterativeObject.ShapeType.Any; //Any

    public bool suppressWhenObjectTKd = true;
    public bool returnTKObjectOnCompletion = true;
    public bool manipulateTKObjectOnCompletion = false;
    public bool acceptTKObjectEvenIfStillTKd = false;
    /// <summary>
    /// Holds every collider added and not yet exited. OnTriggerEnter skips colliders already in it,
    /// and only OnTriggerExit removes them, whereas RemoveCollider shrinks _collidersInDetector
    /// alone.
    /// </summary>
    private HashSet<UnityEngine.Collider> colliders = new HashSet<Collider>();
    public Color colorInactive = new Color(255, 255, 255, 1);
    public Color colorActive = new Color(0, 0, 255, 1);
    public Color colorAccepted = new Color(0, 255, 0, 1);
    public Color colorRejected = new Color(255, 0, 0, 1);
    private Material lightMaterial;
    public bool AcceptObjects = true;
    /// <summary>
    /// World units a consumed object is tweened downward in EjectConsume.
    /// </summary>
    public float HACK_LerpFix = 0.75f;
    /// <summary>
    /// When true, an object is detectable only if its forward axis is within about 26 degrees of
    /// the world X axis in either direction, because |dot| must be at least 0.9 and acos(0.9) is
    /// about 25.8 degrees.
    /// </summary>
    public bool p6FwallCrusher = false;
    public AudioClipWithVolume audioAccepted;
    public AudioClipWithVolume audioRejected;
    public AudioClipWithVolume audioEject;
    public AudioClipWithVolume audioConsume;
    /// <summary>
    /// After any cue sent through PlayAudioClip, further PlayAudioClip cues are muted for this many
    /// seconds.
    /// </summary>
    public float audioDisableTime = 0.5f;

    public TKTargetPoint targetHelper;

    // Private
    private List<UnityEngine.Collider> _collidersInDetector = new List<Collider>();
    private TKInterativeObject _tkObjectDetected;
    /// <summary>
    /// Caches GetComponent results per collider, null results included, so a collider is looked up
    /// once until it exits.
    /// </summary>
    private Dictionary<Collider, TKInterativeObject> _interactiveByCollider = new Dictionary<Collider, TKInterativeObject>();
    public Vector3 tkEjectForceLinear;
    public Vector3 tkEjectForceAngular;
    private bool _isActive;
    private bool _complete;

    public delegate void DetectorEvent(Collider other);

    public DetectorEvent OnDetectorEnter;
    public DetectorEvent OnDetectorExit;

    public bool audioDisabled = false;

    // Methods

    public IEnumerator DisableAudioForSeconds(float time) {
        // This only starts from PlayAudioClip, which checks audioDisabled first, so a second mute
        // cannot begin while one is pending.
        audioDisabled = true;
        yield return new WaitForSeconds(time);
        audioDisabled = false;
    }

    void PlayAudioClip(AudioClipWithVolume awv) {
        if (!audioDisabled) {
            OneShotAudioManager.inst.PlayOn(awv.clip, transform, Vector3.zero, false, awv.volume, 1.0f);
            StartCoroutine(DisableAudioForSeconds(audioDisableTime));
        }
    }

    public void Start()
    {
        // Without a direct child named "Light", lightMaterial stays null, colour changes do
        // nothing and Active always reads true.
        var lightObject = transform.Find("Light");
        if (lightObject != null)
        {
            lightMaterial = lightObject.GetComponent<Renderer>().material;
        }

        // When none is assigned, the first direct child that carries a TKTargetPoint is used.
        if (targetHelper == null) {
            foreach (Transform child in transform) {
                TKTargetPoint tk = child.gameObject.GetComponent<TKTargetPoint>();
                if (tk != null) {
                    targetHelper = tk;
                    break;
                }
            }
        }

        // This goes through the setter, so it also clears _complete and shows colorInactive.
        Active = false;
    }

    public void Update() 
    {
        // Destroyed colliders compare equal to null in Unity, so they are pruned every frame
        // before counts or FirstTKInteractiveInList can see them.
        _collidersInDetector.RemoveAll(collider => collider == null);
    }

    void oniTweenFinish(GameObject obj) {
        obj.GetComponent<Rigidbody>().isKinematic = false;
        obj.SetActive(false);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!Active || !AcceptObjects)
            return;

        if(!IsColliderDetectable(other)) {
            // A TK object that fails the shape or orientation filter flashes the rejected colour
            // and sound, but only while nothing is held inside.
            if(IsColliderTKObject(other) && _collidersInDetector.Count == 0) {
                SetDetectorColour(colorRejected);
                PlayAudioClip(audioRejected);
            }
            return;
        }

        if (colliders.Contains(other))
            return;

        // Until a shape is locked in, the object the player is holding is not accepted. Once
        // _complete is set, any detectable object is added.
        if (suppressWhenObjectTKd && !_complete)
        {
            if (!IsColliderGrabbedWithTK(other))
                AddCollider(other);
        }
        else
        {
            AddCollider(other);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (!Active || !AcceptObjects)
            return;

        if(!IsColliderDetectable(other))
            return;

        if (suppressWhenObjectTKd && !_complete)
        {
            // This runs every physics step, so picking up an object that is inside removes it and
            // releasing it adds it back on the next step.
            if (IsColliderGrabbedWithTK(other))
                RemoveCollider(other);

            if (!IsColliderGrabbedWithTK(other) && !IsColliderDetected(other))
                AddCollider(other);
        }
        else if (!IsColliderDetected(other))
            AddCollider(other);
    }

    void OnTriggerExit(Collider other)
    {
        if (other == null) {
            return;
        }

        // The check runs before removal, so it fires for colliders that were never added, such as
        // a rejected shape, and clears the rejected tint. RemoveCollider resets the colour for
        // added ones.
        if (_collidersInDetector.Count == 0)
            SetDetectorColour(colorActive);

        RemoveCollider(other);
        // Dropping the cache entry means a collider that comes back is looked up again.
        _interactiveByCollider.Remove(other);
        colliders.Remove(other);
    }

    // Reset the amount detecting when disabled
    void OnDisable()
    {
        // Only the list is cleared; the colliders set and the lookup cache keep their entries.
        _collidersInDetector.Clear();
    }

    /// <summary>
    /// This is the shape-agnostic form of IsColliderDetectable and fills the same cache.
    /// </summary>
    bool IsColliderTKObject(Collider collider)
    {
        if (collider == null)
            return false;

        TKInterativeObject tko;
        if (!_interactiveByCollider.TryGetValue(collider, out tko)) {
            tko = collider.GetComponent<TKInterativeObject>();
            _interactiveByCollider.Add(collider, tko);
        }

        if (tko == null)
        {
            return false;
        }

        return true;
    }
    bool IsColliderDetectable(Collider collider)
    {
        if(collider == null) {
            return false;
        }

        TKInterativeObject tko;
        if (!_interactiveByCollider.TryGetValue(collider, out tko)) {
            tko = collider.GetComponent<TKInterativeObject>();
            _interactiveByCollider.Add(collider, tko);
        }

        if (tko == null)
        {
            return false;
        }

        // Any matches every type; otherwise the type must match exactly.
        if (desiredType != TKInterativeObject.ShapeType.Any && tko.type != desiredType)
        {
            return false;
        }

        if (p6FwallCrusher) {
            float dot = Mathf.Abs (Vector3.Dot (tko.transform.forward, Vector3.left));
            if (dot < 0.9f) {
                return false;
            }
        }

        return true;
    }

    bool IsColliderGrabbedWithTK(Collider collider)
    {
        // With this flag set, held objects count as not held, so suppression never blocks them.
        if(acceptTKObjectEvenIfStillTKd)
            return false;

        if (!GameController.Instance.PlayerController.IsGrabbingTKObject)
            return false;

        return collider.gameObject == GameController.Instance.PlayerController.TKObject;
    }

    public bool IsColliderDetected(Collider collider)
    {
        return _collidersInDetector.Contains(collider);
    }

    /// <summary>
    /// Expects an object to have been detected first. _complete forces the accepted colour and
    /// turns off telekinesis on that object.
    /// </summary>
    public void SetComplete() {
        _complete = true;
        _tkObjectDetected.TKAllowed = false;
    }

    public void EjectConsume() {
        // Deactivating first clears _complete and lets _tkObjectDetected be grabbed again, even
        // when no manipulation follows.
        Active = false;

        if (!manipulateTKObjectOnCompletion)
            return;

        bool ejectedOne = false;
        bool consumedOne = false;

        // Each TK object inside is either given velocity-change impulses, which ignore mass, or
        // made kinematic, sunk HACK_LerpFix units over 0.65 s and hidden at 0.75 s, after its
        // tween has ended.
        foreach (Collider collider in _collidersInDetector) {
            if (!IsColliderTKObject(collider))
                continue;

            if (returnTKObjectOnCompletion) {
                ejectedOne = true;

                collider.gameObject.GetComponent<Rigidbody>().AddForce(tkEjectForceLinear, ForceMode.VelocityChange);
                collider.gameObject.GetComponent<Rigidbody>().AddTorque(tkEjectForceAngular, ForceMode.VelocityChange);

                if (targetHelper != null) {
                    targetHelper.gameObject.SetActive(false);
                }
            } else {
                consumedOne = true;
                collider.gameObject.GetComponent<Rigidbody>().isKinematic = true;

                GameObject m = collider.gameObject;
                LeanTween.move(m, m.transform.position + Vector3.down * HACK_LerpFix, 0.65f).setEase(LeanTweenType.easeInOutSine);
                LeanTween.delayedCall(0.75f, () => {
                    collider.gameObject.SetActive(false);
                });
            }
        }

        // At most one eject sound and one consume sound play, however many objects were handled.
        if (ejectedOne) {
            PlayAudioClip(audioEject);
        }

        if (consumedOne) {
            PlayAudioClip(audioConsume);
        }
    }

    /// <summary>
    /// Places a shape from code: marks it complete, makes it untouchable by telekinesis, and clears
    /// both event delegates so no later enter or exit callbacks fire.
    /// </summary>
    public void InjectTKShape(TKInterativeObject tkio) {
        Active = true;
        _complete = true;
        _tkObjectDetected = tkio;
        _tkObjectDetected.TKAllowed = false;
        OnDetectorEnter = null;
        OnDetectorExit = null;
        SetDetectorColour(colorAccepted);
    }

    public bool Active
    {
        get {
            // Return as if active if nothing found
            if (lightMaterial != null)
                return _isActive;
            return true;
        }
        // Turning off clears _complete before the colour is set, so SetDetectorColour shows
        // colorInactive rather than colorAccepted.
        set
        {
            _isActive = value;

            if(!_isActive) {
                _complete = false;
            }

            SetDetectorColour(colorActive);

            if(!_isActive && _tkObjectDetected != null) {
                _tkObjectDetected.TKAllowed = true;
            }
        }
    }

    /// <summary>
    /// Precedence is: no material, nothing happens; inactive gives colorInactive; complete gives
    /// colorAccepted; otherwise the requested colour is used.
    /// </summary>
    void SetDetectorColour(Color color) {
        if (lightMaterial == null)
            return;

        if(!Active) {
            lightMaterial.color = colorInactive;
            return;
        }

        if(_complete) {
            lightMaterial.color = colorAccepted;
            return;
        }

        lightMaterial.color = color;
    }

    void AddCollider(Collider collider)
    {
        colliders.Add(collider);
        SetDetectorColour(colorAccepted);
        _collidersInDetector.Add(collider);
        // This is always the first collider in insertion order, not necessarily the one just
        // added.
        _tkObjectDetected = FirstTKInteractiveInList;
        if (!_complete) {
            // This bypasses PlayAudioClip, so the accepted sound ignores the audioDisabled mute,
            // and it plays only before completion.
            OneShotAudioManager.inst.PlayOn(audioAccepted.clip, transform, Vector3.zero, false, audioAccepted.volume, 1.0f);
        }
        if (OnDetectorEnter != null)
            OnDetectorEnter(collider);
    }

    void RemoveCollider(Collider collider)
    {
        // The colour resets even if the collider was not in the list, but the exit event fires
        // only when something was actually removed.
        SetDetectorColour(colorActive);

        if(_collidersInDetector.Remove(collider)) {
            if(OnDetectorExit != null)
                OnDetectorExit(collider);
        }
    }

    TKInterativeObject FirstTKInteractiveInList
    {
        get {
            if (_collidersInDetector.Count == 0)
                return null;

            // A destroyed first entry yields null until Update prunes it.
            if (_collidersInDetector[0] == null) {
                return null;
            }

            return _collidersInDetector[0].GetComponent<TKInterativeObject>();
        }
    }

    public UnityEngine.Collider[] CollidersInDetector
    {
        // Returns a copy, so callers cannot change the internal list.
        get { return _collidersInDetector.ToArray(); }
    }
}

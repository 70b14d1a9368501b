using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one-shot sounds at a point or on a transform, each on an AudioSource of its own that is
/// reused once its sound has finished.
/// </summary>
public class OneShotAudioManager : MonoBehaviour {

	/// <summary>
	/// Added to every TK object: plays the manager's impact sound when the object hits something
	/// hard enough, louder for faster impacts.
	/// </summary>
	public class PhysicsAudio : MonoBehaviour
	{
		void OnCollisionEnter(Collision collision)
		{
			OneShotAudioManager manager = inst;
			if (manager == null) return;

			float speed = collision.relativeVelocity.magnitude;
			if (speed < manager.impactMinSpeed) return;

			float volume = Mathf.Clamp01((speed - manager.impactMinSpeed) / (manager.impactMaxSpeed - manager.impactMinSpeed));
			manager.PlayAt(manager.impactClip, transform.position, false, volume);
		}
	}

	private static OneShotAudioManager _inst = null;

	// Clips that PlayAt can find by name.
	public List<AudioClip> namedClips = new List<AudioClip>();

	public AudioClip impactClip;
	// Impacts slower than this are silent; from impactMaxSpeed on they play at full volume.
	public float impactMinSpeed = 1f;
	public float impactMaxSpeed = 10f;

	private readonly List<AudioSource> sources = new List<AudioSource>();

	public static OneShotAudioManager inst
	{
		get
		{
			// Found lazily per scene, and can return null with a warning.
			if (_inst == null)
			{
				_inst = FindObjectOfType<OneShotAudioManager>();
				if (_inst == null)
				{
					Debug.LogWarning("No OneShotAudioManager could be found!");
				}
			}
			return _inst;
		}
		private set
		{
			if (_inst == null)
			{
				_inst = value;
			}
			else if (value != _inst)
			{
				Debug.LogWarning("Duplicate OneShotAudioManager. Deleting copy");
				Destroy(value);
			}
		}
	}

	void Awake()
	{
		inst = this;
	}

	/// <summary>
	/// Plays clip at a world position. spatialBlend 0 plays it flat (2D), 1 fully positioned (3D).
	/// With a parent the sound follows it. A null clip plays nothing and returns null.
	/// </summary>
	public AudioSource PlayAt(AudioClip clip, Vector3 position, bool loop, float volume, float pitch = 1f, float spatialBlend = 1f, Transform parent = null)
	{
		if (clip == null) return null;

		AudioSource source = GetSource();
		source.transform.parent = parent != null ? parent : transform;
		source.transform.position = position;
		return Play(source, clip, loop, volume, pitch, spatialBlend);
	}

	/// <summary>
	/// Plays the clip of that name from namedClips; an unknown name plays nothing.
	/// </summary>
	public AudioSource PlayAt(string clipName, Vector3 position, bool loop, float volume, float pitch)
	{
		AudioClip clip = namedClips.Find(c => c != null && c.name == clipName);
		return PlayAt(clip, position, loop, volume, pitch);
	}

	/// <summary>
	/// Plays clip attached to target at localOffset, so the sound moves with it.
	/// </summary>
	public AudioSource PlayOn(AudioClip clip, Transform target, Vector3 localOffset, bool loop, float volume, float pitch = 1f)
	{
		if (clip == null) return null;

		AudioSource source = GetSource();
		source.transform.parent = target;
		source.transform.localPosition = localOffset;
		return Play(source, clip, loop, volume, pitch, 1f);
	}

	AudioSource Play(AudioSource source, AudioClip clip, bool loop, float volume, float pitch, float spatialBlend)
	{
		source.clip = clip;
		source.loop = loop;
		source.volume = volume;
		source.pitch = pitch;
		source.spatialBlend = spatialBlend;
		source.Play();
		return source;
	}

	// A source is free once its sound has finished. Sources destroyed with a transform they
	// played on are dropped.
	AudioSource GetSource()
	{
		sources.RemoveAll(s => s == null);

		AudioSource source = sources.Find(s => !s.isPlaying);
		if (source == null) {
			source = new GameObject("OneShotAudio").AddComponent<AudioSource>();
			sources.Add(source);
		}
		return source;
	}
}

// Stand-in for UnityEngine's audio types (AudioSource, AudioClip): plain data, for this project's scripts; playback timing is the player loop's.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		int samples;
		int frequency;

		AudioClip() {}

		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		bool playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float time { get; set; }
		public float spatialBlend { get; set; }
		public bool isPlaying { get { return playing; } }

		// A negative pitch plays from the end backwards.
		public void Play()
		{
			time = pitch < 0f && clip != null ? clip.length : 0f;
			playing = clip != null;
		}
		public void Stop()
		{
			playing = false;
			time = 0f;
		}

		// Moves the playback position by dt scaled by pitch and stops at the clip's end unless looping.
		internal void Advance(float dt)
		{
			if (!playing || pitch == 0f) return;
			if (clip == null) {
				Stop();
				return;
			}
			float len = clip.length, t = time + dt * pitch;
			if (t >= 0f && t < len) time = t;
			else if (loop && len > 0f) time = (t % len + len) % len;
			else Stop();
		}
	}
}

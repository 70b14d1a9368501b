// Stand-in for UnityEngine's ParticleSystem: plain data, for this project's scripts; its playing time is the player loop's.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
		}

		readonly List<Particle> alive = new List<Particle>();
		bool playing;
		float elapsed;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public float startSize { get; set; } = 1f;
		public float playbackSpeed { get; set; } = 1f;
		public int maxParticles { get; set; } = 1000;
		public bool isPlaying { get { return playing; } }

		// withChildren also reaches the particle systems below this one. Playing a stopped system starts it from the beginning.
		public void Play(bool withChildren = true)
		{
			foreach (var ps in Affected(withChildren)) {
				if (!ps.playing) ps.elapsed = 0f;
				ps.playing = true;
			}
		}
		// Stops emitting; live particles stay.
		public void Stop(bool withChildren = true) { foreach (var ps in Affected(withChildren)) ps.playing = false; }
		public void Clear(bool withChildren = true) { foreach (var ps in Affected(withChildren)) ps.alive.Clear(); }

		IEnumerable<ParticleSystem> Affected(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, alive.Count);
			alive.CopyTo(0, particles, 0, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size)
		{
			alive.Clear();
			for (int i = 0; i < size && i < maxParticles; i++) alive.Add(particles[i]);
		}

		// Runs the system's time by dt * playbackSpeed and stops it after duration unless looping.
		internal void Advance(float dt)
		{
			if (!playing) return;
			elapsed += dt * playbackSpeed;
			if (!loop && elapsed >= duration) playing = false;
		}
	}
}

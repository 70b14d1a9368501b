/*
 * Each frame, in the editor too, moves every live particle to unit distance from the origin of its
 * particle coordinates and sets its velocity to the unit direction from the new position back
 * toward the old one.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode]
public class TKParticleFX : MonoBehaviour
{
    public float radius = 1.0f;

    private ParticleSystem.Particle[] _particles;

    // Use this for initialization
    void Start()
    {
        _particles = new ParticleSystem.Particle[GetComponent<ParticleSystem>().maxParticles];
    }

    // Update is called once per frame
    void Update()
    {
        int numAlive = GetComponent<ParticleSystem>().GetParticles(_particles);

        for (int i = 0; i < numAlive; ++i)
        {
            var prevPos = _particles[i].position;
            _particles[i].position = _particles[i].position.normalized;
            // A particle at (3,0,0) moves to (1,0,0) with velocity (1,0,0); one at (0.5,0,0) gets
            // velocity (-1,0,0).
            var diff = (prevPos - _particles[i].position).normalized;
            _particles[i].velocity = diff;
        }

        GetComponent<ParticleSystem>().SetParticles(_particles, numAlive);
    }
}

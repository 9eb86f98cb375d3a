/*
 * Emits impact particle bursts from a fixed pool of ten clones of this object's particle system,
 * reused in turn.
 */
using System.Collections.Generic;
using UnityEngine;

public class HitParticles : MonoBehaviour {
    private const int Poolsize = 10;

    private List<ParticleSystem> _pool;
    private int _poolCounter;
    private Vector3 _lastShootPosition = Vector3.zero;

    /// <summary>
    /// Must run before EmitHitParticles, which indexes the pool; the clones start inactive under
    /// the template's parent.
    /// </summary>
    public void CreatePool () {
        var templateParticlesSystem = GetComponent<ParticleSystem>();
        _pool = new List<ParticleSystem>(Poolsize);
        for (var i = 0; i < Poolsize; i++)
        {
            var newObj = Instantiate(templateParticlesSystem.gameObject, templateParticlesSystem.transform.position, templateParticlesSystem.transform.rotation, templateParticlesSystem.transform.parent);
            var newParticlesSystem = newObj.GetComponent<ParticleSystem>();
            newParticlesSystem.gameObject.SetActive(false);
            _pool.Add(newParticlesSystem);
        }
    }

    public void EmitHitParticles(Vector3 point, float force, Vector3 direction){
        // A hit within half a unit of the previous burst is ignored.
        if (Vector3.Distance(point, _lastShootPosition) < 0.5f) {
            return;
        }
        var ps = _pool [_poolCounter];
        var trans = ps.transform;
        trans.parent = TrackController.Instance.Root;
        trans.position = point;
        
        // LookAt takes a world point, so the burst faces along direction from the hit point.
        trans.LookAt(point + direction);
        ps.gameObject.SetActive (true);

        var em = ps.emission;
        var main = ps.main;

		// The particle count grows with force: a force of 4.7 truncates to 4, giving 7 particles,
		// and the emission rate is set to match.
		main.maxParticles = 3 + (int)force;
		em.rateOverTimeMultiplier = main.maxParticles;
        ps.Clear ();
        ps.Play ();
        _poolCounter++;
        // Wraps at ten, so the eleventh hit reuses and restarts the first system.
        if (_poolCounter >= Poolsize) {
            _poolCounter = 0;
        }
        _lastShootPosition = point;
    }
}

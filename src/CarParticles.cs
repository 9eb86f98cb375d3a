/*
 * Drives a particle system's emission rate from a distance value passed in by the caller, emitting
 * only when that value lies between -1 and 0.35. Start stores the configured rate as the target
 * and mutes emission until an update call turns it on.
 */
using UnityEngine;

public class CarParticles : MonoBehaviour
{

	public bool IsDrifingParticle = false;
	public bool IsSnow = false;

	private ParticleSystem _boardSmoke;
	private ParticleSystem.EmissionModule _boardSmokeEmission;
	private float                          _emissionRate;

	private float _targetEmission;

	private void Start()
	{
		_boardSmoke = GetComponent<ParticleSystem>();
		_boardSmokeEmission = _boardSmoke.emission;
		_emissionRate = _boardSmokeEmission.rateOverTimeMultiplier;

		_boardSmokeEmission.rateOverTimeMultiplier = 0;
		_targetEmission = _emissionRate;
	}

	public void UpdateSnowParticles(float distance, float timer)
	{
		if (distance > -1 && distance < 0.35f)
		{
			// The rate ramps with timer up to the target: timer 0.4 gives 60 percent, and from
			// timer 2/3 on it stays at the full rate.
			_emissionRate = Mathf.Min(1.5f * timer * _targetEmission, _targetEmission);
			_boardSmokeEmission.rateOverTimeMultiplier = _emissionRate;
		}
		else
		{
			_boardSmokeEmission.rateOverTimeMultiplier = 0;
		}
	}

	public void UpdateParticlesWithTimer(float distance, float timer)
	{
		if (distance > -1 && distance < 0.35f)
		{
			_emissionRate = Mathf.Min(1.5f * timer * _targetEmission, _targetEmission);
			_boardSmokeEmission.rateOverTimeMultiplier = _emissionRate;
		}
		else
		{
			_boardSmokeEmission.rateOverTimeMultiplier = 0;
		}
	}

	public void UpdateParticles(float distance, Tags.TAG groundTag)
	{
		if (distance > -1f && distance < 0.35f)
		{
			// Uses the last rate set by a timer call, or the full configured rate if none has run.
			_boardSmokeEmission.rateOverTimeMultiplier = _emissionRate;
		}
		else
		{
			_boardSmokeEmission.rateOverTimeMultiplier = 0;
		}
	}

}

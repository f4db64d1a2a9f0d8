/*
 * Pooled particle effect. Awake caches the main and emission modules and hides the object. Play
 * moves and activates it, plays a random clip when an AudioSource is set, and restarts emission.
 * It deactivates itself either through a timer set to the start lifetime, or, when
 * disableThenNoParticlesLeft is set, once Update sees zero particles and a half-second recheck
 * confirms it. Deactivating it marks it free for the pool.
 */
using UnityEngine;

public class ParticleController : InGameEffect 
{
	//Particles system
	[SerializeField]
	[GetComponentInEditor]
	private ParticleSystem particles;

	private bool disableIfNoParticles;
	
	//Audio source
	[SerializeField]
	[GetComponentInEditor]
	private AudioSource audio_Source;

	public AudioClip[] sounds;

	public bool disableByLongestLifetime;
	public bool disableThenNoParticlesLeft;
	private const float DELAY_TO_DISABLE_THEN_NO_PARTICLES = 0.5f;

	ParticleSystem.MainModule mainModule;
	ParticleSystem.EmissionModule emissionModule;

	protected override void Awake()
	{
		base.Awake();
		// Module structs are handles into the particle system, so setting fields on these cached
		// copies changes the system itself.
		mainModule = particles.main;
		emissionModule = particles.emission;

		// Starting inactive makes canBeUsed true, so the pool sees the effect as free until Play.
		gameObjectCached.SetActive (false);

		if (audio_Source != null) {
		}
	}

	public override void Play(Vector3 atPos)
    {
		transf.position = atPos;

	    if (!gameObjectCached.activeSelf)
	    {
		    gameObjectCached.SetActive(true);
	    }
	    
		if (audio_Source != null) 
		{
			if (sounds != null && sounds.Length > 0) 
			{
				audio_Source.clip = sounds[Random.Range(0, sounds.Length)];
			}
			audio_Source.Play ();
		}
		emissionModule.enabled = true;
		particles.Play();

		if(disableThenNoParticlesLeft)
		{
			disableIfNoParticles = true;
		}

		if (disableByLongestLifetime)
		{
			// For a random lifetime between two constants the larger one is used, so 0.8 to 1.5
			// seconds schedules the disable after 1.5 seconds. Curve modes schedule nothing and
			// only log a warning.
			if (mainModule.startLifetime.mode == ParticleSystemCurveMode.TwoConstants)
			{
				TimersManager.AddTimer(mainModule.startLifetime.constantMax, DisableEffect);
			}
			else if (mainModule.startLifetime.mode == ParticleSystemCurveMode.Constant)
			{
				TimersManager.AddTimer(mainModule.startLifetime.constant, DisableEffect);
			}
			else
			{
				Debug.LogWarning("Get life time from mode " + mainModule.startLifetime.mode + " currently is not supported");
			}
		}
	}

	public void SetStartSize(float startSize)
	{
		mainModule.startSize = startSize;
	}

	/// <summary>
	/// Emits the given count at once, without activating the object or starting any timers.
	/// </summary>
	public void Play(int particlesNumber)
	{
		particles.Emit(particlesNumber);
	}

	public void EnableEmission(bool enable)
	{
		emissionModule.enabled = enable;
	}
    public override void OnPause()
    {
        particles.Pause();
    }

    public override void OnResume()
    {
        particles.Play();
    }

    private void DisableEffect()
    {
		particles.Clear ();
        gameObjectCached.SetActive(false);
	    disableIfNoParticles = false;
    }

	/// <summary>
	/// The recheck disables the effect only if it is still empty; otherwise it sets the flag again
	/// so Update waits for the next empty frame.
	/// </summary>
	private void DisableIfNoParticles()
	{
		if (particles.particleCount == 0)
		{
			DisableEffect();
		}
		else
		{
			disableIfNoParticles = true;
		}
	}

	private void Update()
	{
		// The flag is cleared before scheduling, so an empty stretch schedules one timer instead
		// of one per frame.
		if (disableIfNoParticles && particles.particleCount == 0)
		{
			disableIfNoParticles = false;
			TimersManager.AddTimer(DELAY_TO_DISABLE_THEN_NO_PARTICLES, DisableIfNoParticles);
		}
	}
}

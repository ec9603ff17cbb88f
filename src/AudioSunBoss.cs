/*
 * Turns the sun boss fight's progress into music cues. Each frame while the player is in the
 * boss's universe and near it along z, Update polls SunLift's audio state. On a change,
 * HandleStageChange sets the global "mus-sunboss-stage" parameter and triggers the matching
 * universe event. Bullet callbacks, subscribed once on the first such frame, trigger the tennis
 * hit and deflect events.
 */
using UnityEngine;

public class AudioSunBoss : UniverseBehaviour
{
	public GuidReference ref_sunLift;

	public UniverseEvent evtStart;

	public UniverseEvent evtStage1;
	public UniverseEvent evtStage2;
	public UniverseEvent evtStage3;

	public UniverseEvent evtTennis;
	public UniverseEvent evtFalling;

	public UniverseEvent evtCompleted;

	public UniverseEvent evtTennisPlayerHit;
	public UniverseEvent evtTennisPlayerDeflect;
	public UniverseEvent evtTennisBossDeflect;

	SunLift.AudioState stateCurrent = SunLift.AudioState.Unknown;

	AudioParameterGlobal paramStage;

	SunLift sunlift = null;

	SunLiftBullet sunliftBullet = null;

    // Autostart setting
	public float playerBossMaxZDiff = 70;

	float bossZ;

	Universe sunliftUniverse;

    bool firstUpdate = true;

    private void Awake()
    {
		// Defers this component until SceneActivator reports the scenes loaded.
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	// Use this for initialization
	void Start()
	{
        // Without a resolved SunLift, sunlift stays null and Update never does anything.
        if(ref_sunLift.gameObject == null)
        {
            return;
        }

        sunlift = ref_sunLift.gameObject.GetComponent<SunLift>();

		// Boss z is captured once, and the range check in Update compares against this value.
		bossZ = sunlift.transform.position.z;

		paramStage = AudioSystem.instance.GetGlobalParameter("mus-sunboss-stage");
		sunliftUniverse = Universe.GetUniverseInParent(sunlift.gameObject);
	}

	void OnDestroy()
	{
	}

    /// <summary>
    /// Runs only while SunLift exists and is enabled, the current universe is the boss's, and the
    /// player is within playerBossMaxZDiff along z. For example, bossZ 100 with a limit of 70 puts
    /// a player at z 40 in range and one at z 20 out.
    /// </summary>
    void Update()
	{
		// Only run if we are playing, we are loaded, and the player is actually in range of the sun mobo
		if (sunlift != null && sunlift.enabled && Globals.warpManager.GetCurrentUniverse() == sunliftUniverse && MathUtils.Abs(Globals.player.transform.position.z - bossZ) < playerBossMaxZDiff)
		{
            // Subscribing here rather than in Start ties it to the first in-range frame;
            // firstUpdate prevents duplicate subscriptions.
            if(firstUpdate)
            {
                sunliftBullet = sunlift.GetBullet();

                sunliftBullet.OnPlayerDeflect += SunliftBullet_OnPlayerDeflect;
                sunliftBullet.OnPlayerDeflectFail += SunliftBullet_OnPlayerDeflectFail;
                sunliftBullet.OnSunBossDeflect += SunliftBullet_OnSunBossDeflect;
                sunliftBullet.OnSunBossDefeated += SunliftBullet_OnSunBossDefeated;
                sunliftBullet.OnPlayerHit += SunliftBullet_OnPlayerHit;
                sunliftBullet.OnPlayerDie += SunliftBullet_OnPlayerDie;

                firstUpdate = false;
            }
            
			// Once Completed is reached, polling stops for good.
			if (stateCurrent != SunLift.AudioState.Completed) // There are no more states after this one
			{
				SunLift.AudioState state = sunlift.GetAudioState();

				if (state != stateCurrent)
				{
					stateCurrent = state;
					HandleStageChange(stateCurrent);
				}
			}
		}
    }

	/// <summary>
	/// Reports the values behind Update's range and universe check.
	/// </summary>
	[RuntimeInfo]
	string ToDebugString()
	{
        float playerZ = Globals.player.transform.position.z;

		float distance = MathUtils.Abs(playerZ - bossZ);
		bool isWithinPlayerDistance = distance < playerBossMaxZDiff;

		Universe playerUniverse = Globals.warpManager.GetCurrentUniverse();

		return "playerZ: " + playerZ +
				"\nbossZ: " + bossZ +
				"\ndistanceZ = " + distance + 
				"\nisWithinDistance = " + isWithinPlayerDistance + 
				"\nplayerUniverse = " + playerUniverse.name +
                "\nsunUniverse = " + sunliftUniverse.name;
    }

	void SunliftBullet_OnPlayerDie()
	{
        
    }

	void SunliftBullet_OnPlayerHit()
	{
        UniverseEvent.Trigger(evtTennisPlayerHit, this, "evtTennisPlayerHit");
	}

    void SunliftBullet_OnSunBossDefeated()
	{
        
    }

    void SunliftBullet_OnSunBossDeflect()
	{
        UniverseEvent.Trigger(evtTennisBossDeflect, this, "evtTennisBossDeflect");
    }

	void SunliftBullet_OnPlayerDeflectFail()
	{
        
    }

	void SunliftBullet_OnPlayerDeflect()
	{
        UniverseEvent.Trigger(evtTennisPlayerDeflect, this, "evtTennisPlayerDeflect");
    }

	/// <summary>
	/// Open, Stage1 to Stage3 and Falling set the stage parameter to 0, 1 to 3, and 4. Tennis and
	/// Completed leave it unchanged and only fire their events.
	/// </summary>
	void HandleStageChange(SunLift.AudioState state)
	{
		switch (state)
		{
			case SunLift.AudioState.Stage1:
				paramStage.Set(1);
				UniverseEvent.Trigger(evtStage1, this, "evtStage1");
				break;

			case SunLift.AudioState.Stage2:
				paramStage.Set(2);
				UniverseEvent.Trigger(evtStage2, this, "evtStage2");
				break;

			case SunLift.AudioState.Stage3:
				paramStage.Set(3);
				UniverseEvent.Trigger(evtStage3, this, "evtStage3");
				break;

			case SunLift.AudioState.Open:
				paramStage.Set(0);
				UniverseEvent.Trigger(evtStart, this, "evtStart");
				break;

			case SunLift.AudioState.Falling:
				paramStage.Set(4);
				UniverseEvent.Trigger(evtFalling, this, "evtFalling");
				break;
			
			case SunLift.AudioState.Tennis:
				UniverseEvent.Trigger(evtTennis, this, "evtTennis");
				break;

			case SunLift.AudioState.Completed:
				UniverseEvent.Trigger(evtCompleted, this, "evtCompleted");
				break;

			default:
				break;
		}
	}
}

/*
 * Animation events call PlayFX(i), which plays every particle system of collection i when i is in
 * range. It then always fires evtStep and the rumbleStep rumble, even for an out-of-range index.
 */
using UnityEngine;


public class StepAnimationEvents : MonoBehaviour
{
	public EffectCollection[] effectCollections;
	
	[System.Serializable]
	public struct EffectCollection
	{
		public ParticleSystem[] effects;		
	}
	
	public void PlayFX(int i)
	{
		if (-1 < i && i < effectCollections.Length)
		{
			for (int j = 0; j < effectCollections[i].effects.Length; ++j)
			{
				effectCollections[i].effects[j].Play();
			}
		}
        UniverseEvent.Trigger(evtStep, this, nameof(evtStep));

        RumbleManager.Rumble(rumbleStep, this.gameObject);
    }

    public UniverseEvent evtStep;

    public RumbleSettings rumbleStep;
}

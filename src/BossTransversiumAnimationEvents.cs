/*
 * Receives animation events, which clips call by method name on this object, and forwards them to
 * the boss to toggle helicopter and pooping effects, play the take-off effect and enlarge the
 * final-form collider.
 */
using UnityEngine;

public class BossTransversiumAnimationEvents : MonoBehaviour
{
    public BossTransversium boss;

    void EnableHelicopterVfx()
    {
        boss.EnableHelicopterVfx(true);
    }

    void DisableHelicopterVfx()
    {
        boss.EnableHelicopterVfx(false);
    }

    void EnablePoopingVfx()
    {
        boss.EnablePoopingVfx(true);
    }

    void DisablePoopingVfx()
    {
        boss.EnablePoopingVfx(false);
    }

    void PlayTakeOffVfx()
    {
        boss.takeOff_landingVfx.Play();
    }
    
    void ScaleUpFinalFormCollider()
	{
        boss.ScaleUpFinalFormCollider();
    }
}

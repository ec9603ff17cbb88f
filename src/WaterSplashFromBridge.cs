/*
 * Plays one splash effect where the player or the OrbBot lands after entering this trigger from
 * above. Entry only sets a flag. Update plays the splash once the player has ground again, or once
 * the bot has left its bridge-fall state.
 */
using Gameplay;
using UnityEngine;

public class WaterSplashFromBridge : MonoBehaviour
{
    public ParticleSystem playerSplash;

    public OrbBot orbBot;

    private float playerSplashStartY;

    private bool playerWaterSplash;

    private bool botWaterSplash;

    private void Start()
    {
        // The effect's original height is reused for every splash, so only X and Z change.
        this.playerSplashStartY = this.playerSplash.transform.position.y;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider && Globals.player.transform.position.y > base.transform.position.y)
        {
            this.playerWaterSplash = true;
        }

        if (other == this.orbBot.bodyCollider && this.orbBot.transform.position.y > base.transform.position.y)
        {
            this.botWaterSplash = true;
        }
    }

    private void Update()
    {
        if (this.playerWaterSplash && Globals.player.GetCurrentGroundCollider() != null)
        {
            Vector3 position = Globals.player.transform.position;
            position.y = this.playerSplashStartY;
            this.playerSplash.transform.position = position;
            this.playerSplash.Play();
            this.playerWaterSplash = false;
        }

        if (this.botWaterSplash && !this.orbBot.IsFallFromTransversiumBridgeState())
        {
            Vector3 botSplashPosition = this.orbBot.transform.position;
            botSplashPosition.y = this.playerSplashStartY;
            this.playerSplash.transform.position = botSplashPosition;
            this.playerSplash.Play();
            this.botWaterSplash = false;
        }
    }
}

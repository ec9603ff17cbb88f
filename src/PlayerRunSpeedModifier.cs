/*
 * Sets the player's run speed every frame from a signed blend fraction that eases toward a zoom
 * offset. That offset comes either from a fixed value given to SetFixedZoom or from the active
 * camera blend box. Positive fractions blend from base speed toward max speed plus an extra amount
 * from overlapping ExtraRunSpeedTrigger objects. Negative fractions blend toward the slower
 * close-up speed. Triggers register through EnterExtraMaxSpeedTrigger and ExitMaxSpeedTrigger into
 * a five-slot array created in Start, so those calls need Start to have run first.
 */
using UnityEngine;

public class PlayerRunSpeedModifier : MonoBehaviour
{
    
    void Awake() { Globals.playerRunSpeedModifier = this; }

    // Setting equivalently at base == max would be a disservice to the player's mobility
    // and would also cause player animation popping.
    public float closeUpRunSpeed = 7.5f;
    public float baseRunSpeed = 7.95f;
    public float maxRunSpeed = 9.1f;
    /// <summary>
    /// Extra top speed added to maxRunSpeed. It eases at 0.75 units per second toward the largest
    /// offset among registered triggers, or back to zero when none remain.
    /// </summary>
    public float currentExtraMaxRunSpeed = 0.0f;

    ExtraRunSpeedTrigger[] extraRunSpeedTriggers;

    Player player;

    bool extraMaxSpeedIsActive = false;

    float target_ExtraMaxRunSpeed = 0;

    bool zoomIsFixed = false;
    float fixedZoomValue;

    /// <summary>
    /// Signed blend fraction in [-1, 1] that eases at 0.2 per second, so a full swing from 0 to 1
    /// takes five seconds.
    /// </summary>
    float currentRunSpeedFrac = 0.0f;

	// Use this for initialization
	void Start ()
    {
        player = Globals.player;
        extraRunSpeedTriggers = new ExtraRunSpeedTrigger[5];
	}

    public void EnterExtraMaxSpeedTrigger(ExtraRunSpeedTrigger trigger)
    {
        for(int i = 0; i < extraRunSpeedTriggers.Length; i++)
        {
            if (extraRunSpeedTriggers[i] == null)
            {
                // When all five slots are filled, a further trigger is not registered. Entering
                // the same trigger twice takes two slots.
                extraRunSpeedTriggers[i] = trigger;
                break;
            }
        }
    }

    public void ExitMaxSpeedTrigger(ExtraRunSpeedTrigger trigger)
    {
        for (int i = 0; i < extraRunSpeedTriggers.Length; i++)
        {
            // Every slot holding this trigger is cleared, so duplicate registrations are all
            // removed by one exit.
            if (extraRunSpeedTriggers[i] == trigger)
            {
                extraRunSpeedTriggers[i] = null;
            }
        }
    }

    public void SetFixedZoom(float fixedZoom)
    {
        zoomIsFixed = true;
        fixedZoomValue = fixedZoom;
    }

    public void ClearFixedZoom()
    {
        zoomIsFixed = false;
    }

    void Update()
    {
        target_ExtraMaxRunSpeed = 0;
        extraMaxSpeedIsActive = false;
        for (int i = 0; i < extraRunSpeedTriggers.Length; i++)
        {
            if (extraRunSpeedTriggers[i] != null)
            {
                extraMaxSpeedIsActive = true;
                // Starting from 0 and taking the maximum means negative offsets never lower the
                // target. With offsets 0.5 and 1.2 registered, the target is 1.2.
                target_ExtraMaxRunSpeed = Mathf.Max(target_ExtraMaxRunSpeed, extraRunSpeedTriggers[i].maxSpeedoffset);
            }
        }
        if (!extraMaxSpeedIsActive && Mathf.Abs(currentExtraMaxRunSpeed) > 0)
        {
            currentExtraMaxRunSpeed = Mathf.MoveTowards(currentExtraMaxRunSpeed, 0.0f, Time.deltaTime * 0.75f);
        }
        else if(extraMaxSpeedIsActive)
        {
            currentExtraMaxRunSpeed = Mathf.MoveTowards(currentExtraMaxRunSpeed, target_ExtraMaxRunSpeed, Time.deltaTime * 0.75f);
        }


        if (zoomIsFixed)
        {
            // A warp drops any fixed zoom, handing control back to camera blend boxes.
            if (Globals.warpManager.IsWarpActive()) { zoomIsFixed = false; }
        }


        float target_zoomOffset;
        if (!zoomIsFixed)
        {
            if (CameraBlendBox.GetActiveCameraBlendBox() != null)
            {
                if (CameraBlendBox.GetActiveCameraBlendBox().targetZoomOffset >= 0)
                {
                    // Positive box offsets map 0..3 to 0..1 and negative ones map 0..-1 to 0..-1,
                    // both clamped by InverseLerp. An offset of 1.5 gives 0.5, and -2 gives -1.
                    target_zoomOffset = Mathf.InverseLerp(0.0f, 3.0f, CameraBlendBox.GetActiveCameraBlendBox().targetZoomOffset);
                }
                else
                {
                    target_zoomOffset = -Mathf.InverseLerp(0.0f, -1.0f, CameraBlendBox.GetActiveCameraBlendBox().targetZoomOffset);
                }
            }
            else
            {
                target_zoomOffset = 0.0f;
            }
        }
        else
        {
            if (fixedZoomValue >= 0)
            {
                target_zoomOffset = Mathf.InverseLerp(0, 3.0f, fixedZoomValue);
            }
            else
            {
                // The fixed negative range is -1.5 rather than the box's -1, so a fixed zoom of
                // -0.75 gives -0.5.
                target_zoomOffset = -Mathf.InverseLerp(0.0f, -1.5f, fixedZoomValue);               
            }
        }

        

        currentRunSpeedFrac = Mathf.MoveTowards(currentRunSpeedFrac, target_zoomOffset, Time.deltaTime * 0.2f);
        // The sign of the current fraction picks the curve: positive blends toward max plus trigger extra,
        // negative toward the close-up speed.
        if (currentRunSpeedFrac >= 0)
        {
            // Example with the default fields: frac 0.5 and no extra gives Lerp(7.95, 9.1, 0.5) =
            // 8.525, while frac -0.5 gives Lerp(7.95, 7.5, 0.5) = 7.725.
            player.moveSpeed = Mathf.Lerp(baseRunSpeed, maxRunSpeed + currentExtraMaxRunSpeed, currentRunSpeedFrac);
        }
        else
        {
            player.moveSpeed = Mathf.Lerp(baseRunSpeed, closeUpRunSpeed, -currentRunSpeedFrac);
        }

    }

}

/*
 * Slides a set of blocks down to open a passage once the pressure plates have been pressed enough
 * times, and slides them back up when the player first enters the close trigger. One openTimer
 * drives both directions. The blocks move in staggered waves, each timeBetweenBlocks later than
 * the one before, shaped by blocksCurve going down and closeBlocksCurve going up. The animation
 * stops once the slowest wave has run its full timeSliding.
 */
using UnityEngine;

public class SlidingBlocksSolidDoor : MonoBehaviour
{
    public PressurePlateInteractive pressurePlateInteractive;
    public PressurePlateInteractive pressurePlateInteractive_extra;
    public CollisionEvents closeTrigger;
    public Transform[] blocks;
    public AnimationCurve blocksCurve;
    public AnimationCurve closeBlocksCurve;
    public float timeSliding = 2.5f;
    public float timeBetweenBlocks = 0.5f;
    public float moveDownDistance;
    public bool startOpen;

    Vector3[] blocksStartPositions;
    bool closeTriggered = false;

    /// <summary>
    /// Becomes 2 when the extra plate is assigned.
    /// </summary>
    int requiredPressurePlateCount = 1;
    int pressurePlateCounter = 0;
    bool doorIsOpen = false;

    float openTimer = 0;
    bool animateDoor = false;
    void Start()
    {
        pressurePlateInteractive.plateDown += PressurePlateDown;

        if (pressurePlateInteractive_extra)
        {
            pressurePlateInteractive_extra.plateDown += PressurePlateDown;
            requiredPressurePlateCount = 2;
        }

        if(closeTrigger)
        {
            closeTrigger.OnTriggerEnterEvent += OnCloseTriggerEnter;
        }

        blocksStartPositions = new Vector3[blocks.Length];
        for (int i = 0; i < blocks.Length; i++)
        {
            blocksStartPositions[i] = blocks[i].transform.position;
        }

        // startOpen only places the blocks lowered; doorIsOpen stays false.
        if(startOpen)
        {
            for (int i = 0; i < blocks.Length; i++)
            {
                blocks[i].position = blocksStartPositions[i] + Vector3.down * 1f * moveDownDistance;
            }
        }
    }

    void OnCloseTriggerEnter(Collider coll)
    {
        if (closeTriggered) return;

        if (coll == Globals.player.collider)
        {
            // Only the first player entry counts, and the timer restarts from 0 so the waves
            // replay as a rise.
            closeTriggered = true;
            doorIsOpen = false;
            openTimer = 0;
            animateDoor = true;
        }
    }

    void PressurePlateDown()
    {
        // Counts plate presses rather than distinct plates, and opens only on the press that makes
        // the count equal the requirement.
        pressurePlateCounter = pressurePlateCounter + 1;
        if(pressurePlateCounter == requiredPressurePlateCount)
        {
            OnOpenDoor();
        }
    }

    public void OnOpenDoor()
    {
        // Repeated calls while the door is open are ignored.
        if (doorIsOpen) return;

        doorIsOpen = true;
        openTimer += Time.deltaTime;
        animateDoor = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (animateDoor)
        {
            openTimer += Time.deltaTime;

            int i = 0;
            float minSlidingFrac = 1;
            // The index starts at -1 so block 0 moves alone in the first wave. After that, blocks
            // move in pairs (1,2), (3,4)…, each wave timeBetweenBlocks later. With an even block
            // count, the last wave moves a single block.
            for (int blockIdx = -1; blockIdx < blocks.Length; blockIdx += 2)
            {
                int realIdx = blockIdx;
                if (blockIdx < 0) realIdx = 0;

                // Wave i starts at i * timeBetweenBlocks and is clamped to 0..1. Example:
                // timeSliding 2.5, timeBetweenBlocks 0.5 and openTimer 1.5 give waves 0, 1 and 2
                // the fractions 0.6, 0.4 and 0.2.
                float slidingFrac = Mathf.InverseLerp(0, timeSliding, openTimer - i * timeBetweenBlocks);
                // Tracked before any inversion, so the stop test works the same for opening and
                // closing.
                minSlidingFrac = Mathf.Min(minSlidingFrac, slidingFrac);
                if(!doorIsOpen)
                {
                    // Closing runs the fraction from 1 back to 0, so closeBlocksCurve is evaluated
                    // from 1 down to 0.
                    slidingFrac = 1 - slidingFrac;
                }
                if(doorIsOpen)
                {
                    slidingFrac = blocksCurve.Evaluate(slidingFrac);
                }
                else
                {
                    slidingFrac = closeBlocksCurve.Evaluate(slidingFrac);
                }

                blocks[realIdx].position = blocksStartPositions[realIdx] + Vector3.down * slidingFrac * moveDownDistance;

                // blockIdx > 0 leaves the first wave with one block, and the second block of a
                // pair uses the same wave index, so both move in lockstep.
                if(blockIdx > 0 && blockIdx + 1 < blocks.Length)
                {
                    int realIdx2 = blockIdx + 1;
                    float slidingFrac2 = Mathf.InverseLerp(0, timeSliding, openTimer - i * timeBetweenBlocks);
                    minSlidingFrac = Mathf.Min(minSlidingFrac, slidingFrac2);
                    if(!doorIsOpen)
                    {
                        slidingFrac2 = 1 - slidingFrac2;
                    }
                    if(doorIsOpen)
                    {
                        slidingFrac2 = blocksCurve.Evaluate(slidingFrac2);
                    }
                    else
                    {
                        slidingFrac2 = closeBlocksCurve.Evaluate(slidingFrac2);
                    }
                    blocks[realIdx2].position = blocksStartPositions[realIdx2] + Vector3.down * slidingFrac2 * moveDownDistance;
                }

                i++;
            }

            // Every wave has reached a raw fraction of 1, so the door is settled until the next
            // open or close.
            if(minSlidingFrac >= 1)
            {
                animateDoor = false;
            }
        }
    }
}

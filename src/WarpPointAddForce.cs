/*
 * Pushes a set of rigidbodies horizontally away from the warp point after a delay, for as long as
 * a warp is active. Update latches addForceActive when the global warp manager reports a warp and
 * counts addForceTimer past addForceDelay. It then applies the push and clears the flag, so a warp
 * that stays active re-latches on the next frame and pushes again every delay.
 */
using System;
using DG.Tweening;
using UnityEngine;
public class WarpPointAddForce : MonoBehaviour
{
    private void Start()
    {
        this.warpPoint = base.GetComponent<WarpPoint>();
        this.universe = Universe.GetUniverseInParent(this);
    }

    private void Update()
    {
        if (Globals.warpManager.IsWarpActive() && !this.addForceActive)
        {
            this.addForceActive = true;
            this.addForceTimer = 0f;
        }
        if (this.addForceActive)
        {
            this.addForceTimer += Time.deltaTime;
            if (this.addForceTimer > this.addForceDelay)
            {
                this.addForceActive = false;
                Vector3 position = this.warpPoint.transform.position;
                for (int i = 0; i < this.rigidbodies.Length; i++)
                {
                    Vector3 a = this.rigidbodies[i].transform.position - position;
                    // Flattening the offset keeps the push horizontal. A body straight above the
                    // point normalizes to zero and gets no force.
                    a.y = 0f;
                    // Each body gets its own random scale, e.g. addForceAmount 100 gives between
                    // 10 and 270.
                    Vector3 force = a.normalized * this.addForceAmount * UnityEngine.Random.Range(0.1f, 2.7f);
                    this.rigidbodies[i].AddForce(force);
                }
            }
        }
    }

    public Rigidbody[] rigidbodies;

    public float addForceDelay;

    public float addForceAmount;

    private WarpPoint warpPoint;

    private Universe universe;

    private bool addForceActive;

    private float addForceTimer;
}

/*
 * A barrier that can be removed or re-enabled, set blinking, given a shared glow material, and
 * queried for its state.
 */
using UnityEngine;

public interface iKeyCustomKeyBarrier
{
    void SetSharedGlowMat(Material mat);

    void RemoveBarrier();

    void EnableBarrier();

    bool GetIsPathOpen();

    void SetBlink(bool b);

    bool IsBarrierRemoved();
}

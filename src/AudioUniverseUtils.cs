/*
 * Computes a universe's stratum relative to the player's current universe by following orb-parent
 * links up to two levels in each direction. It returns 0 for the current universe, 1 or 2 when X
 * encloses it, -1 or -2 when X is nested inside it, and stratumNone otherwise.
 */
using UnityEngine;

public static class AudioUniverseUtils
{
	public static int GetStratum(Universe X)
    {
        var currentWarpUniverse = Globals.warpManager.GetCurrentUniverse();
        if(currentWarpUniverse == X)
        {
            return 0;
        }


        // Upward search: the parent and then the grandparent of the current universe's orb are
        // compared with X.
        Universe temp1 = currentWarpUniverse.GetOrb().GetParentUniverse();

        if (temp1 != null)
        {
            if(temp1 == X)
            {
                return 1;
            }

            Universe temp2 = temp1.GetOrb().GetParentUniverse();

            if(temp2 == X)
            {
                return 2;
            }
        }


        // Downward search: X's parent and grandparent are compared with the current universe.
        // Example: if X's orb sits in B and B's orb sits in the current universe, the result is
        // -2.
        temp1 = X.GetOrb().GetParentUniverse();

        if (temp1 != null)
        {
            if (temp1 == currentWarpUniverse)
            {
                return -1;
            }

            Universe temp2 = temp1.GetOrb().GetParentUniverse();

            if (temp2 == currentWarpUniverse)
            {
                return -2;
            }
        }

        return AudioUniverseController.stratumNone;
    }

}

/*
 * Adds Animator checks on layer 0 that report whether a state is current or is the target of an
 * ongoing transition. The string overload hashes the name and defers to the hash overload.
 */
using UnityEngine;

namespace AnimUtils
{
    public static class ExtensionMethods
    {
        public static bool IsPlayingOrTransitioningToState(this Animator animator, int nameHash)
        {
            // Compares short name hashes, so pass a hash of the bare state name, not a layer path.
            if(animator.GetCurrentAnimatorStateInfo(0).shortNameHash == nameHash) {
                return true;
            }
            // The next state exists only mid-transition, so it is checked only then.
            if(animator.IsInTransition(0)) {
                var info = animator.GetNextAnimatorStateInfo(0);
                if (info.shortNameHash == nameHash) {
                    return true;
                }
            }
            return false;
        }

        public static bool IsPlayingOrTransitioningToState(this Animator animator, string name)
        {
            int nameHash = Animator.StringToHash(name);
            return IsPlayingOrTransitioningToState(animator, nameHash);
        }
    }
}

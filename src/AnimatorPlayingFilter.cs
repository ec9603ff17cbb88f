/*
 * Filter that keeps only animators that are active and enabled, shown as "Playing".
 */
using UnityEngine;

public class AnimatorPlayingFilter : ObjectFilter<Animator>
{
    public AnimatorPlayingFilter()
    {
        DisplayText = "Playing";
    }

    public override bool Matches(Animator element)
    {
        return element.isActiveAndEnabled;
    }
}

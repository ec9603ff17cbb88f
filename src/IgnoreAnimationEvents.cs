/*
 * Gives animation events named NewEvent an empty receiver method.
 */
using UnityEngine;

public class IgnoreAnimationEvents : MonoBehaviour
{
    public void NewEvent()
    {
    }
}

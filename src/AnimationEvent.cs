/*
 * Empty ScriptableObject type that can be created from the editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AnimationEvent", menuName = "AnimationEvents/New Animation Event", order = 1)]
public class AnimationEvent : ScriptableObject
{

}

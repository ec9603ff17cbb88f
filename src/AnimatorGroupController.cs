/*
 * Holds an inspector-assigned Animator list and exposes it through a getter.
 */
using System.Collections.Generic;
using UnityEngine;


public class AnimatorGroupController : MonoBehaviour
{
    [SerializeField] private List<Animator> _animators;
    public List<Animator> Animators => _animators;
}

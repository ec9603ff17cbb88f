/*
 * Plays one AnimationClip on the attached Animator through a PlayableGraph that this component
 * builds and that runs on game time. Start builds the graph, can randomize speed and start time,
 * and begins playback. Play, Resume and Stop do nothing until the graph exists. _isPlaying records
 * whether playback was asked for, so disabling and re-enabling the component stops and restarts
 * only a graph that was playing.
 */
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

[RequireComponent(typeof(Animator))]
public class SimpleAnimationPlayer : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private AnimationClip clip;

    [SerializeField] private bool randomizeOffset;

    [SerializeField] private bool randomizeSpeed;
    [SerializeField] private float minSpeed;
    [SerializeField] private float maxSpeed;
    
    private PlayableGraph _graph;
    private AnimationClipPlayable _clip;
    private bool _isPlaying;

    void Start()
    {
        _graph = PlayableGraph.Create();
        _graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);

        _clip = AnimationClipPlayable.Create(_graph, clip);

        var animationOutput = AnimationPlayableOutput.Create(_graph, "Animation", animator);
        animationOutput.SetSourcePlayable(_clip);

        if (randomizeSpeed)
        {
            // Speed is drawn once per Start from minSpeed..maxSpeed, so instances drift apart.
            _clip.SetSpeed(UnityEngine.Random.Range(minSpeed, maxSpeed));
        }

        if (randomizeOffset)
        {
            // A random start time within the clip: for a 2 s clip, anywhere from 0 to 2 s.
            Play(UnityEngine.Random.Range(0.0f, clip.length));
        }
        else
        {
            Play(0.0f);
        }
    }

    private void OnEnable()
    {
        if (_isPlaying)
        {
            _graph.Play();
        }
    }

    private void OnDisable()
    {
        if (_isPlaying)
        {
            _graph.Stop();
        }
    }

    /// <summary>
    /// The graph is not owned by a scene object, so it is released here explicitly.
    /// </summary>
    private void OnDestroy()
    {
        if (_graph.IsValid())
        {
            _graph.Destroy();
        }
    }

    public void Play(double time = 0.0f)
    {
        // Before Start has built the graph it is invalid, so early calls are ignored.
        if (!_graph.IsValid()) return;

        _clip.SetTime(time);
        _graph.Play();
        _isPlaying = true;
    }

    public void Resume()
    {
        if (!_graph.IsValid()) return;

        _graph.Play();
        _isPlaying = true;
    }

    public void Stop()
    {
        if (!_graph.IsValid()) return;

        _graph.Stop();
        _isPlaying = false;
    }

    /// <summary>
    /// Editor Reset callback: fills animator from this object when the component is added or reset.
    /// </summary>
    private void Reset()
    {
        animator = GetComponent<Animator>();
    }
}

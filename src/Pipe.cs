/*
 * Base for pipe segments that pass an orb along one after another. GiveOrb makes a segment the
 * holder, starts its timer at the previous segment's leftover time and positions the orb at once.
 * Update then advances the orb each frame through the subclass's UpdateOrbPosition, which hands it
 * to nextPipe when time runs out. Travel time comes from pipe length and the system's speed scale
 * unless a custom time is set.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Pipe : UniverseBehaviour {
    protected Pipe nextPipe;
    protected Orb orbInsideSegment;
    protected float timer, enterTime;
    public PipeSystem pipeSystem;
    public bool skipMakeInvisible;
    public bool pipeIsEndingSoon, useCustomTravelTime;
    public enum PipeMaterial { Metal = 0, Glass = 1, Corrugated = 2 }
    public PipeMaterial pipeMaterial;
    /// <summary>
    /// Set through SetIsMirrored. Subclasses then run frac from 1 to 0, so the orb moves from
    /// attachPoint2 to attachPoint1.
    /// </summary>
    protected bool isMirrored;

    [ConditionalHide("useCustomTravelTime")]
    public float customTravelTime = 0.5f;
    /// <summary>
    /// Only read when pipeIsEndingSoon is set: the share of travel time after which the orb is told
    /// the pipe is ending.
    /// </summary>
    public float pipeEndingStartFrac = 0.3f;

    /// <summary>
    /// Seconds per unit of length at speed scale 1.
    /// </summary>
    protected const float standardTravelTimePerUnit = 0.25f;

    public Transform attachPoint1, attachPoint2;
    public List<Renderer> glassRenderers;
    Material glassMatInstance;

    protected abstract void UpdateOrbPosition(float dt);

    protected virtual void Start() {
        // Copies the first renderer's material and shares the copy across this pipe's glass
        // renderers, so the queue change affects no other pipe. Queue 3002 draws them just after
        // Unity's Transparent queue of 3000.
        if (glassRenderers.Count > 0 && !pipeSystem.makeInvisible) {
            glassMatInstance = new Material(glassRenderers[0].sharedMaterial);
            glassMatInstance.renderQueue = 3002;
            for (int i = 0; i < glassRenderers.Count; i++) {
                glassRenderers[i].sharedMaterial = glassMatInstance;
            }
        }
    }

    public void SetIsMirrored() {
        isMirrored = true;
    }

    public bool GetIsMirrored() {
        return isMirrored;
    }

    public void SetNextPipe(Pipe pipe) {
        nextPipe = pipe;
    }

    public Pipe GetNextPipe() {
        return nextPipe;
    }

    public Orb GetOrbInsidePipe() {
        return orbInsideSegment;
    }

    public void OrbGrabbedFromPipe() {
        if (orbInsideSegment)
            orbInsideSegment = null;
    }

    public void GiveOrb(Orb orb, Pipe prevPipe, float timeOverflow) {
        orbInsideSegment = orb;
        // Starting from the overflow keeps time continuous. If the previous segment ran 0.53 s of
        // a 0.5 s trip, this one starts at 0.03 s.
        timer = timeOverflow;
        enterTime = Time.time;

        // Only the segment set as the system's entrance reports the entry.
        if (pipeSystem.useThisPipeAsEntrance == this)
            pipeSystem.OrbEnteredPipe(orb, null);

        pipeSystem.currentPipeMaterial = pipeMaterial;
        // A zero step positions the orb on the frame of the handover.
        UpdateOrbPosition(0f);
    }

    protected void Update() {

        if (pipeSystem.debugMe && Time.time == enterTime)
            return;

        var isCarryingOrb = orbInsideSegment;
        // A segment that received the orb this frame skips its own step. GiveOrb has already
        // placed the orb using the carried time, so this stops the orb advancing twice in one
        // frame.
        bool samePipeAsThisFrame = Time.time == enterTime;
        if (isCarryingOrb && !samePipeAsThisFrame) {

            // Runs on every frame past the threshold, not just once.
            if (pipeIsEndingSoon && timer > GetTravelTime() * pipeEndingStartFrac) {
                orbInsideSegment.SetPipeIsEnding();
            }

            UpdateOrbPosition(Time.deltaTime);
        }
    }

    public virtual float GetTravelTime() {
        // E.g. a length of 4 gives 4 * 0.25 = 1 s, and a speed scale of 2 halves that to 0.5 s. A
        // custom time is divided by the same scale.
        return useCustomTravelTime ? customTravelTime / pipeSystem.speedScale : GetPipeLength() * standardTravelTimePerUnit / pipeSystem.speedScale;
    }

    protected virtual float GetPipeLength() {
        return (attachPoint1.position - attachPoint2.position).magnitude;
    }

    protected virtual float GetPipeLengthEditor() {
        return GetPipeLength();
    }

    [EditorValidate]
    protected string CheckPipeConfig() {
        // An empty result means both attach points are set.
        var problems = string.Empty;

        if (attachPoint1 == null)
            problems += "attachPoint1 is null. ";

        if (attachPoint2 == null)
            problems += "attachPoint2 is null.";

        return problems;
    }

    [EditorInfo]
    protected virtual string EditorInfo() {
        var length = GetPipeLengthEditor();
        // The time shown assumes speed scale 1.
        return string.Format("- pipe length: {0:0.00}\n- standard travel time: {1:0.00}", length, length * standardTravelTimePerUnit);
    }

    [RuntimeInfo]
    protected virtual string RuntimeInfo() {
        var length = GetPipeLength();
        return string.Format("- pipe length: {0:0.00}\n- standard travel time: {1:0.00}", length, length * standardTravelTimePerUnit);
    }
}

/*
 * Builds an ordered chain from this object's child pipes by matching attach point positions,
 * starting at the entrance, and carries one orb at a time through it. Start links the pipes with
 * SetNextPipe, mirrors pipes entered from their second point, snaps the joints together and
 * refreshes the spline paths. The orb follows followTranform, which each pipe moves along its path
 * while the spring physics sets its facing. localTimeSpeedScale, which the pipes read, jumps to 2
 * when an orb enters and eases back to 1. A second orb that arrives while one is being carried
 * goes to extraPipeSystemforSecondOrb.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PipeSystem : MonoBehaviour
{
    [Range(0.1f, 4)]
    public float speedScale = 1.0f;
    [HideInInspector]
    public float localTimeSpeedScale = 1.0f;

    List<Pipe> pipesOrdered;
    List<Pipe> allPipeschildren;

    public Pipe useThisPipeAsEntrance;
    PipeEntrance entrance;

    public bool debugMe;

    public bool makeInvisible;
    public Material invisibleMaterial;

    /// <summary>
    /// Set by SetTemporarySpeedScale and cleared by the next Update, which then skips one frame of
    /// easing back to 1.
    /// </summary>
    bool temporarySpeedScaleSet;

    [HideInInspector]
    public Transform followTranform;
    public Vector3 springAnchor = new Vector3(0.0f, 0, 2.5f);

    public PipeSystem extraPipeSystemforSecondOrb;
    public bool isPipeSystemForSecondOrb;

    public Pipe.PipeMaterial currentPipeMaterial;

    OrbPipeSpringPhysics orbPipeSpringPhysics;
    Orb orbInSystem;
    Quaternion prevLookRotation;

    void Awake()
    {
        if (makeInvisible)
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            Material mat = new Material(invisibleMaterial);
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].sharedMaterial = mat;
                renderers[i].gameObject.AddComponent<InvisibleBridge>();
                renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        orbPipeSpringPhysics = gameObject.AddComponent<OrbPipeSpringPhysics>();
        orbPipeSpringPhysics.CreateSpringPhysicsObjects(springAnchor);

        // The follow transform is created under the same parent as this system, directly after it
        // in sibling order.
        GameObject fObj = new GameObject();
        fObj.name = name + "_followtransform";
        followTranform = fObj.transform;
        followTranform.parent = transform.parent;
        followTranform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
    }

    void Start()
    {
        allPipeschildren = new List<Pipe>();
        for (int i = 0; i < transform.childCount; ++i)
        {
            Pipe pipe = transform.GetChild(i).GetComponent<Pipe>();
            if (pipe != null && pipe.isActiveAndEnabled)
            {
                // A pipe missing either attach point ends Start at once, so no chain is built.
                if (pipe.attachPoint1 == null)
                {
                    return;
                }
                if (pipe.attachPoint2 == null)
                {
                    return;
                }

                pipe.pipeSystem = this;

                // The entrance heads the chain and is kept out of allPipeschildren. It is
                // therefore never a match target, and OrbGrabbedFromPipeSystem does not reach it.
                if (pipe is PipeEntrance)
                {
                    entrance = (pipe as PipeEntrance);
                }
                else
                {
                    allPipeschildren.Add(pipe);
                }
            }
        }

        pipesOrdered = new List<Pipe>();

        if (entrance)
        {
            pipesOrdered.Add(entrance);
            AttachNextPipe(entrance, entrance.attachPoint1);
        }
        else
        {
            // With no PipeEntrance child, useThisPipeAsEntrance heads the chain and is
            // dereferenced here.
            pipesOrdered.Add(useThisPipeAsEntrance);
            AttachNextPipe(useThisPipeAsEntrance, useThisPipeAsEntrance.attachPoint1);
        }

        for (int i = 0; i < pipesOrdered.Count; ++i)
        {
            pipesOrdered[i].transform.SetSiblingIndex(i);
        }

        AdjustAttachPoints();
    }

    void AdjustAttachPoints()
    {
        if (pipesOrdered.Count > 0)
        {
            Pipe prevPipe = pipesOrdered[0];
            for (int i = 1; i < pipesOrdered.Count; ++i)
            {
                Pipe pipe = pipesOrdered[i];

                // A mirrored pipe is travelled from attachPoint2 to attachPoint1, so its outgoing
                // end is attachPoint1.
                Vector3 prevPos = prevPipe.GetIsMirrored() ? prevPipe.attachPoint1.position : prevPipe.attachPoint2.position;
                Transform tr = pipe.GetIsMirrored() ? pipe.attachPoint2 : pipe.attachPoint1;

                float dd = Vector3.Distance(prevPos, tr.position);
                if (dd > Mathf.Epsilon)
                {
                    // Only the incoming point of the later pipe moves, so the gaps are closed from
                    // front to back.
                    tr.position = prevPos;
                }

                prevPipe = pipe;
            }

            // Splines are rebuilt only after every joint has moved, because a moved attach point
            // changes the path.
            for (int i = 1; i < pipesOrdered.Count; ++i)
            {
                PipeSpline ps = pipesOrdered[i] as PipeSpline;
                if (ps != null)
                {
                    ps.RefreshSmoothPath();
                }
            }
        }
    }

    /// <summary>
    /// Extends the chain recursively from a pipe entered at prevAttachedPoint. A pipe entered at
    /// attachPoint1 is left at attachPoint2; a pipe entered at attachPoint2 is marked mirrored and
    /// left at attachPoint1. The first other pipe with an attach point within squared distance
    /// 0.125 (about 0.35 units) of the exit is appended, linked, and followed from that point. If
    /// no pipe matches, the chain ends.
    /// </summary>
    void AttachNextPipe(Pipe pipe, Transform prevAttachedPoint)
    {
        Transform pipeAttachTransform;
        if(prevAttachedPoint == pipe.attachPoint1)
        {
            pipeAttachTransform = pipe.attachPoint2;
        }
        else
        {
            pipe.SetIsMirrored();
            pipeAttachTransform = pipe.attachPoint1;
        }

        for (int i = 0; i < allPipeschildren.Count; ++i)
        {
            if (allPipeschildren[i] != pipe)
            {
                float dist1 = (pipeAttachTransform.position - allPipeschildren[i].attachPoint1.position).sqrMagnitude;
                if (dist1 < 0.125f)
                {
                    pipesOrdered.Add(allPipeschildren[i]);
                    pipe.SetNextPipe(allPipeschildren[i]);

                    AttachNextPipe(allPipeschildren[i], allPipeschildren[i].attachPoint1);
                    break;
                }

                float dist2 = (pipeAttachTransform.position - allPipeschildren[i].attachPoint2.position).sqrMagnitude;
                if (dist2 < 0.125f)
                {
                    pipesOrdered.Add(allPipeschildren[i]);
                    pipe.SetNextPipe(allPipeschildren[i]);

                    AttachNextPipe(allPipeschildren[i], allPipeschildren[i].attachPoint2);
                    break;
                }
            }
        }
    }

    public void OrbGrabbedFromPipeSystem()
    {
        for (int i = 0; i < allPipeschildren.Count; ++i)
        {
            allPipeschildren[i].OrbGrabbedFromPipe();
        }
    }

    public void OrbEnteredPipe(Orb orb, PipeEntrance entrance)
    {
        // Each system carries only one orb; a second one is forwarded.
        if (orbInSystem != null)
        {
            extraPipeSystemforSecondOrb.OrbEnteredPipe(orb, entrance);
            return;
        }

        orb.SetCurrentPipeSystem(this);
        if (entrance)
        {
            entrance.EnterOrb(orb);
        }

        // Orbs enter at double speed. Update then eases the scale by 0.7 per second, so it is back
        // at 1 after about 1.4 s.
        SetLocalTimeSpeedScale(2.0f);

        if (entrance)
        {
            // The orb is detached from the entrance's container on both sides.
            orb.SetCurrentOrbContainer(null);
            entrance.orbContainer.SetOrbToNull();
        }

        orbPipeSpringPhysics.OrbEnteredPipe(orb);

        followTranform.position = orb.transform.position;
        followTranform.LookAt(orbPipeSpringPhysics.GetSpringTransform().position);
        orb.SetTransformToFollow(followTranform);

        orbInSystem = orb;
    }

    void Update()
    {
        // Only the primary system polls its entrance; the second-orb system receives its orbs
        // through OrbEnteredPipe.
        if (!isPipeSystemForSecondOrb)
        {
            if(entrance != null)
            {
                if(entrance.orbContainer.GetOrb() != null)
                {
                    // The orb is taken only after it has settled fully in the entrance container.
                    if (entrance.orbContainer.OrbFullyInPlace())
                    {
                        Orb _orb = entrance.orbContainer.GetOrb();
                        OrbEnteredPipe(_orb, entrance);
                    }
                }
            }
            
            
        }

        // Once the orb belongs to another pipe system, this one drops its reference.
        if (orbInSystem != null && orbInSystem.GetCurrentPipeSystem() == this)
        {
            orbPipeSpringPhysics.UpdateSprings();

            followTranform.LookAt(orbPipeSpringPhysics.GetSpringTransform().position);
            Vector3 fr = followTranform.localRotation.eulerAngles;
            // Roll is set equal to the pitch of the look rotation.
            fr.z = fr.x * 1.0f;
            followTranform.localRotation = Quaternion.Euler(fr);
            
        }
        else
        {
            orbInSystem = null;
        }

        if (temporarySpeedScaleSet)
        {
            temporarySpeedScaleSet = false;
        }
        else
        {
            localTimeSpeedScale = Mathf.MoveTowards(localTimeSpeedScale, 1.0f, Time.deltaTime * 0.7f);
        }
    }

    public void SetPrevLookRotation(Quaternion lookR)
    {
        prevLookRotation = lookR;
    }

    public Quaternion GetPrevLookRotation()
    {
        return prevLookRotation;
    }

    public void SetLocalTimeSpeedScale(float speedScale)
    {
        localTimeSpeedScale = speedScale;
    }

    public void SetTemporarySpeedScale(float speedScale)
    {
        // Moves at 100 per second, so going from 1 to 2 takes 0.01 s. The flag stops Update's
        // easing for this frame only, so a caller that wants to hold the scale repeats the call
        // every frame.
        localTimeSpeedScale = Mathf.MoveTowards(localTimeSpeedScale, speedScale, Time.deltaTime * 100);
        temporarySpeedScaleSet = true; 
    }

    /// <summary>
    /// Debug view: for each joint, the earlier pipe is drawn as a line between its attach points,
    /// red if the joint's points are apart and green if they meet. The last pipe gets no line.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (debugMe)
        {
            if (pipesOrdered != null && pipesOrdered.Count > 0)
            {
                Pipe prevPipe = pipesOrdered[0];
                for (int i = 1; i < pipesOrdered.Count; ++i)
                {
                    Pipe pipe = pipesOrdered[i];

                    Vector3 prevPos = prevPipe.GetIsMirrored() ? prevPipe.attachPoint1.position : prevPipe.attachPoint2.position;
                    Vector3 pos = pipe.GetIsMirrored() ? pipe.attachPoint2.position : pipe.attachPoint1.position;

                    Color col = Color.green;

                    float dd = Vector3.Distance(prevPos, pos);
                    if (dd > Mathf.Epsilon)
                    {
                        col = Color.red;
                    }

                    Debug.DrawLine(prevPipe.attachPoint1.position, prevPipe.attachPoint2.position, col);
                    prevPipe = pipe;
                }
            }
        }
    }

}

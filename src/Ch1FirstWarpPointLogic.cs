/*
 * Keeps a warp point disabled until all flag poles have reported activation, lighting one lamp per
 * pole as the reports arrive. It then plays the activate animation, raises the emerge event once,
 * and enables warping 1.85 s later. SetLoad_Finished jumps straight to the finished state, and
 * CloseWarpPointAgain disables the warp point once. LateUpdate places the warp point on a
 * reference transform every frame, lowered according to that reference's local height.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

public class Ch1FirstWarpPointLogic : MonoBehaviour
{
    private void Start()
    {
        animator.keepAnimatorStateOnDisable = true;
        warpPoint.DisableCanWarp();
        foreach (var t in flagPoles)
        {
            t.poleActivated += OnFlagPoleActivated;
        }

        // The material is copied so that setting its render queue leaves the lightOn asset
        // untouched. All lit lamps share this one copy.
        lightOnMatInstance = new Material(lightOn);
        lightOnMatInstance.renderQueue = 2550;
    }

    public void SetLoad_Finished()
    {
        foreach (var t in flagPoles)
        {
            t.SetLoad_Finished();
        }

        warpPoint.EnableCanWarp();
        OnEmerged();
        animator.SetTrigger(_finishedTrigger);
    }

    private void OnFlagPoleActivated(KeyHiveFlagPole pole)
    {
        // The counter counts calls, not distinct poles. Activation happens on the call that makes
        // it equal to flagPoles.Length.
        activatedCounter++;
        for (var i = 0; i < flagPoles.Length; i++)
        {
            // Lights pair with poles by index, so a pole without a matching light still counts
            // toward activation.
            if (flagPoles[i] == pole && lights.Length > i)
            {
                lights[i].sharedMaterial = lightOnMatInstance;
            }
        }

        if (activatedCounter == flagPoles.Length)
        {
            warpPoint.firstWarpIsSlowWarp = true;
            animator.SetTrigger(_activateTrigger);
            isActivated = true;
            var audioMaterial = warpPoint.trigger.GetComponent<AudioMaterial>();
            if (audioMaterial != null)
            {
                audioMaterial.material = AudioMaterial.Material.Transversium;
            }

            RumbleManager.Rumble(rumbleEmerge, gameObject);
            scheduleEmergeAud = true;
        }
    }

    public void CloseWarpPointAgain()
    {
        // The flag makes this one-shot, and Update also does nothing once it is set.
        if (closedAgain)
            return;
        closedAgain = true;
        warpPoint.DisableCanWarp();
        animator.SetTrigger(_cioseAgainTrigger);
    }

    private void Update()
    {
        if (closedAgain)
            return;
        if (isActivated)
        {
            // A trigger parameter reads true until the animator consumes it, so evtEmerge is
            // raised once, on the first frame after the activate trigger has been used.
            if (scheduleEmergeAud && !animator.GetBool(_activateTrigger))
            {
                UniverseEvent.Trigger(evtEmerge, this, nameof(evtEmerge));
                scheduleEmergeAud = false;
            }

            activatedTimer += Time.deltaTime;
            // After 1.85 s this enables warping and disables the listed objects on every frame,
            // until CloseWarpPointAgain sets closedAgain.
            if (activatedTimer > 1.85f)
            {
                warpPoint.EnableCanWarp();
                OnEmerged();
            }
        }
    }

    private void OnEmerged()
    {
        if (disableObjectsOnEmerged == null)
            return;
        for (var i = 0; i < disableObjectsOnEmerged.Length; i++)
        {
            disableObjectsOnEmerged[i].SetActive(false);
        }
    }

    private void LateUpdate()
    {
        // dropFrac comes from followRef's y in the local space of localYExtraSlideTransform. A y
        // of 0 or below gives 1, 0.2 gives 0.5, and 0.4 or above gives 0. The warp point is then
        // placed up to 0.33 units below followRef, for example 0.165 below at y 0.2.
        var dropFrac = 1f - Mathf.InverseLerp(0f, 0.4f,
            localYExtraSlideTransform.worldToLocalMatrix.MultiplyPoint(followRef.transform.position).y);
        warpPoint.transform.position = followRef.transform.position + Vector3.down * dropFrac * 0.33f;
    }

    public Animator animator;
    public KeyHiveFlagPole[] flagPoles;
    public Renderer[] lights;
    public Material lightOn;
    public WarpPoint warpPoint;
    public Transform followRef;
    public Transform localYExtraSlideTransform;
    public RumbleSettings rumbleEmerge;
    public UniverseEvent evtEmerge;
    private Material lightOnMatInstance;
    private bool scheduleEmergeAud;
    public GameObject[] disableObjectsOnEmerged;
    private int activatedCounter;
    private bool isActivated;
    private bool closedAgain;
    private int _activateTrigger = Animator.StringToHash("_Activate");
    private int _finishedTrigger = Animator.StringToHash("_Finished");
    private int _cioseAgainTrigger = Animator.StringToHash("_CloseAgain");
    private float activatedTimer;
}

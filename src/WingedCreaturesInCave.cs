/*
 * Flies a creature in a straight line toward its placed position once the player enters the
 * trigger. Start records the placed position as the target and moves the creature travelDistance
 * back along -forward to its start. It also gives the wing material a random time offset. Each
 * entry resets timer to -delay, so entering again snaps the creature back to the start and replays
 * the flight.
 */
using System;
using UnityEngine;
public class WingedCreaturesInCave : MonoBehaviour
{
    private void Start()
    {
        this.animator_orbBody.Play("DropOrb");
        this.animator_wings.Play("TransporterFly");
        this.animator_orbBody.keepAnimatorStateOnDisable = true;
        this.animator_wings.keepAnimatorStateOnDisable = true;
        this.targetPos = base.transform.position;
        // With the default 37, the creature starts 37 units behind where it was placed.
        base.transform.position -= base.transform.forward * this.travelDistance;
        this.startPos = base.transform.position;
        this.trigger.OnTriggerEnterEvent += this.Trigger_OnTriggerEnterEvent;
        // Reading materials gives this renderer its own instances, so the offset desynchronizes
        // only this creature's wings. The renderer needs at least two materials.
        this._wingMaterial = this.wingRenderer.materials[1];
        // The check skips shaders that have no _TimeOffset property.
        if (this._wingMaterial.HasProperty(WingedCreaturesInCave.TimeOffset))
        {
            this._wingMaterial.SetFloat(WingedCreaturesInCave.TimeOffset, UnityEngine.Random.Range(0f, 10f));
        }
    }

    private void Trigger_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            this.isActive = true;
            // While the timer is below zero, InverseLerp clamps to 0 and the creature is held at
            // startPos.
            this.timer = -this.delay;
        }
    }

    private void Update()
    {
        if (this.isActive)
        {
            this.timer += Time.deltaTime * 0.82f;
            // Ten timer units at the 0.82 rate take about 12.2 real seconds. SmoothStep then eases
            // the start and end of the flight.
            float travelFrac = Mathf.InverseLerp(0f, 10f, this.timer);
            travelFrac = Mathf.SmoothStep(0f, 1f, travelFrac);
            base.transform.position = Vector3.Lerp(this.startPos, this.targetPos, travelFrac);
        }
    }

    public Animator animator_orbBody;

    public Animator animator_wings;

    public Renderer wingRenderer;

    public CollisionEvents trigger;

    public float travelDistance = 37f;

    public float delay;

    private Vector3 targetPos;

    private Vector3 startPos;

    private bool isActive;

    private float timer;

    private Material _wingMaterial;

    private static readonly int TimeOffset = Shader.PropertyToID("_TimeOffset");
}

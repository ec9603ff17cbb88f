/*
 * Drives the procedural part of a boss body each frame. Init caches the player's pelvis and
 * creates the shared property block, and it must run before the first LateUpdate or Awaken, since
 * both read what it caches. LateUpdate turns the head and eye toward the player whenever the
 * pelvis falls inside a forward viewing ellipse. Once Awaken has run, LateUpdate also tints and
 * scrolls the armor light material from colors and weights read off the owning TeleportBossAnim.
 * The orb is initialised in Init and ticked at the end of every LateUpdate.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TeleportBossThirdAnim : MonoBehaviour
{
    [Header(" ---- Body ---- ")]
    public Animator bodyAnimator;
    public Renderer[] renderersAlive;
    public Renderer[] renderersCorpse;
    public float targetYRot;
    public FIMSpace.FTail.TailAnimator2 tailAnimator;
    [SerializeField]
    private Transform[] _collarJoints;
    [SerializeField]
    private float _collarBendAmount = 10f;
    [SerializeField]
    private Transform _headJoint;
    [SerializeField]
    private Transform _eyeJoint;
    public Transform tentacleEyeJoint;
    public Transform mainEyeTransform;
    public BossOrb bossOrb;

    [Header(" ---- Armor ---- ")]
    public Animator armorAnimatorTop;
    public Animator armorAnimatorBot;
    public Renderer[] armorLightRenderers;

    [Header(" ---- Canopy ---- ")]
    public MeshFilter canopyMeshFilter;
    public ParticleSystem canopyShatterParticles;

    [HideInInspector]
    public bool isAlive = false;
    [HideInInspector]
    public bool orbHasDetached;

    private TeleportBossAnim _teleportBossAnim;
    /// <summary>
    /// One local rotation per entry of _collarJoints, captured in Init.
    /// </summary>
    private Quaternion[] _collarStartRotations;
    private Transform _playerPelvisTransform;
    private bool _isAwake;
    private float _awakeTimer;
    private float _teleportScrollAdd;
    private MaterialPropertyBlock _armorLightMaterialBlock;

    /// <summary>
    /// _lookFrac blends from 0 to 1 toward looking at the player; _lookRotation keeps the last
    /// direction in which the player was visible, so the joints ease back along it while the blend
    /// falls to 0.
    /// </summary>
    private float _lookFrac;
    private Quaternion _lookRotation;
    public AnimUtils.LerpWeight lookAtWeight;
    public AnimUtils.LerpWeight tailWeight;

    public void Init(TeleportBossAnim teleportBossAnim)
    {
        _teleportBossAnim = teleportBossAnim;

        _collarStartRotations = new Quaternion[_collarJoints.Length];
        for (int i = 0; i < _collarJoints.Length; ++i)
        {
            _collarStartRotations[i] = _collarJoints[i].localRotation;
        }

        _playerPelvisTransform = Globals.player.playerAnimation.pelvisTransform;

        bodyAnimator.SetFloat("Offset", Random.Range(0f, 1f));

        isAlive = true;

        _armorLightMaterialBlock = new MaterialPropertyBlock();
        bossOrb.Init();
    }

    /// <summary>
    /// Runs after animation, so the rotations set here are layered on this frame's animated pose.
    /// </summary>
    private void LateUpdate()
    {
        if (_isAwake)
        {
            _awakeTimer += Time.deltaTime;
        }

        if (isAlive)
        {
            Vector3 lookVector = _playerPelvisTransform.position - _eyeJoint.position;
            if (lookVector != Vector3.zero)
            {
                bool targetPossibleToLookAtFromMe = IsPositionPossibleToLookAtTeleportBoss(transform, _playerPelvisTransform.position);
                // Moves the blend at 3 per second, so a full turn in or out takes about a third of
                // a second; at 60 fps each frame moves it 0.05.
                _lookFrac = Mathf.MoveTowards(_lookFrac, targetPossibleToLookAtFromMe ? 1f : 0f, Time.deltaTime * 3f);

                if (targetPossibleToLookAtFromMe)
                {
                    _lookRotation = Quaternion.LookRotation(lookVector);
                }

                // Slerps from the joint's current rotation, so at full weight the head covers half
                // the gap each frame and the eye covers 90% of it.
                _headJoint.rotation = Quaternion.Slerp(_headJoint.rotation, _lookRotation, _lookFrac * lookAtWeight.value * 0.5f);
                _eyeJoint.rotation = Quaternion.Slerp(_eyeJoint.rotation, _lookRotation, _lookFrac * lookAtWeight.value * 0.9f);
            }
        }

        if (_isAwake)
        {
            // Starts from the base armor color; the impact and then the teleport effect each blend
            // over it only while their weight is above zero, so the teleport blend is applied
            // last.
            Vector4 emissionColor = _teleportBossAnim.armorLightColor;
            if (_teleportBossAnim.lerpWeight_armorLightImpact.value > 0f)
            {
                float weight = _teleportBossAnim.armorLightImpactLerpCurve.Evaluate(_teleportBossAnim.lerpWeight_armorLightImpact.value);
                emissionColor = Vector4.Lerp(emissionColor, _teleportBossAnim.armorLightImpactColor, weight);
            }
            if (_teleportBossAnim.lerpWeight_armorLightTeleport.value > 0f)
            {
                float weight = _teleportBossAnim.armorLightTeleportLerpCurve.Evaluate(_teleportBossAnim.lerpWeight_armorLightTeleport.value);
                float flicker = Mathf.Sin(Time.time * 30f) * 0.5f + 0.5f;    // from 0 to 1
                emissionColor = Vector4.Lerp(emissionColor, (Vector4)_teleportBossAnim.armorLightTeleportColor * flicker, weight);
                // Extra texture offset that builds up only while the teleport effect is active,
                // faster at higher weight; it is never reset.
                _teleportScrollAdd += weight * 0.01f;
            }

            _armorLightMaterialBlock.SetVector("_EmissionColor", emissionColor);
            // Tiling stays 1,1 and the V offset scrolls at 0.5 per second of awake time plus the
            // teleport extra; for example, after 4 s with no teleport the offset is -2.
            _armorLightMaterialBlock.SetVector("_BaseMap_ST", new Vector4(1f, 1f, 0f, -_awakeTimer * 0.5f - _teleportScrollAdd));
            for (int i = 0; i < armorLightRenderers.Length; ++i)
            {
                // The block is set only on material index 1 of each renderer.
                armorLightRenderers[i].SetPropertyBlock(_armorLightMaterialBlock, 1);
            }
        }

        bossOrb.OnUpdate();
    }

    public void Awaken()
    {
        _isAwake = true;
        bodyAnimator.Play("Awaken");
        bossOrb.StartFlareColorAnim(_teleportBossAnim.eyeFlareAwakenColor, 0f, _teleportBossAnim.eyeFlareAwakenCurve);
    }

    /// <summary>
    /// Tests the target in the origin's rotated but unscaled space: a point behind it fails,
    /// otherwise the point must lie inside an ellipse whose size grows with forward distance.
    /// </summary>
    private bool IsPositionPossibleToLookAtTeleportBoss(Transform originTransform, Vector3 targetPos)
    {
        Vector3 vectorRelativeToMe = InverseTransformPointUnscaled(originTransform, targetPos);

        if (vectorRelativeToMe.z < 0f) return false;

        // Half-axes are 20 by 10 times (InverseLerp(0.5, 30, z) × 4 + 0.01). At z = 15 the factor
        // is about 1.98, giving roughly 39.5 by 19.8. At z of 0.5 or less it shrinks to 0.2 by
        // 0.1.
        Vector2 frontRelativeEllipseMaxSize = new Vector2(20f, 10f) * (Mathf.InverseLerp(0.5f, 30f, vectorRelativeToMe.z) * 4f + 0.01f);

        return IsPointInsideEllipse(vectorRelativeToMe.x, vectorRelativeToMe.y, frontRelativeEllipseMaxSize.x, frontRelativeEllipseMaxSize.y);
    }

    private bool IsPointInsideEllipse(float xPos, float yPos, float ellipseWidth, float ellipseHeight)
    {
        // Standard ellipse test with width and height used as half-axes; the comparison is strict,
        // so a point on the edge counts as outside.
        return Mathf.Pow(xPos, 2) / Mathf.Pow(ellipseWidth, 2) + Mathf.Pow(yPos, 2) / Mathf.Pow(ellipseHeight, 2) < 1;
    }

    /// <summary>
    /// Unlike Transform.InverseTransformPoint, this applies only the inverse position and rotation
    /// and ignores scale.
    /// </summary>
    private Vector3 InverseTransformPointUnscaled(Transform transform, Vector3 position)
    {
        position -= transform.position;
        return Quaternion.Inverse(transform.rotation) * position;
    }
}

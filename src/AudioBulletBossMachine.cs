/*
 * Drives the machine sound's speed parameter from how fast this object moves. StartMachine plays
 * the sound and enables Update. Update derives the velocity from the change in position since the
 * last active frame and sends the speed normalized by maxSpeed. SetAngriness sets the second
 * parameter directly.
 */
using UnityEngine;
using FMODUnity;
public class AudioBulletBossMachine : MonoBehaviour
{
    public float maxSpeed = 17.0f;

    [SerializeField]
    [ReadOnly]
    private float currentSpeed;

    private Vector3 currentVelocity;
    private Vector3 previousPos;
    private float delta = 0f;

    public bool isActive;

    [Space()]
    public AudioSourceController machineAud;
    private AudioParameter machineSpeedParam;
    private AudioParameter machineAngryParam;

    private void Start()
    {
        previousPos = transform.position;

        this.machineSpeedParam = new AudioParameter(machineAud, "bul_boss_speed", this);
        this.machineAngryParam = new AudioParameter(machineAud, "bul_boss_angry", this);
    }

    private void Update()
    {
        // Inactive frames are skipped, and so are zero-length frames, which would otherwise divide
        // by zero below.
        if(!isActive || Time.deltaTime <= 0f)
        {
            return;
        }

        currentVelocity = (transform.position - previousPos) / Time.deltaTime;
        currentSpeed = currentVelocity.magnitude;
        // Updated only while the machine is active, so the first frame after StartMachine measures
        // movement since the last active frame or since Start.
        previousPos = transform.position;
        machineSpeedParam.Set(this.NormalizedSpeed(currentSpeed));
    }

    public void StartMachine()
    {
        isActive = true;
        Audio.Play(this.machineAud, this);
    }

    public void EndMachine()
    {
        isActive = false;
        Audio.Stop(this.machineAud, this);

    }

    public void SetAngriness(float f)
    {
        this.machineAngryParam.Set(f);
    }
    private float NormalizedSpeed(float speed)
    {
        // Example: a speed of 8.5 with maxSpeed 17 gives 0.5, and a speed of 20 clamps to 1.
        return Mathf.Clamp(speed, 0.0f, this.maxSpeed) / this.maxSpeed;
    }
    
}

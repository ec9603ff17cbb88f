/*
 * Swings this pipe between startRot and targetRot when a pressure plate, an interactive plate or
 * an orb switch fires, and reroutes the pipe so an orb passing through continues into
 * otherPipeSystem instead of its usual next pipe. The callbacks only record the wanted side and
 * switch the light material. Update does the turning, and only while no orb is inside this pipe,
 * so the route and the rotation never change under a moving orb. A loop sound plays during the
 * motion, and a stop sound marks each arrival.
 */
using UnityEngine;
using UnityEngine.Animations;

public class PipeRotater : MonoBehaviour
{
    public Vector3 startRot = new Vector3(0, 0, 0);
    public Vector3 targetRot = new Vector3(180, 0, 0);

    public PressurePlateInteractive pressurePlateInteractive;
    public PressurePlate pressurePlate;
    public OrbSwitch orbSwitch;
    public PipeSystem otherPipeSystem;


    public Renderer lightRenderer;
    public Material isOnMat;

    [Header("Audio")]
    public UniverseEvent evtPlateDown;
    public UniverseEvent evtPlateUp;
    public UniverseEvent evtRotate;
    public UniverseEvent evtRotateStop;
    public AudioSourceController audStart;
    public AudioSourceController audStopOpen;
    public AudioSourceController audStopClosed;
    public AudioSourceController audLoop;
    [Range(-12.0f, 12.0f)]
    public float enginePitch;
    private AudioParameter paramPitch;

    /// <summary>
    /// Update counts this many seconds before allowAudioPlay turns on, and until then a rotation
    /// that settles plays no stop sound.
    /// </summary>
    private float audWaitAfterCulling = 0.5f;
    private bool allowAudioPlay = false;
    private float audWaitCounter = 0f;


    Pipe myPipe;
    Pipe originalNextPipe;
    Material lightStartMaterial;

    public bool debugMe;
    bool initialized;

    bool wantRotate;
    bool orbWasInPipeWhenRotate;

    /// <summary>
    /// doRotate is the side the pipe is really heading for, and wantRotate is the side the switches
    /// ask for; the two differ while an orb blocks the change.
    /// </summary>
    bool doRotate;
    /// <summary>
    /// Makes the arrival check in Update fire only once per movement.
    /// </summary>
    bool isStopped;
    bool isAudioPlaying;

    void Start()
    {
        if (pressurePlateInteractive)
        {
            pressurePlateInteractive.plateDown += OnPressedInteractive;
        }
        if (orbSwitch)
        {
            orbSwitch.orbAttached += OnPlateDown;
            orbSwitch.orbDetached += OnPlateUp;
        }
        if (pressurePlate)
        {
            pressurePlate.plateDown += OnPlateDown;
            pressurePlate.plateUp += OnPlateUp;
        }

        if (lightRenderer != null)
        {
            // Kept so OnPlateUp can put the light's original material back.
            lightStartMaterial = lightRenderer.sharedMaterial;
        }

        paramPitch = new AudioParameter(audLoop, "pitch", this);
        paramPitch.Set(enginePitch);
    }

    /// <summary>
    /// Runs on the first switch callback. originalNextPipe is the route that Update restores when
    /// the switch is released.
    /// </summary>
    void MyInit()
    {
        myPipe = GetComponent<Pipe>();
        originalNextPipe = myPipe.GetNextPipe();
        initialized = true;        
    }


    void OnPlateDown()
    {
        if (!initialized)
        {
            MyInit();
        }
        // If the pipe is empty, the route switches at once; if an orb is inside, Update switches
        // it after the orb has left.
        if (!myPipe.GetOrbInsidePipe())
        {
            myPipe.SetNextPipe(otherPipeSystem.useThisPipeAsEntrance);
        }
        else
        {
            orbWasInPipeWhenRotate = true;
        }
        wantRotate = true;
        if (lightRenderer != null) lightRenderer.sharedMaterial = isOnMat;

        UniverseEvent.Trigger(evtPlateDown, this, "evtPlateDown");
    }

    void OnPlateUp()
    {
        wantRotate = false;
        if (lightRenderer != null) lightRenderer.sharedMaterial = lightStartMaterial;

        UniverseEvent.Trigger(evtPlateUp, this, "evtPlateUp");
    }

    void OnPressedInteractive()
    {
        if (!initialized)
        {
            MyInit();
        }
        if (!myPipe.GetOrbInsidePipe())
        {
            myPipe.SetNextPipe(otherPipeSystem.useThisPipeAsEntrance);
        }
        else
        {
            orbWasInPipeWhenRotate = true;
        }
        wantRotate = true;
        if (lightRenderer != null) lightRenderer.sharedMaterial = isOnMat;

    }


    private void Update()
    {
        if (!allowAudioPlay)
        {
            audWaitCounter += Time.deltaTime;
            if (audWaitCounter >= audWaitAfterCulling)
            {
                allowAudioPlay = true;
            }
        }

        // The order of the conditions matters: wantRotate and doRotate start false, so myPipe is
        // only read after a callback has run MyInit. A requested change waits here while an orb is
        // inside.
        if (wantRotate && !doRotate && !myPipe.GetOrbInsidePipe())
        {
            doRotate = true;
            isStopped = false;
            myPipe.SetNextPipe(otherPipeSystem.useThisPipeAsEntrance);
            OnAudioStart();
        }
        else if(!wantRotate && doRotate && !myPipe.GetOrbInsidePipe())
        {
            doRotate = false;
            isStopped = false;
            myPipe.SetNextPipe(originalNextPipe);
            OnAudioStart();
        }


        if (doRotate)
        {
            // 280 * 1.3 = 364 degrees per second, so a 180 degree swing takes about 0.49 s;
            // RotateTowards never overshoots the target.
            transform.localRotation = Quaternion.RotateTowards(transform.localRotation, Quaternion.Euler(targetRot), 280.0f * Time.deltaTime * 1.3f);
        }
        else
        {
            transform.localRotation = Quaternion.RotateTowards(transform.localRotation, Quaternion.Euler(startRot), 280.0f * Time.deltaTime * 1.3f);
        }



        if (!isStopped)
        {
            if (doRotate)
            {
                // Within one degree counts as arrived: the loop stops and the closed stop sound
                // plays once.
                if (Quaternion.Angle(transform.localRotation, Quaternion.Euler(targetRot)) < 1)
                {
                    isStopped = true;
                    OnAudioStop();

                    if (allowAudioPlay)
                    {
                        Audio.Play(audStopClosed, this);
                    }

                }
            }
            else
            {
                if (Quaternion.Angle(transform.localRotation, Quaternion.Euler(startRot)) < 1)
                {
                    isStopped = true;
                    OnAudioStop();
                    if (allowAudioPlay)
                    {
                        Audio.Play(audStopOpen, this);
                    }
                    
                }
            }
        }

    }


    void OnAudioStart()
    {
        // If the direction flips before the previous movement has stopped, the loop keeps going
        // and no second start sound is played.
        if (!isAudioPlaying)
        {
            paramPitch.Set(enginePitch);
            Audio.Play(audLoop, this);
            Audio.Play(audStart, this);
        }

        isAudioPlaying = true;
    }

    void OnAudioStop()
    {
        Audio.Stop(audLoop, this);
        isAudioPlaying = false;
    }
}

/*
 * Runs a hive that holds a key until all of its flag poles are activated. It subscribes to each
 * pole's poleActivated event and counts activations. If requiredOrder is set, it checks each pole
 * against the expected pole. When every pole has fired, the hive either plays an opening animation
 * or resets all poles with a deny sound. After opening, the key is released once the player comes
 * close.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class KeyHive : MonoBehaviour
{
    public Transform atHivePoint;
    public Transform atHiveRotater;
    public Transform exitPoint;
    public Transform topPart;
    public Transform bottomPart;
    public Renderer bottomPartRenderer;
    public Transform rod;

    [FormerlySerializedAs("collider")]
    public Collider keyHiveCollider;
    public AnimationCurve topPartAnimationCurve;

    public List<KeyHiveFlagPole> flagPoles;

    public List<int> requiredOrder;

    public AudioSourceController soundDeny;

    public AudioSourceController soundOpen;

    private enum MyState
    {
        closed,
        opening,
        opened,
        keyLeft
    }

    private Key keyInHive;
    private Universe universe;
    private Orb orbContainingMe;
    private MyState myState;

    private Vector3 rodStartPos;
    private Vector3 topStartPos;

    private Material bottomMaterialInstance;
    private Color bottomStartColor;
    private Vector3 atHivePointStartPos;

    private int acivationCounter = 0;
    private bool correctOrder = true;

    private bool keyLeftHive;
    private float timer;
    private bool keyReadyToLeave;

    private void Awake()
    {
        // The object sleeps until the scenes are loaded, so Start runs only after that.
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    private void Start()
    {
        universe = Universe.GetUniverseInParent(this);
        myState = MyState.closed;

        rodStartPos = rod.position;
        topStartPos = topPart.position;

        for (int i = 0; i < flagPoles.Count; i++)
        {
            flagPoles[i].poleActivated += OnPoleActivated;
            // Each pole receives this transform so its graphics can orient toward the hive.
            flagPoles[i].SetHive(transform);
        }

        atHivePointStartPos = atHivePoint.position;
        // The hold point starts 2 units below its real spot and only goes back up when the hive
        // opens.
        atHivePoint.position = atHivePointStartPos + Vector3.down * 2.0f;

        bottomMaterialInstance = new Material(bottomPartRenderer.sharedMaterial);
        bottomPartRenderer.sharedMaterial = bottomMaterialInstance;
        bottomStartColor = bottomMaterialInstance.GetColor("_BaseColor");

        keyInHive.transform.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (bottomMaterialInstance)
        {
            Object.Destroy(bottomMaterialInstance);
        }
    }

    void OnPoleActivated(KeyHiveFlagPole pole)
    {
        if (requiredOrder.Count > 0)
        {
            // requiredOrder is indexed by the activation count, so when it is not empty it needs
            // at least as many entries as there are flag poles. Each entry is an index into
            // flagPoles. For example, with {2,0,1} the first activation must come from
            // flagPoles[2]. A mismatch only records failure; counting continues until every pole
            // has fired.
            if (pole != flagPoles[requiredOrder[acivationCounter]])
            {
                correctOrder = false;
            }
        }

        acivationCounter++;

        // The outcome is decided only when the count equals the number of poles. A failure resets
        // all poles and the count, so a wrong order is reported only at the end.
        if (acivationCounter == flagPoles.Count)
        {
            if (requiredOrder.Count == 0 || correctOrder == true)
            {
                myState = MyState.opening;
                atHivePoint.position = atHivePointStartPos;
                keyInHive.transform.position = atHivePointStartPos;

                Audio.Play(soundOpen, this);
            }
            else
            {
                //reset
                for (int i = 0; i < flagPoles.Count; i++)
                {
                    flagPoles[i].Reset();
                }

                correctOrder = true;
                acivationCounter = 0;

                Audio.Play(soundDeny, this);
            }
        }
    }

    public Key GetKeyInHive()
    {
        return keyInHive;
    }

    public void AddKeyToHive(Key key)
    {
        keyInHive = key;
        keyInHive.transform.position = atHivePoint.transform.position;
    }

    void UpdateOpening()
    {
        timer += Time.deltaTime * 1.0f;
        // The opening runs over 3 s, shaped by topPartAnimationCurve. The top rises 2.25 units,
        // the rod rises 0.25, the bottom shrinks to 2.5% height, and its color dims to half.
        float frac = Mathf.InverseLerp(0, 3.0f, timer);
        frac = topPartAnimationCurve.Evaluate(frac);

        topPart.position = topStartPos + (Vector3.up * 2.25f * frac);
        rod.position = rodStartPos + (Vector3.up * .25f * frac);
        bottomPart.localScale = new Vector3(1, 1 - (.975f * frac), 1);

        bottomMaterialInstance.color = bottomStartColor * (1 - (frac * .5f));

        if (!keyReadyToLeave && frac >= .7f)
        {
            keyReadyToLeave = true;
        }
        // At 55% the collider becomes a trigger so it no longer blocks. At 70% the key becomes
        // ready to leave.
        if (keyHiveCollider.isTrigger == false && frac >= .55f)
        {
            keyHiveCollider.isTrigger = true;
        }

        if (frac >= 1)
        {
            // UpdateOpening stops being called once the curved fraction reaches 1.
            myState = MyState.opened;
        }
    }

    void Update()
    {
        if (keyInHive == null)
        {
            return;
        }

        if (orbContainingMe == null)
        {
            orbContainingMe = Universe.GetUniverseInParent(this).GetOrb();
        }

        if (myState == MyState.opening)
        {
            UpdateOpening();
        }

        if (keyLeftHive == false)
        {
            //only let the key leave once the player has gotten close
            if (keyReadyToLeave == true)
            {
                Vector3 keyDist = keyInHive.transform.position - Globals.player.transform.position;
                // Distances are measured on the horizontal plane only. Squared distances are
                // compared against 3.75 squared, so no square root is needed. The nearer of key or
                // hive counts.
                keyDist.y = 0;

                float dist1 = keyDist.sqrMagnitude;

                Vector3 hiveDist = transform.position - Globals.player.transform.position;

                hiveDist.y = 0;
                float dist2 = hiveDist.sqrMagnitude;

                float min = Mathf.Min(dist1, dist2);

                if (min < 3.75f * 3.75f)
                {
                    keyInHive.transform.gameObject.SetActive(true);
                    keyInHive.LeaveHive();
                    // Ensures the key is released only once.
                    keyLeftHive = true;
                }
            }
        }
    }
}

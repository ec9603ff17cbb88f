/*
 * Lets a carried cloak orb switch cloak toggle objects. Objects are added and removed through
 * AddInsideCollider and RemoveInsideCollider, which use ten fixed slots. When the player stomps
 * while carrying this orb near one, the highest registered object starts its stomp, toggleOn flips
 * and toggleObjectsEvent fires. RemoteActivateCloakToggle and LoadToggle flip the same state
 * without a stomp. Awake publishes the instance through Globals.orbRhythmAbility.
 */
using FMODUnity;
using UnityEngine;
using Gameplay.OrbAndAbilities;

public class OrbCloakAbility : MonoBehaviour
{
    public Orb cloakOrb;

    public delegate void OrbCloakAbilityEvent();
    public OrbCloakAbilityEvent toggleObjectsEvent;
    public OrbCloakAbilityEvent loadToggle;

    private CloakToggleObject[] insideObjects;
    private AudioGlobalCloak audioGlobalCloak;

    private bool toggleOn = false;

    private float insideCollFrac = 0;
    private int insideCollCounter = 0;

    private CloakToggleObject lastToggleObjectAdded = null;
    private int insideCounter = 0;
    
    private void Awake()
    {
        Globals.orbRhythmAbility = this;
    }

    void Start()
    {
        // Ten fixed slots; an eleventh simultaneous object is not stored, though insideCollCounter
        // still counts it.
        insideObjects = new CloakToggleObject[10];
        for (int i = 0; i < insideObjects.Length; i++)
        {
            insideObjects[i] = null;
        }

        if (AudioGlobals.instance != null)
        {
            audioGlobalCloak = AudioGlobals.instance.GetComponent<AudioGlobalCloak>();
            
        }
    }

    public Orb GetOrb()
    {
        return cloakOrb;
    }

    private float distanceToCloakObjects = 10000;

    public void SetDistanceToCloakOjects(float distance)
    {
        distanceToCloakObjects = distance;
    }

    void Update()
    {
        // insideCollFrac eases toward 1 while any collider is inside and toward 0 otherwise, at
        // 9.75 per second, so a full swing takes about a tenth of a second.
        if (insideCollCounter <= 0)
        {
            insideCollFrac = Mathf.MoveTowards(insideCollFrac, 0, Time.deltaTime * 9.75f);
        }
        else
        {
            insideCollFrac = Mathf.MoveTowards(insideCollFrac, 1.0f, Time.deltaTime * 9.75f);
        }

        //checking if the player has pressed on the stomp button
        if (Globals.player.GetStompEventActive() && Globals.player.GetCarriedOrb() == cloakOrb)
        {
            // A stomp also counts when nothing is inside but the last added object reports that it
            // started one.
            if (insideCollCounter > 0 || (lastToggleObjectAdded != null && lastToggleObjectAdded.DidIStartAStomp()))
            {
                //get highest toggle
                int maxToggle = -1;
                // Starting far below any real height lets the first stored object win the first
                // comparison. Example: with objects at y 2 and y 5, the one at 5 is stomped.
                float maxHeight = -1e10f;
                for (int i = 0; i < insideObjects.Length; i++)
                {
                    if (insideObjects[i] != null)
                    {
                        if(insideObjects[i].transform.position.y > maxHeight)
                        {
                            maxHeight = insideObjects[i].transform.position.y;
                            maxToggle = i;
                        }
                    }
                }

                if (maxToggle >= 0)
                {
                    insideObjects[maxToggle].StartCloakStomp();
                }
                else if(lastToggleObjectAdded != null)
                {
                    lastToggleObjectAdded.StartCloakStomp();
                }

                // The toggle flips even if no object was found to stomp.
                toggleOn = !toggleOn;
                

                if(toggleObjectsEvent != null)
                {
                    toggleObjectsEvent();
                }
            }
        }
    }

    public void RemoteActivateCloakToggle(Transform trans = null)
    {
        // Performs the same flip and event as a stomp, but no object is stomped; the optional
        // transform goes to the cloak audio first.
        if (trans != null && audioGlobalCloak != null)
        {
            audioGlobalCloak.SetRemoteSwitchTransform(trans);
        }
        
        toggleOn = !toggleOn;
        if (toggleObjectsEvent != null)
        {
            toggleObjectsEvent();
        }
    }

    public void LoadToggle()
    {
        // loadToggle subscribers run before toggleOn flips, so they see the previous state;
        // toggleObjectsEvent is not raised.
        if (loadToggle != null)
        {
            loadToggle();
        }
        toggleOn = !toggleOn;
    }


    public bool GetToggleIsOn()
    {
        return toggleOn;
    }

    public void AddInsideCollider(CloakToggleObject cloakToggleObj)
    {
        // With no collider inside, insideCounter restarts at zero, so it reflects slots filled
        // from then on.
        if (insideCollCounter <= 0)
        {
            insideCounter = 0;
        }

        insideCollCounter++;
        for (int i = 0; i < insideObjects.Length; i++)
        {
            if (insideObjects[i] == null)
            {
                insideObjects[i] = cloakToggleObj;
                lastToggleObjectAdded = cloakToggleObj;

                insideCounter++;
                
                break;
            }
        }
    }

    /// <summary>
    /// this is connected to a collision only, this function does not need a stomp
    /// </summary>
    public void RemoveInsideCollider(CloakToggleObject cloakToggleObj)
    {
        // The counter drops even when the object is not in any slot, so adds and removes must stay
        // paired.
        insideCollCounter--;
        for (int i = 0; i < insideObjects.Length; i++)
        {
            if (insideObjects[i] == cloakToggleObj)
            {
                insideObjects[i] = null;
                insideCounter--;
                break;
            }
        }
    }
    
    public int GetInsideColliderCount()
    {
        return insideCounter;
    }

    /// <summary>
    /// Returns the lowest-index occupied slot, which after removals may not be the earliest object
    /// added.
    /// </summary>
    public CloakToggleObject GetFirstCloakToggleObject()
    {
        for (int i = 0; i < insideObjects.Length; i++)
        {
            if (insideObjects[i] != null)
            {
                return insideObjects[i];
            }
        }

        return null;
    }
}

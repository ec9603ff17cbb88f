/*
 * Links a trigger volume to another universe. Start resolves a target object and stores its
 * universe and world position. Each entry or exit of the player's collider is reported to the
 * player, who can read both values back through the getters.
 */
using BitCode;
using UnityEngine;

public class UniverseBridge : MonoBehaviour
{
    public BridgeRenderer Renderer;

    public GuidReference TargetUniverseRef;

    public bool DebugInfo;

    private Universe _targetUniverse = null;
    private Vector3 _targetPosition;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start()
    {
        // The bridge renderer's target takes precedence over TargetUniverseRef; if neither
        // resolves, the target universe stays null.
        if (_targetUniverse == null && Renderer != null && Renderer.target.gameObject != null)
        {
            AssignTarget(Renderer.target.gameObject);
        }
        else if (_targetUniverse == null && TargetUniverseRef.gameObject != null)
        {
            AssignTarget(TargetUniverseRef.gameObject);
        }
    }

    private void AssignTarget(GameObject target)
    {
        _targetUniverse = Universe.GetUniverseInParent(target);
        // The position is captured once here, so later movement of the target isn't reflected.
        _targetPosition = target.transform.position;
    }

    public Vector3 GetPositionInTargetUniverse()
    {
        return _targetPosition;
    }

    public Universe GetTargetUniverse()
    {
        return _targetUniverse;
    }

    private void OnTriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            if (DebugInfo)
            {
                Debug.Log("OnTriggerEnter from " + transform.parent.parent.parent.name + ": pin -> sector ->" + transform.parent.parent.name + " -> universe "+transform.parent.name);
            }
			Globals.player.SetPlayerEnterBridgeArea(this);
		}
    }
    private void OnTriggerExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            if (DebugInfo)
            {
                Debug.Log("OnTriggerExit from " + transform.parent.parent.parent.name + ": pin -> sector ->" + transform.parent.parent.name + " -> universe " + transform.parent.name);
            }
			Globals.player.SetPlayerExitBridgeArea(this);
        }
    }
}

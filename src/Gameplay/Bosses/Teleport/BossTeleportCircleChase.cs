/*
 * Keeps this object on a circle around arenaCenter at the player's distance from it, facing
 * outward. It slides along the circle toward the player's side at a speed limited by acceleration,
 * and spins its model.
 */
using UnityEngine;

namespace Gameplay.Bosses.Teleport
{
  public class BossTeleportCircleChase : MonoBehaviour
  {
    public Transform modelTransform;
    public float rotateSpeed;
    public Transform arenaCenter;
    public float moveSpeed;
    public float moveAcceleration;

    private float _currentAngularVelocity;
    
    private void Update()
    {
      var diff = transform.position - Globals.player.transform.position;
      // The dot is positive when the player is on this object's right, and its sign alone sets the
      // direction of acceleration.
      var d = Vector3.Dot(transform.right * -1, diff.normalized);
      // Facing outward from the centre first makes transform.right tangent to the circle.
      transform.rotation = Quaternion.LookRotation( GetArenaDirection().normalized, Vector3.up );
      if (d > 0)
      {
        d = 1f;
      }

      if (d < 0)
      {
        d = -1f;
      }
      // moveAcceleration is added once per frame, not per second, then clamped to ±moveSpeed.
      _currentAngularVelocity += moveAcceleration * d;
      _currentAngularVelocity = Mathf.Clamp(_currentAngularVelocity, -moveSpeed, moveSpeed);
      transform.position += transform.right * (_currentAngularVelocity * Time.deltaTime);

      var currentArenaDirection = Globals.player.transform.position - arenaCenter.position;
      // Projects back onto the player's radius so that the straight tangent step does not drift
      // outward.
      transform.position = arenaCenter.position + GetArenaDirection().normalized * currentArenaDirection.magnitude;
      
      modelTransform.Rotate( Vector3.up, rotateSpeed*Time.deltaTime );
    }
    
    private Vector3 GetArenaDirection() 
    {
      return transform.position - arenaCenter.position;
    }
  }
}

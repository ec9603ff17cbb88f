/*
 * Defines a component whose RotateAroundPoint method does nothing.
 */
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
    public class BossBulletFieldHandler : MonoBehaviour
    {
        public void RotateAroundPoint(Vector3 shrinkCenter)
        {
        }
    }
}

/*
 * Groups arena worms and tracks which are near the player. Init stores the shared handler and
 * initializes each worm, and it must run before RefreshActive, which reads that handler.
 * RefreshActive marks worms within 15 units as close and mirrors that in the handler's
 * _activeArenaWorms list.
 */
using UnityEngine;

public class BossBulletWormPatch : MonoBehaviour
{
   public BossBulletArenaWorm[] arenaWorms;

   private Gameplay.Bosses.Bullet.BossBulletOutOfArenaWorms _wormsHandler;

   public void Init(Gameplay.Bosses.Bullet.BossBulletOutOfArenaWorms wormHandler)
   {
      _wormsHandler = wormHandler;
      
      foreach (var arenaWorm in arenaWorms)
      {
         arenaWorm.Init();
      }
   }

   public void RefreshActive()
   {
      if (_wormsHandler.BossIsDefeated)
      {
         return;
      }
      var playerPosition = Globals.player.transform.position;
      for (int i = 0, count = arenaWorms.Length;i < count;i++)
      {
         var arenaWorm = arenaWorms[i];
         // Only distances strictly under 15 units count as close, so a worm exactly 15 units away
         // is treated as far.
         bool state = Vector3.Distance(arenaWorm.transform.position, playerPosition) < 15;

         if (state)
         {
            // These Contains checks keep the list free of duplicates across repeated refreshes.
            if (!_wormsHandler._activeArenaWorms.Contains(arenaWorm))
            {
               _wormsHandler._activeArenaWorms.Add(arenaWorm);
            }
         }
         else
         {
            if (_wormsHandler._activeArenaWorms.Contains(arenaWorm))
            {
               _wormsHandler._activeArenaWorms.Remove(arenaWorm);
            }
         }
         
         arenaWorm.SetPlayerIsClose(state);
      }
   }
}

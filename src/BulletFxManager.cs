/*
 * Pools ten impact effects and three warp effects, created inactive under this object in Start and
 * published through Globals in Awake so other code can request them. A pooled effect counts as
 * free while its GameObject is inactive. Each request takes the first free one, then activates and
 * starts it.
 */
using UnityEngine;

public class BulletFxManager : MonoBehaviour
{
    private BulletImpactFx[] impacts;
    public BulletImpactFx bulletImpactFxPrefab;
    private BulletWarpFx[] warps;
    public BulletWarpFx bulletWarpFxPrefab;
    
    private void Awake()
    {
        Globals.bulletFxManager = this;
    }

    void Start()
    {
        impacts = new BulletImpactFx[10];
        for (int i = 0; i < 10; i++)
        {
            impacts[i] = Instantiate(bulletImpactFxPrefab, transform);
            impacts[i].gameObject.SetActive(false);
        }
        warps = new BulletWarpFx[3];
        for (int i = 0; i < 3; i++)
        {
            warps[i] = Instantiate(bulletWarpFxPrefab, transform);
            warps[i].gameObject.SetActive(false);
        }
    }


    public void CreateImpactFx(Vector3 pos, Quaternion rot)
    {
        // If all ten impacts are active, the request is skipped.
        for (int i = 0; i < impacts.Length; i++)
        {
            if (!impacts[i].gameObject.activeSelf)
            {
                impacts[i].gameObject.SetActive(true);
                impacts[i].transform.position = pos;
                impacts[i].transform.rotation = rot;
                impacts[i].Explode();
                break;
            }
        }
    }

    public void CreateWarpFxIn(Transform bulletTransform, float duration)
    {
        // If all three warps are active, the warp-in is skipped.
        for (int i = 0; i < warps.Length; i++)
        {
            if (!warps[i].gameObject.activeSelf)
            {
                warps[i].gameObject.SetActive(true);
                warps[i].WarpIn(bulletTransform, duration);
                break;
            }
        }
    }

    public BulletWarpFx CreateWarpFxOut(Vector3 pos, Vector3 dir)
    {
        for (int i = 0; i < warps.Length; i++)
        {
            BulletWarpFx warp = warps[i];
            if (!warp.gameObject.activeSelf)
            {
                warp.gameObject.SetActive(true);
                warp.WarpOut(pos, dir);
                return warp;
            }
        }

        // Returned when every warp is in use, so callers must handle null.
        return null;
    }
}

/*
 * Builds thin box-collider walls on the sides of a level primitive laid out as a unit cube, and
 * cuts them where primitives mark a side as a wall remover. Awake picks the layers for the walls
 * and registers the primitive with a parent PlaygroundFolder. AddWallRemoversToFolder appends this
 * primitive's remover edges to PlaygroundFolder's shared static arrays. GenerateWalls creates one
 * collider per wall-typed side and runs each through ApplyWallRemoversToWall, so a remover only
 * cuts a wall if it was registered before that call.
 */
using UnityEngine;

public class PlaygroundPrimitive : MonoBehaviour {

    public PrimitiveTypes primitiveType;
    public PlagroundWallTypes upWall;
    public PlagroundWallTypes rightWall;
    public PlagroundWallTypes downWall;
    public PlagroundWallTypes leftWall;

    /// <summary>
    /// When both flags are set, the bullet layers win because Awake tests useBulletLayers first.
    /// </summary>
    public bool useBulletLayers;
    public bool useNoCollisionLayers;

    private int playerOnlyLayer;
    private int invCollLayer;

    private PlaygroundFolder playgroundFolder;

    private float actualWallHeight;

    /// <summary>
    /// Height in world units that walls rise above the primitive's top face.
    /// </summary>
    public float wallHeight = 5f;

    /// <summary>
    /// none and wallRemover build no collider. playerOnly and wall build one on playerOnlyLayer or
    /// invCollLayer. wallRemover also registers the side's top edge so other walls lying on it get
    /// cut.
    /// </summary>
    public enum PlagroundWallTypes
    {
        none,
        playerOnly,
        wall,
        wallRemover,
    }

    // block is just a plain block, corner is a block cut at a 45 degree angle (1:1, not 1:0.5),
    // slope is a smooth wedge shape (right angle)
    public enum PrimitiveTypes
    {
        block,
        corner,
        slope
    }

    public bool debugMe;

    // Use this for initialization
    void Awake () 
	{
		// Picks the first PlaygroundFolder on this object or its parents; without one the
		// primitive is registered with no folder.
		playgroundFolder = GetComponentInParent<PlaygroundFolder>();

        if (useBulletLayers)
            playerOnlyLayer = LayerMask.NameToLayer("BulletOnly");
        else if (useNoCollisionLayers)
            playerOnlyLayer = LayerMask.NameToLayer("NoCollision");
        else
            playerOnlyLayer = LayerMask.NameToLayer("PlayerOnly");

        if (useBulletLayers)
            invCollLayer = LayerMask.NameToLayer("Bullet");
        else if (useNoCollisionLayers)
            invCollLayer = LayerMask.NameToLayer("NoCollision");
        else
            invCollLayer = LayerMask.NameToLayer("InvColl");

        if (playgroundFolder) {
            playgroundFolder.AddPrimitive(this);
        }

        actualWallHeight = wallHeight + transform.localScale.y;
	}

    /// <summary>
    /// Each remover side becomes one record at index wallRemoversCount, and the count is then
    /// incremented. A record holds the object, a side id (0 up, 1 right, 2 down, 3 left) and the
    /// world positions of both ends of that side's top edge at local y 0.5.
    /// </summary>
    public void AddWallRemoversToFolder()
    {
        if (upWall == PlagroundWallTypes.wallRemover)
        {
            PlaygroundFolder.wallRemovers[PlaygroundFolder.wallRemoversCount] = gameObject;
            PlaygroundFolder.wallRemoversWallID[PlaygroundFolder.wallRemoversCount] = 0;
            PlaygroundFolder.wallRemoverCenterLeft[PlaygroundFolder.wallRemoversCount] = gameObject.transform.localToWorldMatrix.MultiplyPoint(new Vector3(-0.5f, 0.5f, 0.5f));
            PlaygroundFolder.wallRemoverCenterRight[PlaygroundFolder.wallRemoversCount] = gameObject.transform.localToWorldMatrix.MultiplyPoint(new Vector3(0.5f, 0.5f, 0.5f));
            PlaygroundFolder.wallRemoversCount++;
        }
        if (rightWall == PlagroundWallTypes.wallRemover)
        {
            PlaygroundFolder.wallRemovers[PlaygroundFolder.wallRemoversCount] = gameObject;
            PlaygroundFolder.wallRemoversWallID[PlaygroundFolder.wallRemoversCount] = 1;
            PlaygroundFolder.wallRemoverCenterLeft[PlaygroundFolder.wallRemoversCount] = gameObject.transform.localToWorldMatrix.MultiplyPoint(new Vector3(0.5f, 0.5f, 0.5f));
            PlaygroundFolder.wallRemoverCenterRight[PlaygroundFolder.wallRemoversCount] = gameObject.transform.localToWorldMatrix.MultiplyPoint(new Vector3(0.5f, 0.5f, -0.5f));
            PlaygroundFolder.wallRemoversCount++;
        }
        if (downWall == PlagroundWallTypes.wallRemover)
        {
            PlaygroundFolder.wallRemovers[PlaygroundFolder.wallRemoversCount] = gameObject;
            PlaygroundFolder.wallRemoversWallID[PlaygroundFolder.wallRemoversCount] = 2;
            if (primitiveType != PrimitiveTypes.corner)
            {
                PlaygroundFolder.wallRemoverCenterLeft[PlaygroundFolder.wallRemoversCount] = gameObject.transform.localToWorldMatrix.MultiplyPoint(new Vector3(0.5f, 0.5f, -0.5f));
                PlaygroundFolder.wallRemoverCenterRight[PlaygroundFolder.wallRemoversCount] = gameObject.transform.localToWorldMatrix.MultiplyPoint(new Vector3(-0.5f, 0.5f, -0.5f));
            }
            else
            {
                // On a corner the down side is the diagonal from local x,z (-0.5, 0.5) to (0.5,
                // -0.5). Corners register no left side.
                PlaygroundFolder.wallRemoverCenterLeft[PlaygroundFolder.wallRemoversCount] = gameObject.transform.localToWorldMatrix.MultiplyPoint(new Vector3(-0.5f, 0.5f, 0.5f));
                PlaygroundFolder.wallRemoverCenterRight[PlaygroundFolder.wallRemoversCount] = gameObject.transform.localToWorldMatrix.MultiplyPoint(new Vector3(0.5f, 0.5f, -0.5f));
            }
            PlaygroundFolder.wallRemoversCount++;
        }
        if (primitiveType != PrimitiveTypes.corner && leftWall == PlagroundWallTypes.wallRemover)
        {
            PlaygroundFolder.wallRemovers[PlaygroundFolder.wallRemoversCount] = gameObject;
            PlaygroundFolder.wallRemoversWallID[PlaygroundFolder.wallRemoversCount] = 3;
            PlaygroundFolder.wallRemoverCenterLeft[PlaygroundFolder.wallRemoversCount] = gameObject.transform.localToWorldMatrix.MultiplyPoint(new Vector3(-0.5f, 0.5f, 0.5f));
            PlaygroundFolder.wallRemoverCenterRight[PlaygroundFolder.wallRemoversCount] = gameObject.transform.localToWorldMatrix.MultiplyPoint(new Vector3(-0.5f, 0.5f, -0.5f));
            PlaygroundFolder.wallRemoversCount++;
        }
    }

    /// <summary>
    /// Maps both ends of every registered remover into the wall's local space, where the wall spans
    /// x -0.5 to 0.5 at z 0. Ends inside that span split off playerOnly pieces for the uncovered
    /// part. A remover reaching the wall's ends hides it.
    /// </summary>
    private void ApplyWallRemoversToWall(GameObject wall)
    {
        for (int i = 0; i < PlaygroundFolder.wallRemoversCount; i++)
        {
            GameObject wallRemover = PlaygroundFolder.wallRemovers[i];

            Vector3 lLocSpacePointLeft = PlaygroundFolder.wallRemoverCenterLeft[i];
            Vector3 lLocSpacePointRight = PlaygroundFolder.wallRemoverCenterRight[i];

            // check if the points are on a wall
            Vector3 wallLocSpacePointLeft = wall.transform.worldToLocalMatrix.MultiplyPoint(lLocSpacePointLeft);
            Vector3 wallLocSpacePointRight = wall.transform.worldToLocalMatrix.MultiplyPoint(lLocSpacePointRight);

            // Both ends must lie within 0.1 of the wall's plane; removers anywhere else are
            // ignored.
            if (Mathf.Abs(wallLocSpacePointLeft.z) < 0.1f && Mathf.Abs(wallLocSpacePointRight.z) < 0.1f)
            {
                bool createdPlayerOnlyWallLeft = false;
                bool createdPlayerOnlyWallRight = false;

                GameObject playerOnlyWall = null;

                // check if the points are inside the wall, make the wall smaller and create a playeronly wall
                if (Mathf.Abs(wallLocSpacePointLeft.x) <= 0.49f)
                {
                    // The 0.49 bound stops an end sitting on the wall's own end, near ±0.5, from
                    // making a zero-length piece.
                    createdPlayerOnlyWallLeft = true;

                    float nWallLocSpacePointLeft = -0.5f;
                    if (wallLocSpacePointLeft.x > wallLocSpacePointRight.x)
                    {
                        nWallLocSpacePointLeft = 0.5f;
                    }
                    // The wall end n lies on the side away from the other endpoint, and the piece
                    // runs from n to this endpoint. For left 0.2 and right -0.3, n is 0.5, the
                    // centre 0.35, width 0.15, and the x scale 0.3 times the wall's.
                    float locMedium = nWallLocSpacePointLeft + (wallLocSpacePointLeft.x - nWallLocSpacePointLeft) * 0.5f;

                    float width = Mathf.Abs(nWallLocSpacePointLeft - (locMedium));

                    // The piece is playerOnly whatever the original's type. It is moved under the
                    // wall's parent with the wall's rotation, so its scale is set relative to the
                    // wall's.
                    playerOnlyWall = CreateNewWallObject(PlagroundWallTypes.playerOnly, wall.transform.localRotation.eulerAngles.y);
                    playerOnlyWall.transform.parent = wall.transform.parent;
                    playerOnlyWall.transform.localRotation = wall.transform.localRotation;
                    playerOnlyWall.transform.position = wall.transform.localToWorldMatrix.MultiplyPoint(new Vector3(locMedium, 0, 0));
                    playerOnlyWall.transform.localScale = new Vector3(width * 2 * wall.transform.localScale.x, wall.transform.localScale.y, wall.transform.localScale.z);
                }

                GameObject playerOnlyWall2 = null;
                // check if the points are inside the wall, make the wall smaller and create a playeronly wall
                if (Mathf.Abs(wallLocSpacePointRight.x) <= 0.49f)
                {
                    createdPlayerOnlyWallRight = true;

                    float nWallLocSpacePointRight = -0.5f;
                    if (wallLocSpacePointRight.x > wallLocSpacePointLeft.x)
                    {
                        nWallLocSpacePointRight = 0.5f;
                    }
                    float locMedium = nWallLocSpacePointRight + (wallLocSpacePointRight.x - nWallLocSpacePointRight) * 0.5f;

                    float width = Mathf.Abs(nWallLocSpacePointRight - (locMedium));

                    playerOnlyWall2 = CreateNewWallObject(PlagroundWallTypes.playerOnly, wall.transform.localRotation.eulerAngles.y);
                    playerOnlyWall2.transform.parent = wall.transform.parent;
                    playerOnlyWall2.transform.localRotation = wall.transform.localRotation;
                    playerOnlyWall2.transform.position = wall.transform.localToWorldMatrix.MultiplyPoint(new Vector3(locMedium, 0, 0));
                    playerOnlyWall2.transform.localScale = new Vector3(width * 2 * wall.transform.localScale.x, wall.transform.localScale.y, wall.transform.localScale.z);
                }

                // check if wall remover is bigger than wall
                if (Mathf.Abs(wallLocSpacePointRight.x) - 0.5f<0.01f && Mathf.Abs(wallLocSpacePointLeft.x)-0.5f<0.01f)
                {
                    wall.gameObject.SetActive(false);
                }
                // The remover runs past one end while its other end is on or inside the wall
                // across the centre; any remainder was already split off above.
                if (Mathf.Abs(wallLocSpacePointRight.x) - 0.5f < 0.01f && Mathf.Abs(wallLocSpacePointLeft.x) > 0.5f
                    && Mathf.Sign(wallLocSpacePointRight.x) != Mathf.Sign(wallLocSpacePointLeft.x))
                {
                    wall.gameObject.SetActive(false);
                }
                if (Mathf.Abs(wallLocSpacePointLeft.x) - 0.5f < 0.01f && Mathf.Abs(wallLocSpacePointRight.x) > 0.5f
                    && Mathf.Sign(wallLocSpacePointRight.x) != Mathf.Sign(wallLocSpacePointLeft.x))
                {
                    wall.gameObject.SetActive(false);
                }

                // Each piece is tested against every remover again, so other removers cut it too.
                // The return stops further tests on the hidden original.
                if (createdPlayerOnlyWallLeft || createdPlayerOnlyWallRight)
                {
                    wall.gameObject.SetActive(false);

                    if (playerOnlyWall != null)
                        ApplyWallRemoversToWall(playerOnlyWall);

                    if (playerOnlyWall2 != null)
                        ApplyWallRemoversToWall(playerOnlyWall2);

                    return;
                }
            }
        }
    }

    /// <summary>
    /// Creates a bare BoxCollider object 0 wide, the primitive's y scale plus wallHeight tall and
    /// 0.01 deep; callers set the width. Only playerOnly and wall change its layer.
    /// </summary>
    private GameObject CreateNewWallObject(PlagroundWallTypes wallType, float locRotY)
    {
        GameObject newWallObject = new GameObject();
        newWallObject.AddComponent<BoxCollider>();
        newWallObject.transform.localScale = new Vector3(0, transform.localScale.y + wallHeight, 0.01f);
        // Assigning parent keeps the world transform, so the size above is in world units and is
        // re-expressed relative to this primitive.
        newWallObject.transform.parent = transform;
        newWallObject.transform.localRotation = Quaternion.Euler(0, locRotY, 0);

        if (wallType == PlagroundWallTypes.playerOnly)
        {
            newWallObject.layer = playerOnlyLayer;
        }
        else if (wallType == PlagroundWallTypes.wall)
        {
            newWallObject.layer = invCollLayer;
        }

        return newWallObject;
    }

    /// <summary>
    /// Sides typed playerOnly or wall get a wall on that face of the unit cube with x scale 1,
    /// spanning the face. Each then goes through ApplyWallRemoversToWall.
    /// </summary>
    public void GenerateWalls()
    {
        if (upWall != PlagroundWallTypes.none && upWall != PlagroundWallTypes.wallRemover)
        {
            GameObject newWallObject = CreateNewWallObject(upWall, 0);
            // Raising the centre by half wallHeight, converted to local units, puts the bottom at
            // the primitive's bottom and the top wallHeight above it, given no parent scaling.
            newWallObject.transform.localPosition = new Vector3(0, wallHeight * 0.5f / transform.lossyScale.y, 0.5f );
            newWallObject.transform.localScale = new Vector3(1, newWallObject.transform.localScale.y, newWallObject.transform.localScale.z);


            ApplyWallRemoversToWall(newWallObject);
        }

        if (downWall != PlagroundWallTypes.none && downWall != PlagroundWallTypes.wallRemover)
        {
            GameObject newWallObject = null;

            if (primitiveType != PrimitiveTypes.corner)
            {
                newWallObject = CreateNewWallObject(downWall, 0);
                newWallObject.transform.localPosition = new Vector3(0, wallHeight * 0.5f / transform.lossyScale.y, - 0.5f);
                newWallObject.transform.localScale = new Vector3(1, newWallObject.transform.localScale.y, newWallObject.transform.localScale.z);
            }
            else
            {
                newWallObject = CreateNewWallObject(downWall, 45);
                newWallObject.transform.localPosition = new Vector3(0, wallHeight * 0.5f / transform.lossyScale.y, 0);
                // The diagonal wall moves to the primitive's parent, keeping its world position at
                // the primitive's centre, so the primitive's unequal x and z scale does not shear
                // it once rotated.
                newWallObject.transform.parent = transform.parent;

                Vector3 rot = transform.localRotation.eulerAngles;
                // This is the angle of the scaled footprint's diagonal: for x scale 4 and z scale
                // 3 it adds about 36.87 degrees, and the length below is 5.
                float angle = Mathf.Atan2(transform.localScale.z, transform.localScale.x);
                rot.y += angle * Mathf.Rad2Deg;

                newWallObject.transform.localRotation = Quaternion.Euler(rot);
                newWallObject.transform.localScale = new Vector3(
                    Mathf.Sqrt(transform.localScale.x * transform.localScale.x + transform.localScale.z * transform.localScale.z),
                    newWallObject.transform.localScale.y,
                    newWallObject.transform.localScale.z);

                // move to correct heirarchy place so walls affect the player.
                newWallObject.transform.SetSiblingIndex(transform.GetSiblingIndex());
            }

            ApplyWallRemoversToWall(newWallObject);
        }

        // A 90 degree turn lays the wall's length along the primitive's z axis.
        if (rightWall != PlagroundWallTypes.none && rightWall != PlagroundWallTypes.wallRemover)
        {
            GameObject newWallObject = CreateNewWallObject(rightWall, 90);
            newWallObject.transform.localPosition = new Vector3(0.5f, wallHeight * 0.5f / transform.lossyScale.y, 0);
            newWallObject.transform.localScale = new Vector3(1, newWallObject.transform.localScale.y, newWallObject.transform.localScale.z);

            ApplyWallRemoversToWall(newWallObject);
        }

        if (leftWall != PlagroundWallTypes.none && leftWall != PlagroundWallTypes.wallRemover && primitiveType != PrimitiveTypes.corner)
        {
            GameObject newWallObject = CreateNewWallObject(leftWall, 90);
            newWallObject.transform.localPosition = new Vector3(-0.5f, wallHeight * 0.5f / transform.lossyScale.y, 0);
            newWallObject.transform.localScale = new Vector3(1, newWallObject.transform.localScale.y, newWallObject.transform.localScale.z);

            ApplyWallRemoversToWall(newWallObject);
        }
    }

    /// <summary>
    /// Colour per wall type: green playerOnly, red wall, blue wallRemover, white none, all opaque.
    /// </summary>
    private void SetWallGizmoColor(PlagroundWallTypes wallType)
    {
        Color g = Color.white;
        if (wallType == PlagroundWallTypes.playerOnly)
        {
            g = Color.green;
        }
        if (wallType == PlagroundWallTypes.wall)
        {
            g = Color.red;
        }
        if (wallType == PlagroundWallTypes.wallRemover)
        {
            g = Color.blue;
        }

        g.a = 1f;
        Gizmos.color = g;
    }
}

/*
 * Collects, for every CameraBlendBox in the loaded scenes, the ground distances a camera would see
 * at that box's zoom and angle offsets, and measures the same distances live for the real camera.
 * OnEnable calls calc once per box and files each result under the all-box game lists and under a
 * group chosen by the box's scene-name prefix. It then sorts the float lists. Update needs
 * character, camera and the camera's cameraComponent to be set, and refreshes distance, near, mid
 * and far each frame. ExecuteAlways makes both run in the editor too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteAlways]
public class CalculateCameraStuff : MonoBehaviour
{
    /// <summary>
    /// Each Vector4 is one box's calc result, kept in the order the boxes were found: x is the near
    /// ground hit, y the centre hit, z the straight camera-to-origin distance and w the far ground
    /// hit.
    /// </summary>
    public List<Vector4> game, transversium, bullet, cloak, teleport, sun;
    /// <summary>
    /// The float lists hold single components of those vectors and are sorted separately, so index
    /// i in gameNear and index i in gameFar can belong to different boxes.
    /// </summary>
    public List<float> gameNear, transversiumNear, bulletNear, cloakNear, teleportNear, sunNear;
    public List<float> gameDist, transversiumDist, bulletDist, cloakDist, teleportDist, sunDist;
    public List<float> gameMid, transversiumMid, bulletMid, cloakMid, teleportMid, sunMid;
    public List<float> gameFar, transversiumFar, bulletFar, cloakFar, teleportFar, sunFar;

    public Transform character;
    public CameraScript camera;

    public float distance;
    /// <summary>
    /// Live ground-hit distances from the real camera, written by Update.
    /// </summary>
    public float near, mid, far;

    private void OnEnable()
    {
        // The Vector4 and float lists are all recreated here, so no entries carry over between
        // enables.
        game = new List<Vector4>();
        transversium = new List<Vector4>();
        bullet = new List<Vector4>();
        cloak = new List<Vector4>();
        teleport = new List<Vector4>();
        sun = new List<Vector4>();

        gameNear = new List<float>();
        transversiumNear = new List<float>();
        bulletNear = new List<float>();
        cloakNear = new List<float>();
        teleportNear = new List<float>();
        sunNear = new List<float>();

        gameDist = new List<float>();
        transversiumDist = new List<float>();
        bulletDist = new List<float>();
        cloakDist = new List<float>();
        teleportDist = new List<float>();
        sunDist = new List<float>();

        gameMid = new List<float>();
        transversiumMid = new List<float>();
        bulletMid = new List<float>();
        cloakMid = new List<float>();
        teleportMid = new List<float>();
        sunMid = new List<float>();

        gameFar = new List<float>();
        transversiumFar = new List<float>();
        bulletFar = new List<float>();
        cloakFar = new List<float>();
        teleportFar = new List<float>();
        sunFar = new List<float>();

        // Passing true includes boxes on inactive GameObjects.
        foreach (CameraBlendBox b in FindObjectsOfType<CameraBlendBox>(true))
        {
            var a = calc(b);

            // The five prefixes differ in their first three letters, so a box joins at most one
            // group. Boxes whose scene matches none of them still go into the game lists below.
            if (b.gameObject.scene.name.StartsWith("Tra"))
            {
                transversium.Add(a);
                transversiumNear.Add(a.x);
                transversiumDist.Add(a.y);
                transversiumMid.Add(a.z);
                transversiumFar.Add(a.w);
            }
            
            if (b.gameObject.scene.name.StartsWith("Bul"))
            {
                bullet.Add(a);
                bulletNear.Add(a.x);
                bulletDist.Add(a.y);
                bulletMid.Add(a.z);
                bulletFar.Add(a.w);
            }
            
            if (b.gameObject.scene.name.StartsWith("Clk"))
            {
                cloak.Add(a);
                cloakNear.Add(a.x);
                cloakDist.Add(a.y);
                cloakMid.Add(a.z);
                cloakFar.Add(a.w);
            }
            
            if (b.gameObject.scene.name.StartsWith("Tel"))
            {
                teleport.Add(a);
                teleportNear.Add(a.x);
                teleportDist.Add(a.y);
                teleportMid.Add(a.z);
                teleportFar.Add(a.w);
            }
            
            if (b.gameObject.scene.name.StartsWith("Sun"))
            {
                sun.Add(a);
                sunNear.Add(a.x);
                sunDist.Add(a.y);
                sunMid.Add(a.z);
                sunFar.Add(a.w);
            }

            game.Add(a);
            gameNear.Add(a.x);
            gameDist.Add(a.y);
            gameMid.Add(a.z);
            gameFar.Add(a.w);
        }

        // Ascending order puts the smallest value of each measure at [0] and the largest at
        // [Count-1]. The Vector4 lists stay in discovery order.
        transversiumNear.Sort();
        transversiumDist.Sort();
        transversiumMid.Sort();
        transversiumFar.Sort();

        bulletNear.Sort();
        bulletDist.Sort();
        bulletMid.Sort();
        bulletFar.Sort();

        cloakNear.Sort();
        cloakDist.Sort();
        cloakMid.Sort();
        cloakFar.Sort();

        teleportNear.Sort();
        teleportDist.Sort();
        teleportMid.Sort();
        teleportFar.Sort();

        sunNear.Sort();
        sunDist.Sort();
        sunMid.Sort();
        sunFar.Sort();

        gameNear.Sort();
        gameDist.Sort();
        gameMid.Sort();
        gameFar.Sort();
    }

    /// <summary>
    /// Rebuilds the camera pose a box asks for around the world origin and casts three rays at the
    /// horizontal plane through the origin.
    /// </summary>
    Vector4 calc(CameraBlendBox box)
    {
        Plane p = new Plane(Vector3.up, Vector3.zero);
        // Zoom
        float dist = camera.camDistance * camera.fov_zoomScale * (1 + box.targetZoomOffset * 0.2f);
        // Angle
        float angle = (camera.defaultAngle + box.targetAngleOffset) * Mathf.Deg2Rad;
        float fov = camera.cameraComponent.fieldOfView / 2f * Mathf.Deg2Rad;

        //Direction
        Vector3 direction = new Vector3(0, Mathf.Sin(angle), -Mathf.Cos(angle));
        // The camera sits at direction * dist, above and behind the origin. The outside ray tilts
        // half the field of view more steeply down than the view axis and the inside ray half of
        // it less, so they meet the ground at the near and far edges of the view.
        Ray outside = new Ray(direction * dist, new Vector3(0, -Mathf.Sin(angle + fov), Mathf.Cos(angle + fov)));
        Ray center = new Ray(direction * dist, -direction);
        Ray inside = new Ray(direction * dist, new Vector3(0, -Mathf.Sin(angle - fov), Mathf.Cos(angle - fov)));

        // Example: angle 45°, field of view 60° and dist 10 put the camera 7.07 up. The outside
        // ray at 75° hits after 7.07 / sin 75° ≈ 7.32, the centre ray after 10, and the inside ray
        // at 15° after 7.07 / sin 15° ≈ 27.3.
        Vector4 result = new Vector4();
        // Raycast's return value is ignored. A ray that is level or points away from the plane
        // leaves 0 or a negative distance, which happens to the inside ray once angle minus half
        // the fov is 0 or less.
        p.Raycast(outside, out result.x);
        p.Raycast(center, out result.y);
        // Because direction has unit length, this equals dist, and it matches y whenever the
        // centre ray hits.
        result.z = Vector3.Distance(Vector3.zero, direction * dist);
        p.Raycast(inside, out result.w);

        return result;
    }

    /// <summary>
    /// Repeats calc's three rays from the camera's actual position, using only defaultAngle with no
    /// box offsets, against a horizontal plane at the character's height.
    /// </summary>
    private void Update()
    {
        // Straight-line distance, not a ground distance.
        distance = Vector3.Distance(character.position, camera.transform.position);

        Plane p = new Plane(Vector3.up, character.position);

        float angle = camera.defaultAngle * Mathf.Deg2Rad;
        float fov = camera.cameraComponent.fieldOfView / 2 * Mathf.Deg2Rad;

        Ray outside = new Ray(camera.transform.position, new Vector3(0, -Mathf.Sin(angle + fov), Mathf.Cos(angle + fov)));
        Ray center = new Ray(camera.transform.position, new Vector3(0, -Mathf.Sin(angle), Mathf.Cos(angle)));
        Ray inside = new Ray(camera.transform.position, new Vector3(0, -Mathf.Sin(angle - fov), Mathf.Cos(angle - fov)));

        p.Raycast(outside, out near);
        p.Raycast(center, out mid);
        p.Raycast(inside, out far);
    }
}

/*
 * Drives distance and pan parameters on two carriers' flying-container and pillar-retract sounds,
 * measured from a point that mirrors the player's position. SetOffsetAndPlay must run first: it
 * builds all eight parameters, caches the pillar positions and enables Update. Every frame, Update
 * moves this object to the player's position, plus a fixed offset outside the Cloak universe, and
 * feeds each source's distance and x difference to its parameters. StopSpatializing halts these
 * updates and leaves the last values in place.
 */
using UnityEngine;

public class AudioFlyingContainerAttenOffset : MonoBehaviour
{

    Vector3 _pos1Clk = new Vector3(2154.080f, 8.0f, 605.910f); //htel
    Vector3 _pos2Tel = new Vector3(2849.500f, 13.0f, 381.820f);//birdserve

    public ContainerCarrier carrierA;
    public ContainerCarrier carrierB;
    AudioParameter distanceCarrierA;
    AudioParameter panCarrierA;
    AudioParameter distanceCarrierB;
    AudioParameter panCarrierB;
    AudioParameter distancePillarA;
    AudioParameter panPillarA;
    AudioParameter distancePillarB;
    AudioParameter panPillarB;
    Vector3 pillarAPos;
    Vector3 pillarBPos;

    Transform _mirrorTransform;
    /// <summary>
    /// A fixed translation between the two positions above, computed once in SetOffsetAndPlay.
    /// </summary>
    Vector3 _offset;

    bool _running = false;

    public void SetOffsetAndPlay()
    {
        _mirrorTransform = this.transform;
        _offset = _pos1Clk - _pos2Tel;
        // Pillar positions are read once here, while carrier positions are read every frame, so
        // each pillar is measured from where its tower stood at this call.
        pillarAPos = carrierA.towerAnimator.transform.position;
        pillarBPos = carrierB.towerAnimator.transform.position;
        distanceCarrierA = new AudioParameter(carrierA.audContainerFly, "FlyingOrbContainer_Distance", carrierA);
        panCarrierA = new AudioParameter(carrierA.audContainerFly, "FlyingOrbContainer_Pan", carrierA);
        distancePillarA = new AudioParameter(carrierA.audPillarRetract, "FlyingOrbContainer_Distance", carrierA);
        panPillarA = new AudioParameter(carrierA.audPillarRetract, "FlyingOrbContainer_Pan", carrierA);

        distanceCarrierB = new AudioParameter(carrierB.audContainerFly, "FlyingOrbContainer_Distance", carrierB);
        panCarrierB = new AudioParameter(carrierB.audContainerFly, "FlyingOrbContainer_Pan", carrierB);
        distancePillarB = new AudioParameter(carrierB.audPillarRetract, "FlyingOrbContainer_Distance", carrierB);
        panPillarB = new AudioParameter(carrierB.audPillarRetract, "FlyingOrbContainer_Pan", carrierB);
        _running = true;
    }

    public void StopSpatializing()
    {
        _running = false;
    }

    private void Update()
    {
        if (_running)
        {
            // In the Cloak universe the mirrored point sits on the player; in any other universe
            // it is shifted by _offset.
            if (Globals.warpManager.GetCurrentUniverse().type != OrbAbility.OrbAbilityTypes.Cloak)
            {
                _mirrorTransform.position = Globals.player.transform.position + _offset;
            }
            else
            {
                _mirrorTransform.position = Globals.player.transform.position;
            }
            
            float distA = Vector3.Distance(carrierA.carrier.transform.position, _mirrorTransform.position);
            // Pan is a signed x difference, not an angle: a carrier at x 10 with the mirrored
            // point at x 4 gives 6, and the value turns negative when the source has the smaller
            // x.
            float panA = carrierA.carrier.transform.position.x - _mirrorTransform.position.x;
            float distB = Vector3.Distance(carrierB.carrier.transform.position, _mirrorTransform.position);
            float panB = carrierB.carrier.transform.position.x - _mirrorTransform.position.x;

            float distPA = Vector3.Distance(pillarAPos, _mirrorTransform.position);
            float panPA = pillarAPos.x - _mirrorTransform.position.x;
            float distPB = Vector3.Distance(pillarBPos, _mirrorTransform.position);
            float panPB = pillarBPos.x - _mirrorTransform.position.x;

            // Both events of a carrier use the same parameter names, but each AudioParameter is
            // bound to its own event, so each event receives its own distance and pan.
            distanceCarrierA.Set(distA);
            panCarrierA.Set(panA);
            distanceCarrierB.Set(distB);
            panCarrierB.Set(panB);

            distancePillarA.Set(distPA);
            panPillarA.Set(panPA);
            distancePillarB.Set(distPB);
            panPillarB.Set(panPB);
        }
    }
}

/*
 * Accepts an OrbBot and reports two positions used to dock and attach it.
 */
using Gameplay;
using UnityEngine;

public interface IRobotReceiver
{
    void ReceiveRobot(OrbBot robot);

    Vector3 GetRobotDockPosition();

    Vector3 GetAttachPosition();
}

/*
 * Contract a camera queries for activity, position, velocity and forward vectors, with two methods
 * filling caller-supplied lists with positions.
 */
using UnityEngine;
using System.Collections.Generic;

public interface ICameraman2DObject
{
    bool IsActive();
    Vector3 GetWorldPosition();
    void FillPositionsToTrackForCamera(List<Vector3> positions);
    void FillPointsOfInterestForCamera(List<Vector3> positions);
    Vector2 GetVelocityVectorInWorld();
    Vector2 GetForwardVectorInWorld();
}

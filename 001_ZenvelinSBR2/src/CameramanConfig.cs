/*
 * Holds camera tuning values in a ScriptableObject asset that is created from the Unity asset menu
 * under Configs. The fields are plain public data with defaults. The Range attributes only limit
 * the inspector sliders, so code can still assign values outside them.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CameramanConfig", menuName = "Configs/CameramanConfig", order = 3)]
public class CameramanConfig : ScriptableObject
{
    [Header("Camera Movement")]
    [Range(0f, 200f)]
    public float FollowSpeedPosition = 8f;
    /// <summary>
    /// This field has no Range attribute, so the inspector accepts any value, including one below
    /// FollowSpeedPosition.
    /// </summary>
    public float MaxFollowSpeedPosition = 200f;
    [Range(0f, 20f)]
    public float FollowSpeedZoom = 8f;

    [Range(0f, 6f)]
    public float FollowSpeedChangeRevertDuration = 1f;

    public Vector2 SafeZoneMargins = new Vector2(0.2f, 0.2f);

    // Position
    [Header("Position")]
    [Range(0f, 4f)]
    public float PositionVelocityAvgSec = 1f;
    [Range(0f, 2f)]
    public float PositionVelocityMultiplier = 0.4f;
    [Range(0f, 4f)]
    public float PositionDirectionAvgSec = 1f;
    [Range(0f, 50f)]
    public float PositionDirectionMultiplier = 7f;
    [Range(0f, 6f)]
    public float PositionDistanceToGroundAvgSec = 1f;

    // Focus
    [Header("Focus Area")]
    [Range(0f, 4f)]
    public float FocusVelocityAvgSec = 1f;
    [Range(0f, 2f)]
    public float FocusVelocityMultipler = 1f;
    [Range(0f, 4f)]
    public float FocusDirectionAvgSec = 1f;
    [Range(0f, 10f)]
    public float FocusDirectionMultipler = 7f;
    /// <summary>
    /// Unlike its neighbours this field has no initializer, so a new asset starts it at 0.
    /// </summary>
    [Range(0f, 4f)]
    public float FocusDistanceToGroundAvgSec;

    [Header("Min /Max")]
    [Range(0f, 15f)]
    public float MinDistance = 7f;
    /// <summary>
    /// The slider starts at 15, where MinDistance's slider ends, so with the sliders alone
    /// MinDistance can't exceed MaxDistance.
    /// </summary>
    [Range(15f, 55f)]
    public float MaxDistance = 25f;
    [Range(0f, 200f)]
    public float GliderMaxDistanceIncrease = 15f;

    [Header("ExtraDistance")]
    [Range(0f, 30f)]
    public float ExtraDistance = 3f;

    [Header("Cam Lead")]
    [Range(0f, 3f)]
    public float LeadStrength = 0.6f;
}

/*
 * Moves a camera holder every fixed step so that the tracked object, and any extra focus points,
 * stay framed. X and Y ease toward the average of the tracked positions, and the camera pitch is
 * corrected for. Z is set far enough back for every point of interest to fit inside both the
 * horizontal and the vertical field of view. A final correction pushes the holder so the tracked
 * object stays inside the viewport safe zone. Update separately eases temporary follow-speed
 * factors back to one. SetGameCamera and SetObjectToTrack must be called first; until then both
 * loops do nothing.
 */
using System;
using System.Collections.Generic;
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class Cameraman2D : MonoBehaviour
    {
        /// <summary>
        /// The factors given to the last ChangeFollowSpeedByFactorForTime call. The revert in
        /// Update lerps from these to one.
        /// </summary>
        protected Vector2 followSpeedChangeFactorsStart = Vector2.one;
        /// <summary>
        /// Per-axis multipliers on the X/Y lerp rate. At zero the camera stops following on that
        /// axis. Zoom is not affected.
        /// </summary>
        protected Vector2 followSpeedChangeFactors = Vector2.one;

        /// <summary>
        /// Supplies the follow speeds, distance limits and safe-zone margins. It is read every
        /// fixed step, so it must be assigned before tracking starts.
        /// </summary>
        public CameramanConfig Config;

        /// <summary>
        /// Can be used to move the final camera position. Relative to tracked objects.
        /// </summary>
        [NonSerialized]
        public float DistanceOffset = 0f;


        protected Transform gameCameraHolder;
        protected Camera gameCamera;

        protected ICameraman2DObject objectToTrack;
        protected List<Vector3> extraFocusLocations;

        // buffers
        protected List<Vector3> tmpPositionsToFollow = new List<Vector3>(10);
        /// <summary>
        /// Buffers are cleared and refilled on each call, which reuses memory. Their contents are
        /// only valid until the next call.
        /// </summary>
        protected List<Vector3> tmpPositionsOfInterest = new List<Vector3>(10);
        protected List<Vector3> tmpCalcCenterForPositions = new List<Vector3>(30);
        protected List<Vector3> tmpCalcCamDistanceForPositions = new List<Vector3>(30);

        /// <summary>
        /// Each call to GetAdaptiveFollowSpeedForPosition adds one x-velocity sample, so the
        /// average covers recent fixed steps. It is constructed with 10.
        /// </summary>
        protected Zenvelin.Helpers.FloatAverageQueue tmpFollowSpeedsForPositionX = new Zenvelin.Helpers.FloatAverageQueue(10);

        public void SetObjectToTrack(ICameraman2DObject obj)
        {
            this.objectToTrack = obj;
        }

        public void SetGameCamera(Transform cameraHolder, Camera cam)
        {
            this.gameCameraHolder = cameraHolder;
            this.gameCamera = cam;
            // Seeds the target from the camera's current position so there is a valid value before
            // the first fixed step.
            this.targetPosition = gameCamera.transform.position;
        }

        protected float followSpeedChangeTimer;
        protected float followSpeedChangeRevertTimer;

        [NonSerialized]
        public float MaxDistanceOffset = 0f;

        private void Awake()
        {
            extraFocusLocations = new List<Vector3>();
        }

        private void Update() {
            if (gameCamera != null && gameCamera.isActiveAndEnabled && this.objectToTrack != null && this.objectToTrack.IsActive())
            {
                // while actively loosing tracking do nothing
                if (followSpeedChangeTimer > 0)
                {
                    followSpeedChangeTimer -= Time.deltaTime;
                }

                // Revert the follow speed factor back to normal.
                else if (Mathf.Abs(1f - followSpeedChangeFactors.x) > 0.05f || Mathf.Abs(1f - followSpeedChangeFactors.y) > 0.05f)
                {
                    // t runs from 0 to 1 as the revert timer counts down. With a duration of 1 s,
                    // 0.25 s in gives t = 0.25, so a factor of 0.2 becomes 0.4. Mathf.Lerp clamps
                    // t, so overshooting leaves the factor at 1.
                    followSpeedChangeRevertTimer -= Time.deltaTime;
                    var t = 1.0f - (followSpeedChangeRevertTimer / Config.FollowSpeedChangeRevertDuration);
                    followSpeedChangeFactors.x = Mathf.Lerp(followSpeedChangeFactorsStart.x, 1f, t);
                    followSpeedChangeFactors.y = Mathf.Lerp(followSpeedChangeFactorsStart.y, 1f, t);
                }
                else
                {
                    // Once both factors are within 0.05 of one, they snap to exactly one.
                    followSpeedChangeFactors = Vector2.one;
                }
            }
        }

        private void FixedUpdate() {
            if (gameCamera != null && gameCamera.isActiveAndEnabled && this.objectToTrack != null && this.objectToTrack.IsActive())
            {
                CenterCameraOnTrackedObjects(false);
            }
        }

        /// <summary>
        /// The higher the speed the faster the camera will follow. Limited by Config.MaxFollowSpeedPosition.
        /// </summary>
        /// <returns></returns>
        protected float GetAdaptiveFollowSpeedForPosition(float followSpeedForPosition)
        {
            var velocity = this.objectToTrack.GetVelocityVectorInWorld();
            tmpFollowSpeedsForPositionX.Enqueue(velocity.x);
            tmpFollowSpeedsForPositionX.UpdateAverage();
            // With an average |vx| of 35, factor = (35 - 15) / 40 = 0.5, so the speed is halfway
            // from FollowSpeedPosition to MaxFollowSpeedPosition, capped at 200. Below 15 the base
            // speed is used.
            var factor = Mathf.Max(0f, (Mathf.Abs(tmpFollowSpeedsForPositionX.Average()) - 15f) / 40f);
            if (factor > 0)
            {
                followSpeedForPosition = Mathf.Min(200f, Config.FollowSpeedPosition + Mathf.Max(0f, Config.MaxFollowSpeedPosition - Config.FollowSpeedPosition) * factor);
            }
            return followSpeedForPosition;
        }

        protected Vector3 targetPosition;
        protected float leftRightAddition;

        public void CenterCameraOnTrackedObjects(bool immediately)
        {
            this.objectToTrack.FillPositionsToTrackForCamera(tmpPositionsToFollow);
            var averagePositionOfTrackedObjects = CalcCenterForPositions(tmpPositionsToFollow);

            if (averagePositionOfTrackedObjects.HasValue)
            {
                float dt = Time.fixedDeltaTime;

                float followSpeedForPosition = Config.FollowSpeedPosition;

                // Go towards the play field edges faster
                followSpeedForPosition = GetAdaptiveFollowSpeedForPosition(followSpeedForPosition);

                // Calculate X,Y based on main object position
                float offsetZ;
                {
                    // Equals π/180. Tan(pitch) times the depth gap gives the vertical shift where
                    // the tilted view meets the object's plane. For example, 10° at 20 units gives
                    // about 3.5.
                    float deg2rad = 1 / 360f * 2f * Mathf.PI;
                    float addViewAngleZ = Mathf.Tan(deg2rad * gameCameraHolder.transform.rotation.eulerAngles.x) * Mathf.Abs(gameCameraHolder.transform.position.z - this.objectToTrack.GetWorldPosition().z);
                    offsetZ = addViewAngleZ;
                }
                // The lerp fraction is speed × factor × dt. Passing 1 when immediately is set
                // jumps straight to the target. Mathf.Lerp clamps fractions above 1, which also
                // gives a jump.
                float newX = Mathf.Lerp(gameCameraHolder.transform.position.x, averagePositionOfTrackedObjects.Value.x, immediately ? 1 : followSpeedForPosition * this.followSpeedChangeFactors.x * dt);
                // This Y is provisional and only feeds the zoom calculation below. It is
                // recomputed after the new Z is known.
                float newY = Mathf.Lerp(gameCameraHolder.transform.position.y - offsetZ, averagePositionOfTrackedObjects.Value.y, immediately ? 1 : followSpeedForPosition * this.followSpeedChangeFactors.y * dt);

                // Zoom
                this.objectToTrack.FillPointsOfInterestForCamera(tmpPositionsOfInterest);
                var newZ = CalcCameraDistanceForPositions(newX, newY, tmpPositionsOfInterest);
                newZ = Mathf.Lerp(gameCameraHolder.transform.position.z, newZ, immediately ? 1 : Config.FollowSpeedZoom * dt);

                // Calculate Y with respect to average Y and zoom (re-use center for new vector. Zoom changes zPos). 
                // This makes the center point stay more centered as you zoom and pan.
                {
                    float deg2rad = 1f / 360f * 2f * Mathf.PI;
                    // Recomputed with the new depth so that zooming in or out keeps the center
                    // point at the same place on screen.
                    offsetZ = Mathf.Tan(deg2rad * gameCameraHolder.transform.rotation.eulerAngles.x) * Mathf.Abs(newZ - averagePositionOfTrackedObjects.Value.z);
                }
                newY = Mathf.Lerp(gameCameraHolder.transform.position.y, averagePositionOfTrackedObjects.Value.y + offsetZ, immediately ? 1 : followSpeedForPosition * this.followSpeedChangeFactors.y * dt);
                targetPosition = new Vector3(newX, newY, newZ);

                Zenvelin.Helpers.UtilsDebug.DrawCircle(averagePositionOfTrackedObjects.Value, 0.2f, Color.blue);

                Vector2 margins = Config.SafeZoneMargins;

                // The holder is set twice. Here it takes the provisional target, and below it
                // takes the target after the safe-zone correction.
                gameCameraHolder.transform.position = targetPosition;

                Vector3 vpCarPos = gameCamera.WorldToViewportPoint(this.objectToTrack.GetWorldPosition(), Camera.MonoOrStereoscopicEye.Mono);
                // Margins are viewport fractions per side. With an x margin of 0.1, the object
                // must stay between 0.1 and 0.9.
                if (vpCarPos.x < margins.x || vpCarPos.x > 1f - margins.x || vpCarPos.y < margins.y || vpCarPos.y > 1f - margins.y)
                {
                    // Clamps the object's viewport point into the safe zone at the same depth and
                    // converts it back to world space. For example, x 0.95 becomes 0.9.
                    Vector3 targetInSafeZone = gameCamera.ViewportToWorldPoint(new Vector3(
                        Mathf.Clamp(vpCarPos.x, margins.x, 1 - margins.x),
                        Mathf.Clamp(vpCarPos.y, margins.y, 1 - margins.y),
                        vpCarPos.z));

                    Zenvelin.Helpers.UtilsDebug.DrawCircle(targetInSafeZone, 1, Color.red);

                    // The gap between the object and the clamped point is how far it lies outside
                    // the zone. Shifting X and Y by that gap leaves Z unchanged.
                    Vector3 addition = (this.objectToTrack.GetWorldPosition() - targetInSafeZone);
                    targetPosition.x += addition.x;
                    targetPosition.y += addition.y;
                }

                gameCameraHolder.transform.position = targetPosition;
            }
            else
            {
                Debug.LogWarning("Cameraman could not center on any object because the new target position is null.");
            }
        }
        
        /// <summary>
        /// Merges the given positions with the extra focus locations. The result is null only when
        /// both are empty.
        /// </summary>
        public Vector3? CalcCenterForPositions(List<Vector3> positions)
        {
            this.tmpCalcCenterForPositions.Clear();
            this.tmpCalcCenterForPositions.AddRange(positions);
            this.tmpCalcCenterForPositions.AddRange(extraFocusLocations);
            return CalcVectorAverage(this.tmpCalcCenterForPositions);
        }
        
        /// <summary>
        /// For a maximum offset d and a half field of view θ, the required distance is d / tan θ.
        /// With d = 10 and a 90° horizontal field of view, tan 45° = 1, so the distance is 10.
        /// </summary>
        public float CalcCameraDistanceForPositions(float centerX, float centerY, List<Vector3> positions)
        {
            this.tmpCalcCamDistanceForPositions.Clear();
            this.tmpCalcCamDistanceForPositions.AddRange(positions);
            this.tmpCalcCamDistanceForPositions.AddRange(extraFocusLocations);

            // Horizontal distance
            float distX = float.NegativeInfinity;
            {
                // With an empty list, distX stays at negative infinity. That makes the required
                // distance negative infinity, and the clamp then falls back to MinDistance.
                for (int i = 0; i < tmpCalcCamDistanceForPositions.Count; i++)
                {
                    var point = tmpCalcCamDistanceForPositions[i];
                    var dist = Mathf.Abs(point.x - centerX);
                    if (dist > distX)
                        distX = dist;
                }
            }
            float camDistanceRequiredX = (distX / Mathf.Tan(gameCamera.GetHorizontalFieldOfViewInRad() / 2f));
            
            // Vertical distance
            float distY = float.NegativeInfinity;
            {
                for(int i = 0; i < tmpCalcCamDistanceForPositions.Count; i++)
                {
                    var point = tmpCalcCamDistanceForPositions[i];
                    var dist = Mathf.Abs(point.y - centerY);
                    if (dist > distY)
                        distY = dist;
                }
            }
            // Camera.fieldOfView is the vertical angle in degrees, so it is converted to radians
            // before halving.
            float camDistanceRequiredY = (distY / Mathf.Tan(gameCamera.fieldOfView * (1f / 360f * 2f * Mathf.PI) / 2f));

            // Final Z
            float newZ = -1f * Mathf.Clamp(Mathf.Max(camDistanceRequiredX, camDistanceRequiredY) + Config.ExtraDistance, Config.MinDistance, Config.MaxDistance + MaxDistanceOffset) + DistanceOffset;

            return newZ;
        }

        /// <summary>
        /// Returns null for a null or empty list, and a single element as is. Otherwise it uses the
        /// Average extension.
        /// </summary>
        public Vector3? CalcVectorAverage(List<Vector3> vectors)
        {
            int count = vectors != null ? vectors.Count : 0;
            if (vectors != null && count > 0)
            {
                if (count == 1)
                    return vectors[0];
                else
                    return vectors.Average();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses Vector3 equality, so a location already present, or repeated in the input, is
        /// stored only once.
        /// </summary>
        public void AddExtraFocusLocations(Vector3[] locations)
        {
            Array.ForEach(locations, c => {
                if (!extraFocusLocations.Contains(c))
                {
                    this.extraFocusLocations.Add(c);
                }
            });
        }

        /// <summary>
        /// Because adding never creates duplicates, removing one occurrence clears the location.
        /// </summary>
        public void RemoveExtraFocusLocations(Vector3[] locations)
        {
            Array.ForEach(locations, c => {
                if (this.extraFocusLocations.Contains(c))
                {
                    this.extraFocusLocations.Remove(c);
                }
            });
        }

        /// <summary>
        /// Temporarily alters the follow speed factor for the given amount of time after which it will be reverted back to normal.
        /// Use for camera shakes.
        /// </summary>
        public void ChangeFollowSpeedByFactorForTime(Vector2 factors, float keepFactorsForSec)
        {
            // The revert countdown only starts once followSpeedChangeTimer has reached zero in
            // Update. For example, factors (0,0) for 0.5 s freeze X/Y following for 0.5 s, then
            // ease back.
            followSpeedChangeRevertTimer = Config.FollowSpeedChangeRevertDuration; // will automatically revert after some time 
            followSpeedChangeTimer = keepFactorsForSec;            // do not revert until the timer is 0
            followSpeedChangeFactors = factors;
            // Stored so the revert can lerp from the original factors instead of the partly
            // reverted ones.
            followSpeedChangeFactorsStart = factors;
        }

        public void Reset()
        {
            // DistanceOffset is not cleared here.
            MaxDistanceOffset = 0f;
            followSpeedChangeFactorsStart = Vector2.one;
            followSpeedChangeFactors = Vector2.one;
            followSpeedChangeTimer = 0f;
            followSpeedChangeRevertTimer = 0f;

            // Checked because the list is created in Awake and may not exist yet.
            if (extraFocusLocations != null)
                extraFocusLocations.Clear();
        }
    }
}

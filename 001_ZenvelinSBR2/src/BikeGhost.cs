/*
 * Drives the visuals of a ghost bike. Update spins the wheels from a velocity measured by position
 * change and fades the ghost by its distance reported by Game while the player races. It then
 * writes darkened colours into per-renderer material property blocks. A ColorVolumeReceiver hooked
 * up in Awake calls back on colour changes; these tint the bike, pass the tint on to
 * CharacterGhost and tint any active glider. While highlighted, FixedUpdate samples velocity and
 * forward direction into averaging queues that callers read over a chosen window.
 */
using Zenvelin.Helpers;
using System;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class BikeGhost : BikeBase
    {
        public Color DefaultColor = Color.white;
        public Color Color = Color.white;

        [Header("Graphics")]
        public MeshRenderer BikeMesh;
        public MeshRenderer BikeFrontMesh;
        public MeshRenderer BikeBackMesh;
        public MeshRenderer FrontWheelMesh;
        public MeshRenderer BackWheelMesh;

        /// <summary>
        /// One block per renderer slot, so each material colour is overridden per renderer without
        /// creating material instances.
        /// </summary>
        protected MaterialPropertyBlock BikePartsMatProp;
        protected MaterialPropertyBlock BikeChassisProp;
        protected MaterialPropertyBlock BikePlateProp;
        protected MaterialPropertyBlock BikeFrontMatProp;
        protected MaterialPropertyBlock BikeBackMatProp;
        protected MaterialPropertyBlock FrontWheelMatProp;
        protected MaterialPropertyBlock BackWheelMatProp;

        [Range(0, 1)]
        public float GraphicsColorVolumeTintStrength = 0.3f;
        protected Zenvelin.Helpers.ColorVolume.ColorVolumeReceiver colorVolumeReceiver;
        /// <summary>
        /// 1 means fully visible; Update recomputes it in the range 0 to 1 every frame.
        /// </summary>
        protected float visibility;

        /// <summary>
        /// The tint is skipped while no glider is spawned or the glider object is switched off.
        /// </summary>
        public void gliderOnColorVolumeColorChanged(Color oldColor, Color newColor, float transitionProgress, bool isInyAnyVolume)
        {
            if (gliderCurrentInstance != null && gliderCurrentInstance.gameObject.activeSelf)
            {
                // Tints while inside a volume or while a transition is under 99% done; once
                // outside every volume, the glider goes back to its default colour.
                if (isInyAnyVolume || transitionProgress < 0.99f)
                {
                    // With strength 0.3 the colour is 70% the glider default and 30% the volume
                    // colour.
                    gliderCurrentInstance.SetColor(Color.Lerp(gliderCurrentInstance.DefaultColor, newColor, GraphicsColorVolumeTintStrength));
                }
                else
                {
                    gliderCurrentInstance.ResetColor();
                }
            }
        }

        [Header("General")]
        public BikeAndCharacterGhost BikeAndCharacterGhost;
        public CharacterGhost CharacterGhost;

        protected bool isHighlighted;
        protected Helpers.Vector2AverageQueue velocities;
        protected Helpers.Vector2AverageQueue forwardVectors;
        protected Vector3 posInWorld = Vector3.zero;
        protected Vector3 velocityVector = Vector3.zero;
        protected bool posInWorldInitialized = false;
        protected float tmpAverageDeltaCountdown = 0;
        protected int spriteOrderInLayerOffset = 0;

        public float Visibility
        {
            get => visibility;
        }

        /// <summary>
        /// Must run before the first Update, because updateColors uses these blocks; GetComponent
        /// expects a ColorVolumeReceiver on the same object.
        /// </summary>
        protected void awakeGraphics()
        {
            BikePartsMatProp = new MaterialPropertyBlock();
            BikeChassisProp = new MaterialPropertyBlock();
            BikePlateProp = new MaterialPropertyBlock();
            BikeFrontMatProp = new MaterialPropertyBlock();
            BikeBackMatProp = new MaterialPropertyBlock();
            FrontWheelMatProp = new MaterialPropertyBlock();
            BackWheelMatProp = new MaterialPropertyBlock();

            colorVolumeReceiver = GetComponent<Helpers.ColorVolume.ColorVolumeReceiver>();
            colorVolumeReceiver.OnColorChanged += OnColorVolumeColorChanged;

            visibility = 1f;
        }

        protected void updateGraphics()
        {
            var radiusInMeters = 1.5f;
            // Degrees added on each Update call: with Velocity 3 and radius 1.5 the front wheel
            // turns by -720.
            float rotSpeed = (-Velocity / radiusInMeters) * 360;
            FrontWheel.transform.AddToLocalEulerAngleZ(rotSpeed);

            // While either speed mechanic is started the back wheel uses radius 3, so at Velocity
            // 3 it turns -360 while the front still turns -720.
            if (this.BikeAndCharacterGhost.IsAnyMechanicStarted(Mechanic.SpeedLeft, Mechanic.SpeedRight))
            {
                radiusInMeters = 3f; // The bike has bigger wheels when turbo
                rotSpeed = (-Velocity / radiusInMeters) * 360;
            }
            BackWheel.transform.AddToLocalEulerAngleZ(rotSpeed);

            // update visibility
            if (this.BikeAndCharacterGhost.IsPlayerRacing)
            {
                var distance = this.BikeAndCharacterGhost.Game.GetDistanceTo(this.transform.position);
                // Linear fade: a distance of 3 gives 3/6 - 0.1 = 0.4. Up to 0.6 it clamps to 0,
                // and from 6.6 up it reaches 1. A negative distance keeps the ghost fully visible.
                if (distance >= 0)
                {
                    float maxDistance = 6f;
                    float radius = 0.1f;
                    visibility = Mathf.Clamp((distance / maxDistance) - radius, 0, 1f);
                    this.CharacterGhost.SetVisibility(visibility);
                }
                else
                {
                    visibility = 1f;
                    this.CharacterGhost.SetVisibility(visibility);
                }
            }
            else
            {
                visibility = 1f;
                this.CharacterGhost.SetVisibility(visibility);
            }

            updateColors();
        }

        /// <summary>
        /// Writes the current Color and visibility into every slot: three materials on the main
        /// mesh and one on each other part.
        /// </summary>
        protected void updateColors()
        {
            SetGhostMaterialVisibility(BikeMesh, BikePartsMatProp, 0, Color, visibility);
            SetGhostMaterialVisibility(BikeMesh, BikeChassisProp, 1, Color, visibility);
            SetGhostMaterialVisibility(BikeMesh, BikePlateProp, 2, Color, visibility);
            SetGhostMaterialVisibility(BikeFrontMesh, BikeFrontMatProp, 0, Color, visibility);
            SetGhostMaterialVisibility(BikeBackMesh, BikeBackMatProp, 0, Color, visibility);
            SetGhostMaterialVisibility(FrontWheelMesh, FrontWheelMatProp, 0, Color, visibility);
            SetGhostMaterialVisibility(BackWheelMesh, BackWheelMatProp, 0, Color, visibility);
        }

        /// <summary>
        /// Keeps the hue and saturation of baseColor and sets brightness from visibility, so 0
        /// gives 0.5 and 1 gives 1. The result goes through UtilsColor.GetDarkestColor together
        /// with baseColor. The block is read back first so that other properties already set on
        /// that slot are kept.
        /// </summary>
        public static void SetGhostMaterialVisibility(Renderer renderer, MaterialPropertyBlock materialPropertyBlock, int materialIndex, Color baseColor, float visibility)
        {
            Color.RGBToHSV(baseColor, out float hue, out float saturation, out _);
            var modColor = Color.HSVToRGB(hue, saturation, 0.5f + (0.5f * visibility));
            renderer.GetPropertyBlock(materialPropertyBlock, materialIndex);
            materialPropertyBlock.SetColor("_BaseColor", Helpers.UtilsColor.GetDarkestColor(baseColor, modColor));
            renderer.SetPropertyBlock(materialPropertyBlock, materialIndex);
        }

        /// <summary>
        /// Same brightness rule for sprites, but the result is written straight back to the sprite
        /// colour, so repeated calls start from the already adjusted colour.
        /// </summary>
        public static void SetSpriteVisibility(SpriteRenderer spriteRenderer, float visibility)
        {
            Color.RGBToHSV(spriteRenderer.color, out float hue, out float saturation, out _);
            var modColor = Color.HSVToRGB(hue, saturation, 0.5f + (0.5f * visibility));
            spriteRenderer.color = Helpers.UtilsColor.GetDarkestColor(spriteRenderer.color, modColor);
        }

        public void OnColorVolumeColorChanged(Color oldColor, Color newColor, float transitionProgress, bool isInyAnyVolume)
        {
            // Transition time shrinks as the ghost speeds up. Velocity 2 gives 0.5 s, any speed
            // above 10 gives 0.1 s, and a stopped ghost (1/0 is infinity) gets 2 s.
            colorVolumeReceiver.AnimationDurationInSec = Mathf.Clamp(1f / Velocity, 0.1f, 2f);

            graphicsOnColorVolumeColorChanged(oldColor, newColor, transitionProgress, isInyAnyVolume);
            gliderOnColorVolumeColorChanged(oldColor, newColor, transitionProgress, isInyAnyVolume);
        }

        public void graphicsOnColorVolumeColorChanged(Color oldColor, Color newColor, float transitionProgress, bool isInyAnyVolume)
        {
            // Derived from DefaultColor each time, so tints do not accumulate; CharacterGhost
            // receives this tinted colour, not the raw volume colour.
            Color = Color.Lerp(DefaultColor, newColor, GraphicsColorVolumeTintStrength);
            updateColors();

            // Ghost
            this.CharacterGhost.OnColorVolumeColorChanged(oldColor, Color, transitionProgress, isInyAnyVolume);
        }

        /// <summary>
        /// The local x axis in world space, including scale, since TransformVector applies it.
        /// </summary>
        public Vector3 ForwardVector => transform.TransformVector(Vector3.right);
        /// <summary>
        /// The implicit conversion drops the z component of the measured velocity.
        /// </summary>
        public Vector2 VelocityVector => velocityVector;
        public float Velocity => VelocityVector.magnitude;
        
        /// <summary>
        /// Queues are created on the first highlight and kept afterwards; removing the highlight
        /// only stops sampling.
        /// </summary>
        public void SetIsHighlighted(bool highlighted)
        {
            isHighlighted = highlighted;
            if (highlighted && velocities == null)
            {
                createAverageQueues();
            }
            this.CharacterGhost.SetIsHighlighted(highlighted);
        }

        /// <summary>
        /// The averaging queues are created at Awake if the ghost is already highlighted, or later when it becomes highlighted.
        /// Their size is the longer averaging window divided by 0.02 s; for example, 1 s gives 50.
        /// </summary>
        public void Awake()
        {
            if (isHighlighted)
            {
                createAverageQueues();
            }
            awakeGraphics();
        }

        protected void createAverageQueues()
        {
            int maxCount = Mathf.RoundToInt((Mathf.Max(this.CharacterGhost.CameramanConfig.PositionVelocityAvgSec, this.CharacterGhost.CameramanConfig.FocusVelocityAvgSec) / Bike.AVERAGE_DELTA_TIME));
            velocities = new Helpers.Vector2AverageQueue(maxCount);
            forwardVectors = new Helpers.Vector2AverageQueue(maxCount);
        }

        private void OnDestroy()
        {
        }

        public void Update()
        {
            updateGraphics();
        }

        public void FixedUpdate()
        {
            if (isHighlighted)
            {
                // The first pass only records a position, so the velocity stays zero until the
                // next FixedUpdate. Inside FixedUpdate, Time.deltaTime returns the fixed step.
                if (posInWorldInitialized)
                {
                    velocityVector = (this.transform.position - posInWorld) / Time.deltaTime;
                }
                posInWorld = this.transform.position;
                posInWorldInitialized = true;

                // Samples are taken once per AVERAGE_DELTA_TIME rather than every physics step,
                // and the oldest entry is dropped once AVERAGE_QUEUE_MAX is reached.
                tmpAverageDeltaCountdown -= Time.deltaTime;
                if (tmpAverageDeltaCountdown <= 0)
                {
                    tmpAverageDeltaCountdown = Bike.AVERAGE_DELTA_TIME;

                    if (velocities.Count >= Bike.AVERAGE_QUEUE_MAX)
                    {
                        velocities.Dequeue();
                    }
                    velocities.Enqueue(VelocityVector, skipAveragePrecalculation: false);

                    if (forwardVectors.Count >= Bike.AVERAGE_QUEUE_MAX)
                    {
                        forwardVectors.Dequeue();
                    }
                    forwardVectors.Enqueue(ForwardVector, skipAveragePrecalculation: false);
                }
            }
        }

        /// <summary>
        /// Averages frameCount queued samples; with 0.02 s samples, a 0.5 s window asks for 25.
        /// Falls back to the instantaneous velocity when the window is one sample or less, or when
        /// no queue exists because the ghost was never highlighted.
        /// </summary>
        public Vector2 GetVelocityVectorAverage(float timeframeInSec = 0.5f)
        {
            int frameCount = Mathf.RoundToInt(timeframeInSec / Bike.AVERAGE_DELTA_TIME);
            if (frameCount > 1 && velocities != null && velocities.Count > 0)
            {
                velocities.UpdateAverage(frameCount);
                return velocities.Average();
            }
            else
            {
                return VelocityVector;
            }
        }

        /// <summary>
        /// Same window rule as GetVelocityVectorAverage, applied to the forward-direction queue.
        /// </summary>
        public Vector2 GetForwardVectorAverage(float timeframeInSec = 0.5f)
        {
            int frameCount = Mathf.RoundToInt(timeframeInSec / Bike.AVERAGE_DELTA_TIME);
            if (frameCount > 1 && forwardVectors != null && forwardVectors.Count > 0)
            {
                forwardVectors.UpdateAverage(frameCount);
                return forwardVectors.Average();
            }
            else
            {
                return ForwardVector;
            }
        }
    }
}

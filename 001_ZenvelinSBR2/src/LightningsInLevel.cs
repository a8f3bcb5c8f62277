/*
 * Drives random lightning strikes over a level. A chain of coroutines waits a random interval, and
 * while a race is running it moves the ray particle systems to the cloud nearest the rider, plays
 * them once or twice, replays a cached flash tween that brightens the cloud edges and ambient
 * light, and plays a matching thunder sound. Awake must run first, because it captures the default
 * lighting and builds the tween that OnDisable and OnDestroy later reset and kill. Enabling starts
 * the chain and disabling stops it and restores the lighting, while Begin, Stop and Lightning let
 * other code restart it, halt it or fire one strike.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using Zenvelin.Helpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Zenvelin.SBR2
{
    public class LightningsInLevel : MonoBehaviour
    {
        public SaveGameProvider SaveGameProvider;
        
        [MasterAudio.SoundGroupAttribute]
        public string OneThunderGroupId;
        [MasterAudio.SoundGroupAttribute]
        public string TwoThunderGroupId;
        [MasterAudio.PlaylistAttribute]
        public string RainPlaylistId;

        public string RainPlaylistControllerName;
        
        public float DeltaTimeMin = 5f;
        public float DeltaTimeMax = 15f;
        
        [Range(0f, 1f)]
        public float DoubleRatio = 0.5f;

        public Light Light;
        [ColorUsage(false, true)]
        public Color ThunderAmbientColor;
        public Color ThunderLightColor;
        public float ThunderCloudsEdgeBrightness;

        public Transform CloudsParent;
        protected MeshRenderer[] clouds;
        /// <summary>
        /// Found once among CloudsParent's children and cached, so renderers added under it later
        /// are never searched.
        /// </summary>
        public MeshRenderer[] Clouds
        {
            get
            {
                if (clouds == null)
                    clouds = CloudsParent.GetComponentsInChildren<MeshRenderer>();
                return clouds;
            }
        }

        public MaterialWithMemory CloudsMaterial;

        protected Color defaultAmbientColor;
        protected Color defaultLightColor;

        #region Rays
        protected ParticleSystem[] particleSystems;
        /// <summary>
        /// Includes inactive children, so ray systems can sit disabled in the hierarchy and still
        /// be moved and played.
        /// </summary>
        public ParticleSystem[] ParticleSystems
        {
            get
            {
                if (particleSystems == null)
                    particleSystems = GetComponentsInChildren<ParticleSystem>(true);
                return particleSystems;
            }
        }
        #endregion

        protected Sequence lightningAnimation;
        protected float lightAnimationProgress;

        protected BikeAndCharacter bikeAndCharacter;
        /// <summary>
        /// Searched across all loaded scenes until found; a null result is not cached, so each
        /// access retries the search.
        /// </summary>
        public BikeAndCharacter BikeAndCharacter
        {
            get
            {
                if (bikeAndCharacter == null)
                {
                    bikeAndCharacter = Utils.FindObjectInAllLoadedScenes<BikeAndCharacter>(true);
                }
                return bikeAndCharacter;
            }
        }

        protected Game game;
        /// <summary>
        /// Same lazy cross-scene lookup as BikeAndCharacter, retried on each access until found.
        /// </summary>
        public Game Game
        {
            get
            {
                if (game == null)
                {
                    game = Utils.FindObjectInAllLoadedScenes<Game>(true);
                }
                return game;
            }
        }

        public void Awake()
        {
            defaultAmbientColor = RenderSettings.ambientLight;
            defaultLightColor = Light.color;

            CloudsMaterial.Memorize();

            lightAnimationProgress = 0.0f;
            // The sequence is kept alive and paused so every strike can Restart the same tween
            // instead of building a new one.
            lightningAnimation = DOTween.Sequence();
            lightningAnimation.SetAutoKill(false);
            // Progress runs from 1 down to 0 over one second with OutQuint easing, so the flash
            // peaks at once and then fades: at progress 0.5 the edge brightness is 30 and ambient
            // light is 1.5 times the default, ending at 0 and the default.
            lightningAnimation.Insert(0f,
                DOTween.To(
                    () => lightAnimationProgress,
                    progress =>
                    {
                        lightAnimationProgress = progress;
                        CloudsMaterial.Material.SetFloat("_EdgeBrightness", lightAnimationProgress * 60f);
                        RenderSettings.ambientLight = Color.LerpUnclamped(defaultAmbientColor, defaultAmbientColor * 2f, lightAnimationProgress);
                    },
                    0f,
                    1f
                    )
                .SetEase(Ease.OutQuint)
                .From(1f, false, false)
                );
            lightningAnimation.Pause();
        }

        public void OnEnable()
        {
            Begin();
        }

        public void OnDisable()
        {
            // Ends the strike chain and returns the lighting and the clouds material to the values
            // captured in Awake, so a disabled object leaves no flash behind.
            StopAllCoroutines();
            RenderSettings.ambientLight = defaultAmbientColor;
            Light.color = defaultLightColor;
            CloudsMaterial.Restore();
            lightningAnimation.Pause();
        }

        public void OnDestroy()
        {
            // Kill(false) discards the tween without jumping it to its end values.
            lightningAnimation.Kill(false);
            lightningAnimation = null;
        }

        public void Begin()
        {
            // Clears any running chain or one-shot strike first so only one loop runs; the first
            // delay is drawn between DeltaTimeMin and DeltaTimeMax.
            StopAllCoroutines();
            StartCoroutine(Lightning(Random.Range(DeltaTimeMin, DeltaTimeMax), true));
        }
        
        // OnEnable is sometimes too early to start a playlist
        public void OnLateEnable()
        {
            // The playlist is started even when audio is off, and is then muted rather than
            // skipped.
            MasterAudio.StartPlaylist(RainPlaylistControllerName, RainPlaylistId);
            if (!SaveGameProvider.SaveGame.EnableAudio)
                MasterAudio.MutePlaylist(RainPlaylistControllerName);
        }

        public void Stop()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Fires one strike with no delay and no loop; Begin or Stop will also cancel it if it is
        /// still waiting.
        /// </summary>
        public void Lightning()
        {
            StartCoroutine(Lightning(0));
        }
        
        public IEnumerator Lightning(float delay, bool loop = false)
        {
            yield return new WaitForSeconds(delay);

            // Outside a race the strike is skipped, but the loop below still schedules the next
            // one.
            if (Game.IsRacing)
            {
                // Every ray system is moved to the cloud nearest the rider's torso before the
                // first one is played.
                var closestCloud = Utils.FindClosestTo(Clouds, BikeAndCharacter.Bike.Character.TorsoBody.transform.position);
                var closestCloudPos = closestCloud.transform.position; 
                foreach (var ps in ParticleSystems)
                {
                    ps.transform.position = closestCloudPos;
                }
                ParticleSystems[0].Play();

                // For a double strike, the first ray system plays again 0.05 seconds later, before
                // the flash tween restarts.
                bool doubleThunder = Utils.RandomResult(DoubleRatio);
                if (doubleThunder)
                {
                    yield return new WaitForSeconds(0.05f);
                    ParticleSystems[0].Play();
                }

                lightningAnimation.Restart();

                // The sound group follows the single or double choice and plays only when audio is
                // enabled in the save game.
                if (doubleThunder)
                {
                    if (SaveGameProvider.SaveGame.EnableAudio)
                        MasterAudio.PlaySound(TwoThunderGroupId);
                }
                else
                {
                    if (SaveGameProvider.SaveGame.EnableAudio)
                        MasterAudio.PlaySound(OneThunderGroupId);
                }
            }

            // Each looping strike starts the next one as a new coroutine with a fresh random
            // delay, so the chain runs until StopAllCoroutines is called.
            if (loop)
                StartCoroutine(Lightning(Random.Range(DeltaTimeMin, DeltaTimeMax), true));
        }
    }
}

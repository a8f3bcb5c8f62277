/*
 * Keeps one biome current. ChangeBiomeTo turns the objects of every other listed biome off and the
 * chosen biome's objects on. It then either sets the ambient light at once or starts a blend that
 * Update advances each frame. Awake applies StartBiome immediately, so the level never opens
 * showing another biome's objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Switches the level's look between biomes: each biome's objects (skies, particles, props) are
    /// shown only while it is current, and the ambient light blends to the biome's over
    /// TransitionDuration.
    /// </summary>
    public class BiomeManagerInLevel : MonoBehaviour
    {
        /// <summary>
        /// One selectable look: its type, target ambient colour and the objects shown while it is
        /// current.
        /// </summary>
        [Serializable]
        public class Biome
        {
            public BiomeType Type;
            public Color AmbientLight = Color.gray;
            public GameObject[] Objects = new GameObject[0];
        }

        public List<Biome> Biomes = new List<Biome>();
        public BiomeType StartBiome = BiomeType.Forest;
        public float TransitionDuration = 2f;

        protected BiomeType currentBiome;
        protected Color fromAmbient, toAmbient;
        /// <summary>
        /// A negative value means no blend is running. Zero or more is the time elapsed since the
        /// blend started.
        /// </summary>
        protected float transitionTime = -1f;

        public BiomeType CurrentBiome => currentBiome;

        protected void Awake()
        {
            ChangeBiomeTo(StartBiome, true);
        }

        public void ChangeBiomeTo(BiomeType type, bool immediately)
        {
            // Find returns the first entry with this type. An unknown type changes nothing, not
            // even CurrentBiome.
            var biome = Biomes.Find(b => b.Type == type);
            if (biome == null)
                return;
            currentBiome = type;

            // Other biomes are hidden before the chosen one is shown. An object listed in both
            // ends up active.
            foreach (var b in Biomes)
                if (b != biome)
                    setObjectsActive(b, false);
            setObjectsActive(biome, true);

            // The blend starts from the current ambient light. A change made mid-blend therefore
            // continues smoothly from the partly blended colour.
            fromAmbient = RenderSettings.ambientLight;
            toAmbient = biome.AmbientLight;
            // A zero or negative duration jumps straight to the target, which keeps Update from
            // dividing by zero.
            if (immediately || TransitionDuration <= 0f)
            {
                RenderSettings.ambientLight = toAmbient;
                transitionTime = -1f;
            }
            else
            {
                transitionTime = 0f;
            }
        }

        protected void setObjectsActive(Biome biome, bool active)
        {
            foreach (var obj in biome.Objects)
                if (obj != null && obj.activeSelf != active)
                    obj.SetActive(active);
        }

        protected void Update()
        {
            if (transitionTime < 0f)
                return;
            transitionTime += Time.deltaTime;
            // Example: with a duration of 2 s, after 0.5 s t = 0.25, a quarter of the way to the
            // target colour.
            float t = Mathf.Clamp01(transitionTime / TransitionDuration);
            RenderSettings.ambientLight = Color.Lerp(fromAmbient, toAmbient, t);
            // Once the target is reached the timer returns to the idle value.
            if (t >= 1f)
                transitionTime = -1f;
        }
    }
}

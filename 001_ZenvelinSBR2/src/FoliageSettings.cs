/*
 * Holds the data for placing foliage. There are lists for trees, rocks, grass and bushes, plus a
 * Stuff list that takes every other FoliageType. Each kind has its own weighted prefab list and
 * its own spacing, margin, slope, scale, ground-intersection and rotation values. Grass adds
 * density, track width, depth limits and a fall-off curve. GetPrefabRatios maps a type to its
 * list, and GetRandomPrefab draws from that list by weight. The drawn PrefabRatio then hands out a
 * random material per slot for a given quality level.
 */
using System;
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// What FoliageGenerator places and how: per kind the spacing, margins, slope limit, scale and
    /// rotation ranges, and the prefabs to pick from by ratio, each with material variants per
    /// material slot and quality level.
    /// </summary>
    [CreateAssetMenu(fileName = "FoliageSettings", menuName = "Configs/FoliageSettings", order = 4)]
    public class FoliageSettings : ScriptableObject
    {
        [Serializable]
        public class MaterialVariants
        {
            /// <summary>Alternatives for one material slot (or child mesh); one is picked at random.</summary>
            public QualityMaterial[] Variants = new QualityMaterial[0];
        }

        /// <summary>
        /// One weighted candidate prefab, together with the material alternatives for its slots.
        /// </summary>
        [Serializable]
        public class PrefabRatio
        {
            public GameObject Prefab;
            /// <summary>
            /// A relative weight, not a fraction. With weights 1 and 3, the second prefab is drawn
            /// about three times in four. Negative values count as 0.
            /// </summary>
            public float Ratio = 1f;
            /// <summary>Indexed by material slot, or by child index for prefabs without a renderer.</summary>
            public MaterialVariants[] Materials = new MaterialVariants[0];

            public bool HasMaterialForIndex(int index)
            {
                // Out-of-range indices, null entries and empty variant lists all give false.
                // Callers can therefore ask about any slot safely.
                return index >= 0 && index < Materials.Length && Materials[index] != null && Materials[index].Variants.Length > 0;
            }

            public Material GetRandomMaterial(int qualityLevel, int index)
            {
                // A slot without variants yields null instead of a material.
                if (!HasMaterialForIndex(index))
                    return null;
                // Only the choice of variant is random. The quality level then decides which
                // material of that variant is used.
                return Utils.PickRandomFrom(Materials[index].Variants).GetMaterial(qualityLevel);
            }
        }

        [Header("Trees")]
        public PrefabRatio[] TreePrefabRatios = new PrefabRatio[0];
        public float TreeMargin = 2f;
        public float TreeDistance = 6f;
        public bool TreesAvoidColorVolumes = true;
        public float TreeSlopeLimit = 30f;
        public float TreeMinScale = 0.8f;
        public float TreeMaxScale = 1.3f;
        public float TreeGroundIntersectionMin = 0.2f;
        public float TreeGroundIntersectionMax = 0.6f;
        public float TreeRotZVarianceInDeg = 5f;
        public float TreeRotYMinInDeg = 0f;
        /// <summary>
        /// With the default range of 0 to 360 degrees, trees may face any direction around Y.
        /// </summary>
        public float TreeRotYMaxInDeg = 360f;

        [Header("Rocks")]
        public PrefabRatio[] RockPrefabRatios = new PrefabRatio[0];
        public float RockMargin = 1f;
        public float RockDistance = 4f;
        public bool RocksAvoidColorVolumes = true;
        public float RockSlopeLimit = 45f;
        public float RockMinScale = 0.5f;
        public float RockMaxScale = 1.5f;
        public float RockGroundIntersection = 0.3f;
        public float RockRotZVarianceInDeg = 30f;
        public bool RocksSmoothNormals = false;

        [Header("Grass")]
        public PrefabRatio[] GrassPrefabRatios = new PrefabRatio[0];
        public float GrassMargin = 0.5f;
        public float GrassDistance = 0.5f;
        public bool GrassAvoidColorVolumes = false;
        public float GrassSlopeLimit = 40f;
        public float GrassMinScale = 0.7f;
        public float GrassMaxScale = 1.2f;
        public float GrassGroundIntersection = 0.05f;
        public float GrassRotZVarianceInDeg = 10f;
        public bool GrassSmoothNormals = true;
        public float GrassDensityFront = 1f;
        public float GrassDensityBack = 1f;
        public float GrassTrackWidth = 2f;
        public float GrassTerrainDepthLimitFront = 1f;
        public float GrassTerrainDepthLimitBack = 1f;
        /// <summary>Chance of grass over the depth into the terrain (0 at the track, 1 at the limit).</summary>
        public AnimationCurve GrassFallOfCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));

        [Header("Bushes")]
        public PrefabRatio[] BushPrefabRatios = new PrefabRatio[0];
        public float BushMargin = 1f;
        public float BushDistance = 3f;
        public bool BushAvoidColorVolumes = true;
        public float BushSlopeLimit = 35f;
        public float BushMinScale = 0.7f;
        public float BushMaxScale = 1.3f;
        public float BushGroundIntersection = 0.2f;
        public float BushRotZVarianceInDeg = 10f;

        [Header("Stuff")]
        public PrefabRatio[] StuffPrefabRatios = new PrefabRatio[0];
        public float StuffMargin = 1f;
        public float StuffDistance = 8f;
        public bool StuffAvoidColorVolumes = true;
        public float StuffSlopeLimit = 30f;
        public float StuffMinScale = 0.8f;
        public float StuffMaxScale = 1.2f;
        public float StuffGroundIntersection = 0.1f;
        public float StuffRotZVarianceInDeg = 5f;

        public PrefabRatio[] GetPrefabRatios(FoliageType type)
        {
            switch (type)
            {
                case FoliageType.Tree: return TreePrefabRatios;
                case FoliageType.Rock: return RockPrefabRatios;
                case FoliageType.Grass: return GrassPrefabRatios;
                case FoliageType.Bush: return BushPrefabRatios;
                // Stuff and any FoliageType not listed above end up here.
                default: return StuffPrefabRatios;
            }
        }

        /// <summary>
        /// Picks a prefab of that kind with a chance proportional to its Ratio; null if there is none.
        /// </summary>
        public PrefabRatio GetRandomPrefab(FoliageType type)
        {
            var ratios = GetPrefabRatios(type);
            if (ratios.Length == 0)
                return null;
            var weights = new float[ratios.Length];
            for (int i = 0; i < ratios.Length; i++)
                weights[i] = Mathf.Max(0f, ratios[i].Ratio);
            int index = Utils.RandomResultForRatios(weights);
            // The clamp keeps the index inside the list whatever the ratio helper returns.
            return ratios[Mathf.Clamp(index, 0, ratios.Length - 1)];
        }
    }
}

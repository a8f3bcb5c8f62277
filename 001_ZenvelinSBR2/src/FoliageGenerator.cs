/*
 * Scatters foliage prefabs (trees, rocks, grass, bushes and stuff) along the x extent of a ground
 * mesh, and thins some of them by quality level. Each group lives under its own child of a shared
 * root. A Generate method first clears that group's children inside its x range. It then steps a
 * cursor along x and casts a downward ray from a jittered origin beside a central track through
 * IntersectRayMesh. On a reported hit that passes the color-volume and slope tests, it
 * instantiates a prefab chosen by FoliageSettings and randomizes its scale, sinking, rotation and
 * materials. The ground renderer, mesh, root and widths come from a TerrainGenerator on the same
 * object when there is one, otherwise from this object and its defaults.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System.Linq;
using Zenvelin.Helpers;
using Zenvelin.Helpers.ColorVolume;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A QualityChanger must sit on the same GameObject; ChangeQualityLevel below fulfils the
    /// IQualityChanger interface for this class.
    /// </summary>
    [RequireComponent(typeof(QualityChanger))]
    public class FoliageGenerator : MonoBehaviour, IQualityChanger
    {
        /// <summary>
        /// Names of the root child and of the five group children created under it by
        /// FoliageGenerator's FindOrCreate calls; every Destroy and Generate method reaches its
        /// objects only through these names.
        /// </summary>
        public const string RootObjectName = "Foliage";
        public const string TreesObjectName = "Trees";
        public const string RocksObjectName = "Rocks";
        public const string GrassObjectName = "Grass";
        public const string BushObjectName = "Bushes";
        public const string StuffObjectName = "Stuff";

        /// <summary>
        /// Supplies the margins, spacings, scale and rotation ranges, slope limits, color-volume
        /// switches and prefab/material ratios read by the Generate and Destroy methods.
        /// </summary>
        public FoliageSettings Settings; // Foliage resources.

        [Range(0, 100)]
        public float AllStartGenX;
        [Range(0, 100)]
        public float AllEndGenX = 100;

        /// <summary>
        /// Tree range as percentages of the ground renderer's x width: 0 maps to bounds.min.x and
        /// 100 to bounds.max.x, and the result is then clamped to stay TreeMargin inside both ends.
        /// </summary>
        [Range(0, 100)]
        public float TreeStartGenX;
        [Range(0, 100)]
        public float TreeEndGenX = 100;
        /// <summary>
        /// Evaluated at the fraction of the whole bounds width (0 at min.x, 1 at max.x) to give the
        /// chance that a tree step tries a placement; the default curve is flat at 1, so every step
        /// tries.
        /// </summary>
        public AnimationCurve TreeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

        /// <summary>
        /// Rock range, with the same percentage meaning as the tree range but clamped by
        /// RockMargin.
        /// </summary>
        [Range(0, 100)]
        public float RockStartGenX;
        [Range(0, 100)]
        public float RockEndGenX = 100;

        /// <summary>
        /// Grass range, with the same percentage meaning but clamped by GrassMargin.
        /// </summary>
        [Range(0, 100)]
        public float GrassStartGenX;
        [Range(0, 100)]
        public float GrassEndGenX = 100;
        /// <summary>
        /// Same role as TreeCurve for grass, evaluated at the bounds fraction of the cursor that
        /// was just advanced.
        /// </summary>
        public AnimationCurve GrassCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

        /// <summary>
        /// Bush range, with the same percentage meaning but clamped by BushMargin.
        /// </summary>
        [Range(0, 100)]
        public float BushStartGenX;
        [Range(0, 100)]
        public float BushEndGenX = 100;

        /// <summary>
        /// Stuff range, with the same percentage meaning but clamped by StuffMargin.
        /// </summary>
        [Range(0, 100)]
        public float StuffStartGenX;
        [Range(0, 100)]
        public float StuffEndGenX = 100;

        /// <summary>
        /// Fallback widths returned by the three properties below whenever no TerrainGenerator sits
        /// on this GameObject.
        /// </summary>
        [Header("Settings used if it's no Terrain")]
        public float DefaultFrontBulgeWidth = 3f;
        public float DefaultBackBulgeWidth = 3f;
        public float DefaultTrackWidth = 2f;
        /// <summary>
        /// Depth of the strip on the -z side of the track, used by rock, bush and stuff origins on
        /// that side and by front grass; a TerrainGenerator's value takes precedence.
        /// </summary>
        public float FrontBulgeWidth
        {
            get
            {
                if (TerrainGenerator != null)
                    return TerrainGenerator.FrontBulgeWidth;

                return DefaultFrontBulgeWidth;
            }
        }

        /// <summary>
        /// Depth of the strip on the +z side of the track; trees use only this side, and the other
        /// groups use it for their +z placements.
        /// </summary>
        public float BackBulgeWidth
        {
            get
            {
                if (TerrainGenerator != null)
                    return TerrainGenerator.BackBulgeWidth;

                return DefaultBackBulgeWidth;

            }
        }
        /// <summary>
        /// Full track width around the renderer's z. Trees, rocks, bushes and stuff start half of
        /// it away from the center line, while grass starts TrackWidth * GrassTrackWidth away.
        /// </summary>
        public float TrackWidth
        {
            get
            {
                if (TerrainGenerator != null)
                    return TerrainGenerator.TrackWidth;

                return DefaultTrackWidth;
            }
        }

        /// <summary>
        /// Cached ground renderer: its bounds define every x range, and its transform's z is the
        /// track center line for all origins.
        /// </summary>
        protected MeshRenderer meshRenderer;
        public MeshRenderer MeshRenderer
        {
            get
            {
                // Unity's overloaded null test also treats a destroyed renderer as null, so the
                // lookup reruns after destruction. If a TerrainGenerator exists but no "Combined
                // Terrain" child is found, the field stays null and each access searches again.
                if (meshRenderer == null)
                {
                    if (TerrainGenerator != null)
                    {
                        var combinedTerrain = TerrainGenerator.transform.Find("Combined Terrain");
                        if (combinedTerrain != null)
                        {
                            meshRenderer = combinedTerrain.GetComponent<MeshRenderer>();
                        }
                    }
                    else
                    {
                        // GetComponentInChildren checks this GameObject itself first, so its own
                        // renderer wins over any child's.
                        meshRenderer = GetComponentInChildren<MeshRenderer>();
                    }
                }
                return meshRenderer;
            }
        }

        /// <summary>
        /// Mesh whose triangles and vertices are read to rebuild flat face normals; like
        /// MeshRenderer, it comes from the "Combined Terrain" child when a TerrainGenerator exists.
        /// </summary>
        protected MeshFilter meshFilter;
        public MeshFilter MeshFilter
        {
            get
            {
                if (meshFilter == null)
                {
                    if (TerrainGenerator != null)
                    {
                        meshFilter = TerrainGenerator.transform.Find("Combined Terrain").GetComponent<MeshFilter>();
                    }
                    else
                    {
                        meshFilter = GetComponentInChildren<MeshFilter>();
                    }
                }
                return meshFilter;
            }
        }

        /// <summary>
        /// Parent of the five group objects; it is found or created under the TerrainGenerator's
        /// transform when one exists, otherwise under this transform.
        /// </summary>
        protected Transform root;
        public Transform Root
        {
            get
            {
                if (root == null)
                {
                    if (TerrainGenerator != null)
                    {
                        root = TerrainGenerator.transform.FindOrCreate(RootObjectName);
                    }
                    else
                    {
                        root = transform.FindOrCreate(RootObjectName);
                    }
                }
                return root;
            }
        }

        /// <summary>
        /// Looked up on this same GameObject only. While none exists, each access repeats
        /// GetComponent and every dependent property takes its fallback branch.
        /// </summary>
        protected TerrainGenerator terrainGenerator;
        public TerrainGenerator TerrainGenerator
        {
            get
            {
                if (terrainGenerator == null)
                {
                    terrainGenerator = GetComponent<TerrainGenerator>();
                }
                return terrainGenerator;
            }
        }


        /// <summary>
        /// Reads the root field rather than the Root property, so it destroys nothing until Root
        /// has been resolved at least once on this instance.
        /// </summary>
        public void DestroyFoliage()
        {
            if (root != null)
            {
                root.gameObject.SmartDestroy();
            }
        }

        /// <summary>
        /// The Generate methods place an object only when this returns a value above zero, and then
        /// read hit.point, hit.normal and hit.triangleIndex from the out parameter.
        /// </summary>
        public int IntersectRayMesh(Ray ray, MeshFilter meshFilter, out RaycastHit hit)
        {
            Debug.LogError("FoliageGenerator.IntersectRayMesh not implementend for runtime use.");
            hit = new RaycastHit();
            return -1;
        }

        #region QualityLevel
        /// <summary>
        /// Renderer lists per group, keyed by the group transform's instance id. Each list is built
        /// on the first quality change that touches that group and reused afterwards, so it holds
        /// the renderers present at that moment.
        /// </summary>
        protected Dictionary<int, List<MeshRenderer>> _cachedMeshRenderers;
        public Dictionary<int, List<MeshRenderer>> cachedMeshRenderers
        {
            get
            {
                if (_cachedMeshRenderers == null)
                {
                    _cachedMeshRenderers = new Dictionary<int, List<MeshRenderer>>();
                }
                return _cachedMeshRenderers;
            }
        }

        /// <summary>
        /// Only trees, rocks and grass are touched; bushes and stuff keep their renderer state.
        /// Level 0 keeps every 3rd tree, every 2nd rock (the clamp leaves 2) and every 4th grass
        /// patch. Level 1 keeps every 2nd tree and grass patch and all rocks. Levels 2 to 4 pass n
        /// = 1, which enables everything, and any other level changes nothing.
        /// </summary>
        public void ChangeQualityLevel(int newQualityLevel)
        {
            switch (newQualityLevel)
            {
                case 0:
                    hideEveryNthMesh(Trees, 3);
                    hideEveryNthMesh(Rocks, Mathf.Clamp(2, 1, 10));
                    hideEveryNthMeshLOD(Grass, Mathf.Clamp(4, 0, 4));
                    break;
                case 1:
                    hideEveryNthMesh(Trees, 2);
                    hideEveryNthMesh(Rocks, 1);
                    hideEveryNthMeshLOD(Grass, 2);
                    break;
                case 2:
                    hideEveryNthFoliageItem(1);
                    break;
                case 3:
                    hideEveryNthFoliageItem(1);
                    break;
                case 4:
                    hideEveryNthFoliageItem(1);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// With n = 1 every index satisfies i % 1 == 0, so this re-enables all cached renderers of
        /// the three groups.
        /// </summary>
        protected void hideEveryNthFoliageItem(int n)
        {
            hideEveryNthMesh(Trees, n);
            hideEveryNthMesh(Rocks, n);
            hideEveryNthMeshLOD(Grass, n);
        }

        /// <summary>
        /// Keeps the renderers whose list index is a multiple of n and disables the rest; for
        /// example, n = 3 over seven renderers enables indices 0, 3 and 6. n must be at least 1,
        /// since the modulo divides by it.
        /// </summary>
        protected void hideEveryNthMesh(Transform root, int n)
        {
            int instanceId = root.GetInstanceID();

            if (!cachedMeshRenderers.ContainsKey(instanceId))
            {
                List<MeshRenderer> newList = new List<MeshRenderer>(root.transform.childCount);
                // Only direct children carrying a MeshRenderer enter the list, so list indices
                // skip children that have none.
                for (int i = 0; i < root.transform.childCount; i++)
                {
                    MeshRenderer renderer = root.GetChild(i).GetComponent<MeshRenderer>();
                    if (renderer != null)
                        newList.Add(renderer);
                }
                // Stored even when empty, so a group without renderers is not scanned again.
                cachedMeshRenderers.Add(instanceId, newList);
            }

            var list = cachedMeshRenderers[instanceId];
            for (int i = 0; i < list.Count; i++)
            {
                // Sets enabled on every cached renderer, so a later call with a different n fully
                // overrides the previous pattern.
                list[i].enabled = (i % n) == 0;
            }
        }

        /// <summary>
        /// Collects renderers from grandchildren and switches them per direct child, so all
        /// renderers under one child share one on/off state.
        /// </summary>
        protected void hideEveryNthMeshLOD(Transform root, int n)
        {
            int instanceId = root.GetInstanceID();

            if (!cachedMeshRenderers.ContainsKey(instanceId))
            {
                // Capacity guess of two renderers per child; the list grows past it as needed.
                List<MeshRenderer> newList = new List<MeshRenderer>(root.transform.childCount * 2);
                for (int i = 0; i < root.childCount; i++)
                {
                    for (int j = 0; j < root.GetChild(i).childCount; j++)
                    {
                        MeshRenderer renderer = root.GetChild(i).GetChild(j).GetComponent<MeshRenderer>();
                        if (renderer != null)
                            newList.Add(renderer);
                    }
                }
                cachedMeshRenderers.Add(instanceId, newList);
            }

            var list = cachedMeshRenderers[instanceId];
            // An empty list leaves nothing to toggle, and list[0] below would not exist.
            if (list.Count > 0)
            {
                Transform parent = list[0].transform.parent; ;
                // The list is built child by child, so renderers of one parent are contiguous, and
                // offset counts parent changes to number the children that contributed renderers.
                // Example with n = 2 and children A (2 renderers), B (3) and C (1): A gets offset
                // 0 and is shown, B gets offset 1 and is hidden, and C gets offset 2 and is shown.
                int offset = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].transform.parent != parent)
                        offset++;
                    list[i].enabled = (offset % n) == 0;
                    parent = list[i].transform.parent;
                }
            }
        }

        /// <summary>
        /// Replaces materials with random picks from the prefab ratio for the current quality
        /// level. A MeshRenderer on the object itself is handled slot by slot; otherwise each
        /// direct child's renderer gets one material chosen by that child's index. Slots or
        /// children without a configured material keep the prefab's.
        /// </summary>
        protected static void AssignMaterialFromRatios(GameObject obj, FoliageSettings.PrefabRatio prefabRatio)
        {
            var renderer = obj.GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                for (int indexMat = 0; indexMat < renderer.sharedMaterials.Length; indexMat++)
                {
                    if (prefabRatio.HasMaterialForIndex(indexMat))
                    {
                        // sharedMaterials hands out a copy of the array, so the edited array has
                        // to be assigned back for the slot change to take effect.
                        var mats = renderer.sharedMaterials;
                        var mat = prefabRatio.GetRandomMaterial(QualitySettings.GetQualityLevel(), indexMat);
                        mats[indexMat] = mat;
                        renderer.sharedMaterials = mats;
                    }
                }
            }
            else if (obj.transform.childCount > 0)
            {
                // In this branch the child's index, not a material slot number, selects the
                // material from the ratio.
                for (int indexMesh = 0; indexMesh < obj.transform.childCount; indexMesh++)
                {
                    renderer = obj.transform.GetChild(indexMesh).GetComponent<MeshRenderer>();
                    if (renderer != null)
                    {
                        if (prefabRatio.HasMaterialForIndex(indexMesh))
                        {
                            var mat = prefabRatio.GetRandomMaterial(QualitySettings.GetQualityLevel(), indexMesh);
                            renderer.sharedMaterial = mat;
                        }
                    }
                }
            }
        }
        #endregion

        #region Trees

        /// <summary>
        /// Group object for trees, found or created under Root on first access.
        /// </summary>
        protected Transform trees;
        public Transform Trees
        {
            get
            {
                if (trees == null)
                {
                    trees = Root.FindOrCreate(TreesObjectName);
                }
                return trees;
            }
        }


        /// <summary>
        /// Removes trees whose world x lies in the tree range widened by TreeDistance on both
        /// sides, and keeps those outside it. Example: bounds 0 to 200, TreeStartGenX 10,
        /// TreeEndGenX 100 and TreeMargin 5 give 20, and 200 clamped to 195. With TreeDistance 4,
        /// trees from x 16 to 199 are removed.
        /// </summary>
        public void DestroyTrees()
        {
            if (Trees != null)
            {
                Bounds bounds = MeshRenderer.bounds;
                float allMinX = bounds.min.x;
                float allMaxX = bounds.max.x;
                float width = allMaxX - allMinX;

                float meshMinX = Mathf.Clamp(allMinX + width * TreeStartGenX / 100, allMinX + Settings.TreeMargin, allMaxX - Settings.TreeMargin);
                float meshMaxX = Mathf.Clamp(allMinX + width * TreeEndGenX / 100, allMinX + Settings.TreeMargin, allMaxX - Settings.TreeMargin);

                // Iterates from the last child down, so removing a child does not shift the
                // indices still to be visited.
                for (int i = Trees.childCount - 1; i >= 0; i--)
                {
                    if (Trees.GetChild(i).position.x >= meshMinX - Settings.TreeDistance
                        && Trees.GetChild(i).position.x <= meshMaxX + Settings.TreeDistance)
                    {
                        Trees.GetChild(i).gameObject.SmartDestroy();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the range exactly as DestroyTrees does before placing, so repeated runs replace
        /// earlier trees in that range instead of adding to them.
        /// </summary>
        public void GenerateTrees()
        {
            int createdCount = 0;
            Bounds bounds = MeshRenderer.bounds;
            float allMinX = bounds.min.x;
            float allMaxX = bounds.max.x;
            float width = allMaxX - allMinX;

            float meshMinX = Mathf.Clamp(allMinX + width * TreeStartGenX / 100, allMinX + Settings.TreeMargin, allMaxX - Settings.TreeMargin);
            float meshMaxX = Mathf.Clamp(allMinX + width * TreeEndGenX / 100, allMinX + Settings.TreeMargin, allMaxX - Settings.TreeMargin);

            for (int i = Trees.childCount - 1; i >= 0; i--)
            {
                if (Trees.GetChild(i).position.x >= meshMinX - Settings.TreeDistance
                    && Trees.GetChild(i).position.x <= meshMaxX + Settings.TreeDistance)
                {
                    Trees.GetChild(i).gameObject.SmartDestroy();
                }
            }

            // Fetched once before the loop, because Mesh.triangles and Mesh.vertices return new
            // array copies on every access.
            var tris = MeshFilter.sharedMesh.triangles;
            var verts = MeshFilter.sharedMesh.vertices;
            // Collected once per run; when TreesAvoidColorVolumes is set, a hit point inside any
            // of these volumes is rejected.
            var volumeBounds = Utils.FindObjectsInAllLoadedScenes<ColorVolume>(true);

            // Steps run from meshMinX in TreeDistance increments while below meshMaxX; with 20,
            // 195 and distance 4 that is 44 steps, at 20, 24 and so on up to 192. currentF is
            // measured across the whole bounds, not the generation range, so TreeCurve stays tied
            // to the mesh ends.
            float currentX = meshMinX;
            float currentF = (currentX - allMinX) / width;
            while (currentX < meshMaxX)
            {
                if (Utils.RandomResult(TreeCurve.Evaluate(currentF), 0.0001f))
                {
                    // The x jitter of ±40% of TreeDistance keeps neighbouring origins at least 20%
                    // of a step apart (distance 5 gives ±2 and a gap of at least 1). The ray
                    // starts at height 1300 and points down, and trees go only on the +z side,
                    // between half the track width and that plus BackBulgeWidth.
                    Vector3 origin = new Vector3(currentX + Random.Range(-Settings.TreeDistance * 0.4f, Settings.TreeDistance * 0.4f), 1300, MeshRenderer.transform.position.z + TrackWidth * 0.5f + Random.Range(0, BackBulgeWidth));
                    Ray ray = new Ray(origin, Vector3.down);

                    RaycastHit hit;
                    if (IntersectRayMesh(ray, MeshFilter, out hit) > 0)
                    {
                        bool isInVolume = Settings.TreesAvoidColorVolumes && volumeBounds.Any(v => v.ContainsPoint(hit.point));
                        if (!isInVolume)
                        {
                            // Rebuilds the flat face normal of the hit triangle: its three vertex
                            // indices start at triangleIndex * 3 in the index array, and the
                            // vertices are moved to world space before the cross product.
                            Vector3 v1 = MeshFilter.transform.TransformPoint(verts[tris[hit.triangleIndex * 3 + 0]]);
                            Vector3 v2 = MeshFilter.transform.TransformPoint(verts[tris[hit.triangleIndex * 3 + 1]]);
                            Vector3 v3 = MeshFilter.transform.TransformPoint(verts[tris[hit.triangleIndex * 3 + 2]]);

                            Vector3 normal = Vector3.Cross(v2 - v1, v3 - v1).normalized;
                            Vector3 xAxis = v1 - v2;

                            // Projecting the unit normal onto up leaves |normal.y|, so the value
                            // is 0 on flat ground, about 0.29 at 45 degrees and 1 on a vertical
                            // face; winding order does not matter. Placement needs the value to be
                            // below TreeSlopeLimit.
                            if (1f - (Vector3.Project(normal.normalized, Vector3.up).magnitude) < Settings.TreeSlopeLimit)
                            {
                                createdCount++;
                                // A prefab ratio is drawn per placed tree and passed on to
                                // AssignMaterialFromRatios, so the materials come from that same
                                // ratio.
                                FoliageSettings.PrefabRatio prefabRatio = Settings.GetRandomPrefab(FoliageType.Tree);
                                var go = Zenvelin.Helpers.Utils.SmartInstantiate(prefabRatio.Prefab, Trees);

                                float scale = Random.Range(Settings.TreeMinScale, Settings.TreeMaxScale);
                                // Sinks the tree by a random ground intersection multiplied by its
                                // scale, so larger trees go proportionally deeper; the height then
                                // gets an extra ±0.1 stretch.
                                go.transform.position = hit.point + new Vector3(0, -Random.Range(Settings.TreeGroundIntersectionMin, Settings.TreeGroundIntersectionMax) * scale, 0);
                                go.transform.localScale = new Vector3(scale, scale + Random.Range(-0.1f, 0.1f), scale);

                                // Only the yaw of the instantiated rotation is kept. Tilt comes
                                // solely from a random z within ±half TreeRotZVarianceInDeg, so
                                // trees stay upright and do not follow the ground normal.
                                Vector3 eulerAngles = go.transform.rotation.eulerAngles;
                                eulerAngles.z = 0;
                                eulerAngles.x = 0;
                                go.transform.rotation = Quaternion.Euler(new Vector3(eulerAngles.x,
                                                                                     eulerAngles.y + Random.Range(Settings.TreeRotYMinInDeg, Settings.TreeRotYMaxInDeg),
                                                                                     eulerAngles.z + Random.Range(-0.5f * Settings.TreeRotZVarianceInDeg, 0.5f * Settings.TreeRotZVarianceInDeg)));


                                AssignMaterialFromRatios(go, prefabRatio);
                            }
                        }
                    }
                }
                // currentF is recomputed after the step, so the curve test at the top of the loop
                // reads the new position.
                currentX += Settings.TreeDistance;
                currentF = (currentX - allMinX) / width;
            }

            Debug.Log("Generated " + createdCount + " trees.");
        }
        #endregion

        #region Rocks

        /// <summary>
        /// Group object for rocks, found or created under Root on first access.
        /// </summary>
        protected Transform rocks;
        public Transform Rocks
        {
            get
            {
                if (rocks == null)
                {
                    rocks = Root.FindOrCreate(RocksObjectName);
                }
                return rocks;
            }
        }

        /// <summary>
        /// Same range rule as DestroyTrees, using RockMargin and RockDistance.
        /// </summary>
        public void DestroyRocks()
        {
            if (Rocks != null)
            {
                Bounds bounds = MeshRenderer.bounds;
                float allMinX = bounds.min.x;
                float allMaxX = bounds.max.x;
                float width = allMaxX - allMinX;

                float meshMinX = Mathf.Clamp(allMinX + width * RockStartGenX / 100, allMinX + Settings.RockMargin, allMaxX - Settings.RockMargin);
                float meshMaxX = Mathf.Clamp(allMinX + width * RockEndGenX / 100, allMinX + Settings.RockMargin, allMaxX - Settings.RockMargin);

                for (int i = Rocks.childCount - 1; i >= 0; i--)
                {
                    if (Rocks.GetChild(i).position.x >= meshMinX - Settings.RockDistance
                        && Rocks.GetChild(i).position.x <= meshMaxX + Settings.RockDistance)
                    {
                        Rocks.GetChild(i).gameObject.SmartDestroy();
                    }
                }
            }
        }

        /// <summary>
        /// Clears like DestroyRocks, then steps RockDistance along x like GenerateTrees, but
        /// without a density curve, so every step casts a ray.
        /// </summary>
        public void GenerateRocks()
        {
            int createdCount = 0;
            Bounds bounds = MeshRenderer.bounds;
            float allMinX = bounds.min.x;
            float allMaxX = bounds.max.x;
            float width = allMaxX - allMinX;

            float meshMinX = Mathf.Clamp(allMinX + width * RockStartGenX / 100, allMinX + Settings.RockMargin, allMaxX - Settings.RockMargin);
            float meshMaxX = Mathf.Clamp(allMinX + width * RockEndGenX / 100, allMinX + Settings.RockMargin, allMaxX - Settings.RockMargin);

            for (int i = Rocks.childCount - 1; i >= 0; i--)
            {
                if (Rocks.GetChild(i).position.x >= meshMinX - Settings.RockDistance
                    && Rocks.GetChild(i).position.x <= meshMaxX + Settings.RockDistance)
                {
                    Rocks.GetChild(i).gameObject.SmartDestroy();
                }
            }

            var tris = MeshFilter.sharedMesh.triangles;
            var verts = MeshFilter.sharedMesh.vertices;
            var volumeBounds = Utils.FindObjectsInAllLoadedScenes<ColorVolume>(true);

            float currentX = meshMinX;
            while (currentX < meshMaxX)
            {
                // A coin flip picks the side per step. When isBack is true, the origin lies on the
                // -z side, from half the track width out to FrontBulgeWidth further
                // (Random.Range(0, -w) yields a value between -w and 0). Otherwise it lies on the
                // +z side within BackBulgeWidth.
                bool isBack = Utils.RandomResult(0.5f, 0.0001f);
                Vector3 origin;
                if (isBack)
                {
                    origin = new Vector3(currentX + Random.Range(-Settings.RockDistance * 0.4f, Settings.RockDistance * 0.4f), 1300, MeshRenderer.transform.position.z - TrackWidth * 0.5f + Random.Range(0, -FrontBulgeWidth));
                }
                else
                {
                    origin = new Vector3(currentX + Random.Range(-Settings.RockDistance * 0.4f, Settings.RockDistance * 0.4f), 1300, MeshRenderer.transform.position.z + TrackWidth * 0.5f + Random.Range(0, BackBulgeWidth));
                }

                Ray ray = new Ray(origin, Vector3.down);

                RaycastHit hit;
                if (IntersectRayMesh(ray, MeshFilter, out hit) > 0)
                {
                    bool isInVolume = Settings.RocksAvoidColorVolumes && volumeBounds.Any(v => v.ContainsPoint(hit.point));
                    if (!isInVolume)
                    {
                        Vector3 normal;
                        Vector3 xAxis;

                        // With smooth normals, the interpolated hit normal is used, with the
                        // vector from Utils.CreateNormal as forward. Otherwise the flat face
                        // normal is used, with the v1 - v2 edge as forward.
                        if (Settings.RocksSmoothNormals)
                        {
                            normal = hit.normal;
                            xAxis = Utils.CreateNormal(hit.normal);
                        }
                        else
                        {
                            Vector3 v1 = MeshFilter.transform.TransformPoint(verts[tris[hit.triangleIndex * 3 + 0]]);
                            Vector3 v2 = MeshFilter.transform.TransformPoint(verts[tris[hit.triangleIndex * 3 + 1]]);
                            Vector3 v3 = MeshFilter.transform.TransformPoint(verts[tris[hit.triangleIndex * 3 + 2]]);

                            normal = Vector3.Cross(v2 - v1, v3 - v1).normalized;
                            xAxis = v1 - v2;
                        }

                        if (1f - (Vector3.Project(normal.normalized, Vector3.up).magnitude) < Settings.RockSlopeLimit)
                        {
                            createdCount++;
                            FoliageSettings.PrefabRatio prefabRatio = Settings.GetRandomPrefab(FoliageType.Rock);
                            var go = Zenvelin.Helpers.Utils.SmartInstantiate(prefabRatio.Prefab, Rocks);
                            // Scale is set before position, because the sink depth reads
                            // localScale.y.
                            go.transform.localScale = Vector3.one * Random.Range(Settings.RockMinScale, Settings.RockMaxScale);
                            go.transform.position = hit.point + new Vector3(0, -Settings.RockGroundIntersection * go.transform.localScale.y, 0);

                            // SetLookRotation points the rock's forward along xAxis and its up
                            // toward the surface normal, so rocks lie along the slope. The
                            // following Rotate spins the rock by a random amount around that local
                            // up and tilts it by up to ±half RockRotZVarianceInDeg.
                            go.transform.rotation = Quaternion.identity;
                            Quaternion rotation = go.transform.rotation;
                            rotation.SetLookRotation(xAxis, normal);
                            go.transform.rotation = rotation;
                            go.transform.Rotate(0, Random.Range(0f, 360f), Random.Range(-0.5f * Settings.RockRotZVarianceInDeg, 0.5f * Settings.RockRotZVarianceInDeg), Space.Self);

                            AssignMaterialFromRatios(go, prefabRatio);
                        }
                    }
                }
                currentX += Settings.RockDistance;
            }

            Debug.Log("Generated " + createdCount + " rocks.");
        }

        #endregion

        #region Grass

        /// <summary>
        /// Group object for grass patches; quality changes read the renderers on this group's
        /// grandchildren.
        /// </summary>
        protected Transform grass;
        public Transform Grass
        {
            get
            {
                if (grass == null)
                {
                    grass = Root.FindOrCreate(GrassObjectName);
                }
                return grass;
            }
        }

        /// <summary>
        /// Same range rule as the other groups, but the widening on both sides is the larger of the
        /// two grass steps.
        /// </summary>
        public void DestroyGrass()
        {
            if (Grass != null)
            {
                Bounds bounds = MeshRenderer.bounds;
                float allMinX = bounds.min.x;
                float allMaxX = bounds.max.x;
                float width = allMaxX - allMinX;

                float meshMinX = Mathf.Clamp(allMinX + width * GrassStartGenX / 100, allMinX + Settings.GrassMargin, allMaxX - Settings.GrassMargin);
                float meshMaxX = Mathf.Clamp(allMinX + width * GrassEndGenX / 100, allMinX + Settings.GrassMargin, allMaxX - Settings.GrassMargin);

                // Spacing shrinks as density rises: step = 1 - log2(1 + density), so density 0
                // gives 1, density 0.25 about 0.68 and density 0.5 about 0.415 world units.
                float stepXFront = 1f - Mathf.Log(1f + Settings.GrassDensityFront, 2f);
                float stepXBack = 1f - Mathf.Log(1f + Settings.GrassDensityBack, 2f);
                float stepX = Mathf.Max(stepXFront, stepXBack);

                for (int i = Grass.childCount - 1; i >= 0; i--)
                {
                    if (Grass.GetChild(i).position.x >= meshMinX - stepX
                        && Grass.GetChild(i).position.x <= meshMaxX + stepX)
                    {
                        Grass.GetChild(i).gameObject.SmartDestroy();
                    }
                }
            }
        }

        /// <summary>
        /// Runs two independent cursors, front (-z side) and back (+z side), each with its own
        /// step, and interleaves them randomly until both pass meshMaxX.
        /// </summary>
        public void GenerateGrass()
        {
            Bounds bounds = MeshRenderer.bounds;
            float allMinX = bounds.min.x;
            float allMaxX = bounds.max.x;
            float width = allMaxX - allMinX;

            float meshMinX = Mathf.Clamp(allMinX + width * GrassStartGenX / 100, allMinX + Settings.GrassMargin, allMaxX - Settings.GrassMargin);
            float meshMaxX = Mathf.Clamp(allMinX + width * GrassEndGenX / 100, allMinX + Settings.GrassMargin, allMaxX - Settings.GrassMargin);

            // Same step formula as DestroyGrass, so the clearing margin matches the spacing used
            // for placement.
            float stepXFront = 1f - Mathf.Log(1f + Settings.GrassDensityFront, 2f);
            float stepXBack = 1f - Mathf.Log(1f + Settings.GrassDensityBack, 2f);
            float stepX = Mathf.Max(stepXFront, stepXBack);

            for (int i = Grass.childCount - 1; i >= 0; i--)
            {
                if (Grass.GetChild(i).position.x >= meshMinX - stepX
                    && Grass.GetChild(i).position.x <= meshMaxX + stepX)
                {
                    Grass.GetChild(i).gameObject.SmartDestroy();
                }
            }

            var tris = MeshFilter.sharedMesh.triangles;
            var verts = MeshFilter.sharedMesh.vertices;
            var volumeBounds = Utils.FindObjectsInAllLoadedScenes<ColorVolume>(true);

            float currentXFront = meshMinX;
            float currentXBack = meshMinX; ;
            float currentF = 0;
            int createdCount = 0;
            while (currentXFront < meshMaxX || currentXBack < meshMaxX)
            {
                bool isFront;
                Vector3 origin;
                // && binds tighter than ||, so front is chosen on a true coin flip while its
                // cursor is still in range, or always once the back cursor has finished; otherwise
                // back advances. Each pass therefore moves a cursor that has not yet reached
                // meshMaxX.
                if (Utils.RandomResult(0.5f, 0.0001f) && currentXFront < meshMaxX || currentXBack >= meshMaxX)
                {
                    isFront = true;
                    // The front origin starts TrackWidth * GrassTrackWidth toward -z and extends
                    // up to FrontBulgeWidth * GrassTerrainDepthLimitFront further. The cursor
                    // advances before currentF is computed, so the curve is read at the next
                    // step's position.
                    origin = new Vector3(currentXFront + Random.Range(-stepXFront * 0.4f, stepXFront * 0.4f), 1300, MeshRenderer.transform.position.z - TrackWidth * Settings.GrassTrackWidth + Random.Range(0, -FrontBulgeWidth * Settings.GrassTerrainDepthLimitFront));
                    currentXFront += stepXFront;
                    currentF = (currentXFront - allMinX) / width;
                }
                else
                {
                    isFront = false;
                    // Mirror of the front branch on the +z side, using BackBulgeWidth *
                    // GrassTerrainDepthLimitBack and the back step.
                    origin = new Vector3(currentXBack + Random.Range(-stepXBack * 0.4f, stepXBack * 0.4f), 1300, MeshRenderer.transform.position.z + TrackWidth * Settings.GrassTrackWidth + Random.Range(0, BackBulgeWidth * Settings.GrassTerrainDepthLimitBack));
                    currentXBack += stepXBack;
                    currentF = (currentXBack - allMinX) / width;
                }

                // The z distance from the track center is divided by that side's strip depth and
                // fed to GrassFallOfCurve. Because the distance includes the track offset, the
                // ratio can exceed 1. Example: TrackWidth 2, GrassTrackWidth 0.5, FrontBulgeWidth
                // 3 and depth limit 1 give distances from 1 to 4 and ratios from about 0.33 to
                // 1.33.
                bool allowPlacement = Utils.RandomResult(Settings.GrassFallOfCurve.Evaluate(Mathf.Abs(origin.z - MeshRenderer.transform.position.z) / (isFront ? FrontBulgeWidth * Settings.GrassTerrainDepthLimitFront : BackBulgeWidth * Settings.GrassTerrainDepthLimitBack)), 0.0001f);
                if (allowPlacement)
                {
                    // Runs only after the falloff test passes, so a placement must also pass
                    // GrassCurve at its x fraction.
                    allowPlacement = Utils.RandomResult(GrassCurve.Evaluate(currentF), 0.0001f);
                }

                if (allowPlacement)
                {
                    Ray ray = new Ray(origin, Vector3.down);

                    RaycastHit hit;
                    if (IntersectRayMesh(ray, MeshFilter, out hit) > 0)
                    {
                        bool isInVolume = Settings.GrassAvoidColorVolumes && volumeBounds.Any(v => v.ContainsPoint(hit.point));
                        if (!isInVolume)
                        {
                            Vector3 normal;
                            Vector3 xAxis;

                            if (Settings.GrassSmoothNormals)
                            {
                                normal = hit.normal;
                                xAxis = Utils.CreateNormal(hit.normal);
                            }
                            else
                            {
                                Vector3 v1 = MeshFilter.transform.TransformPoint(verts[tris[hit.triangleIndex * 3 + 0]]);
                                Vector3 v2 = MeshFilter.transform.TransformPoint(verts[tris[hit.triangleIndex * 3 + 1]]);
                                Vector3 v3 = MeshFilter.transform.TransformPoint(verts[tris[hit.triangleIndex * 3 + 2]]);

                                normal = Vector3.Cross(v2 - v1, v3 - v1).normalized;
                                xAxis = v1 - v2;
                            }

                            // Same slope measure as the trees; here normal and xAxis serve only
                            // this test, because the rotation below ignores the surface.
                            if (1f - (Vector3.Project(normal.normalized, Vector3.up).magnitude) < Settings.GrassSlopeLimit)
                            {
                                FoliageSettings.PrefabRatio prefabRatio = Settings.GetRandomPrefab(FoliageType.Grass);
                                var go = Zenvelin.Helpers.Utils.SmartInstantiate(prefabRatio.Prefab, Grass);
                                go.transform.localScale = Vector3.one * Random.Range(Settings.GrassMinScale, Settings.GrassMaxScale);
                                go.transform.position = hit.point + new Vector3(0, -Settings.GrassGroundIntersection * go.transform.localScale.y, 0);

                                // Patches stay upright: a random yaw and a z tilt within ±half
                                // GrassRotZVarianceInDeg are applied from identity.
                                go.transform.rotation = Quaternion.identity;
                                go.transform.rotation = Quaternion.identity;
                                go.transform.Rotate(0, Random.Range(0f, 360f), Random.Range(-0.5f * Settings.GrassRotZVarianceInDeg, 0.5f * Settings.GrassRotZVarianceInDeg), Space.Self);

                                AssignMaterialFromRatios(go, prefabRatio);

                                // Counted only after a patch is instantiated and set up, so the
                                // logged figure is the number of patches placed.
                                createdCount++;
                            }
                        }
                    }
                }
            }
            Debug.Log("Generated " + createdCount + " grass patches.");
        }

        #endregion

        #region Bushs

        /// <summary>
        /// Group object for bushes, found or created under Root on first access.
        /// </summary>
        protected Transform bushs;
        public Transform Bushes
        {
            get
            {
                if (bushs == null)
                {
                    bushs = Root.FindOrCreate(BushObjectName);
                }
                return bushs;
            }
        }

        /// <summary>
        /// Same range rule as DestroyTrees, using BushMargin and BushDistance.
        /// </summary>
        public void DestroyBushes()
        {
            if (Bushes != null)
            {
                Bounds bounds = MeshRenderer.bounds;
                float allMinX = bounds.min.x;
                float allMaxX = bounds.max.x;
                float width = allMaxX - allMinX;

                float bushMinX = Mathf.Clamp(allMinX + width * BushStartGenX / 100, allMinX + Settings.BushMargin, allMaxX - Settings.BushMargin);
                float bushMaxX = Mathf.Clamp(allMinX + width * BushEndGenX / 100, allMinX + Settings.BushMargin, allMaxX - Settings.BushMargin);

                for (int i = Bushes.childCount - 1; i >= 0; i--)
                {
                    if (Bushes.GetChild(i).position.x >= bushMinX - Settings.BushDistance
                        && Bushes.GetChild(i).position.x <= bushMaxX + Settings.BushDistance)
                    {
                        Bushes.GetChild(i).gameObject.SmartDestroy();
                    }
                }
            }
        }

        /// <summary>
        /// Same stepping and side choice as GenerateRocks. The slope test always uses the
        /// interpolated hit normal, and bushes are kept upright with a random yaw and z tilt
        /// instead of being aligned to the surface.
        /// </summary>
        public void GenerateBushes()
        {
            int createdCount = 0;
            Bounds bounds = MeshRenderer.bounds;
            float allMinX = bounds.min.x;
            float allMaxX = bounds.max.x;
            float width = allMaxX - allMinX;

            float bushMinX = Mathf.Clamp(allMinX + width * BushStartGenX / 100, allMinX + Settings.BushMargin, allMaxX - Settings.BushMargin);
            float bushMaxX = Mathf.Clamp(allMinX + width * BushEndGenX / 100, allMinX + Settings.BushMargin, allMaxX - Settings.BushMargin);

            for (int i = Bushes.childCount - 1; i >= 0; i--)
            {
                if (Bushes.GetChild(i).position.x >= bushMinX - Settings.BushDistance
                    && Bushes.GetChild(i).position.x <= bushMaxX + Settings.BushDistance)
                {
                    Bushes.GetChild(i).gameObject.SmartDestroy();
                }
            }

            var tris = MeshFilter.sharedMesh.triangles;
            var verts = MeshFilter.sharedMesh.vertices;
            var volumeBounds = Utils.FindObjectsInAllLoadedScenes<ColorVolume>(true);

            float currentX = bushMinX;
            while (currentX < bushMaxX)
            {
                // When isBack is true, the origin goes to the -z side using FrontBulgeWidth, as in
                // GenerateRocks.
                bool isBack = Utils.RandomResult(0.5f, 0.0001f);
                Vector3 origin;
                if (isBack)
                {
                    origin = new Vector3(currentX + Random.Range(-Settings.BushDistance * 0.4f, Settings.BushDistance * 0.4f), 1300, MeshRenderer.transform.position.z - TrackWidth * 0.5f + Random.Range(0, -FrontBulgeWidth));
                }
                else
                {
                    origin = new Vector3(currentX + Random.Range(-Settings.BushDistance * 0.4f, Settings.BushDistance * 0.4f), 1300, MeshRenderer.transform.position.z + TrackWidth * 0.5f + Random.Range(0, BackBulgeWidth));
                }

                Ray ray = new Ray(origin, Vector3.down);

                RaycastHit hit;
                if (IntersectRayMesh(ray, MeshFilter, out hit) > 0)
                {
                    bool isInVolume = Settings.BushAvoidColorVolumes && volumeBounds.Any(v => v.ContainsPoint(hit.point));
                    if (!isInVolume)
                    {
                        // No flat-normal option here; the triangle arrays fetched above are not
                        // read in this loop.
                        Vector3 normal = hit.normal;
                        if (1f - (Vector3.Project(normal.normalized, Vector3.up).magnitude) < Settings.BushSlopeLimit)
                        {
                            createdCount++;
                            FoliageSettings.PrefabRatio prefabRatio = Settings.GetRandomPrefab(FoliageType.Bush);
                            var go = Zenvelin.Helpers.Utils.SmartInstantiate(prefabRatio.Prefab, Bushes);
                            go.transform.localScale = Vector3.one * Random.Range(Settings.BushMinScale, Settings.BushMaxScale);
                            go.transform.position = hit.point + new Vector3(0, -Settings.BushGroundIntersection * go.transform.localScale.y, 0);

                            go.transform.rotation = Quaternion.identity;
                            go.transform.Rotate(0, Random.Range(0f, 360f), Random.Range(-0.5f * Settings.BushRotZVarianceInDeg, 0.5f * Settings.BushRotZVarianceInDeg), Space.Self);

                            AssignMaterialFromRatios(go, prefabRatio);
                        }
                    }
                }
                currentX += Settings.BushDistance;
            }

            Debug.Log("Generated " + createdCount + " bushs.");
        }

        #endregion

        #region Stuff

        /// <summary>
        /// Group object for stuff, found or created under Root on first access.
        /// </summary>
        protected Transform stuffs;
        public Transform Stuff
        {
            get
            {
                if (stuffs == null)
                {
                    stuffs = Root.FindOrCreate(StuffObjectName);
                }
                return stuffs;
            }
        }

        /// <summary>
        /// Same range rule as DestroyTrees, using StuffMargin and StuffDistance.
        /// </summary>
        public void DestroyStuff()
        {
            if (Stuff != null)
            {
                Bounds bounds = MeshRenderer.bounds;
                float allMinX = bounds.min.x;
                float allMaxX = bounds.max.x;
                float width = allMaxX - allMinX;

                float stuffMinX = Mathf.Clamp(allMinX + width * StuffStartGenX / 100, allMinX + Settings.StuffMargin, allMaxX - Settings.StuffMargin);
                float stuffMaxX = Mathf.Clamp(allMinX + width * StuffEndGenX / 100, allMinX + Settings.StuffMargin, allMaxX - Settings.StuffMargin);

                for (int i = Stuff.childCount - 1; i >= 0; i--)
                {
                    if (Stuff.GetChild(i).position.x >= stuffMinX - Settings.StuffDistance
                        && Stuff.GetChild(i).position.x <= stuffMaxX + Settings.StuffDistance)
                    {
                        Stuff.GetChild(i).gameObject.SmartDestroy();
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as GenerateBushes, using the Stuff settings and FoliageType.Stuff prefabs.
        /// </summary>
        public void GenerateStuff()
        {
            int createdCount = 0;
            Bounds bounds = MeshRenderer.bounds;
            float allMinX = bounds.min.x;
            float allMaxX = bounds.max.x;
            float width = allMaxX - allMinX;

            float stuffMinX = Mathf.Clamp(allMinX + width * StuffStartGenX / 100, allMinX + Settings.StuffMargin, allMaxX - Settings.StuffMargin);
            float stuffMaxX = Mathf.Clamp(allMinX + width * StuffEndGenX / 100, allMinX + Settings.StuffMargin, allMaxX - Settings.StuffMargin);

            for (int i = Stuff.childCount - 1; i >= 0; i--)
            {
                if (Stuff.GetChild(i).position.x >= stuffMinX - Settings.StuffDistance
                    && Stuff.GetChild(i).position.x <= stuffMaxX + Settings.StuffDistance)
                {
                    Stuff.GetChild(i).gameObject.SmartDestroy();
                }
            }

            // With no stuff prefab ratios, the method stops after clearing, so the range ends
            // empty and GetRandomPrefab is never reached with nothing to choose from.
            if (Settings.StuffPrefabRatios.Length == 0)
                return;

            var tris = MeshFilter.sharedMesh.triangles;
            var verts = MeshFilter.sharedMesh.vertices;
            var volumeBounds = Utils.FindObjectsInAllLoadedScenes<ColorVolume>(true);

            float currentX = stuffMinX;
            while (currentX < stuffMaxX)
            {
                bool isBack = Utils.RandomResult(0.5f, 0.0001f);
                Vector3 origin;
                if (isBack)
                {
                    origin = new Vector3(currentX + Random.Range(-Settings.StuffDistance * 0.4f, Settings.StuffDistance * 0.4f), 1300, MeshRenderer.transform.position.z - TrackWidth * 0.5f + Random.Range(0, -FrontBulgeWidth));
                }
                else
                {
                    origin = new Vector3(currentX + Random.Range(-Settings.StuffDistance * 0.4f, Settings.StuffDistance * 0.4f), 1300, MeshRenderer.transform.position.z + TrackWidth * 0.5f + Random.Range(0, BackBulgeWidth));
                }

                Ray ray = new Ray(origin, Vector3.down);

                RaycastHit hit;
                // As in the other groups, placement depends on IntersectRayMesh returning a value
                // above zero.
                if (IntersectRayMesh(ray, MeshFilter, out hit) > 0)
                {
                    bool isInVolume = Settings.StuffAvoidColorVolumes && volumeBounds.Any(v => v.ContainsPoint(hit.point));
                    if (!isInVolume)
                    {
                        Vector3 normal = hit.normal;
                        if (1f - (Vector3.Project(normal.normalized, Vector3.up).magnitude) < Settings.StuffSlopeLimit)
                        {
                            createdCount++;
                            FoliageSettings.PrefabRatio prefabRatio = Settings.GetRandomPrefab(FoliageType.Stuff);
                            var go = Zenvelin.Helpers.Utils.SmartInstantiate(prefabRatio.Prefab, Stuff);
                            go.transform.localScale = Vector3.one * Random.Range(Settings.StuffMinScale, Settings.StuffMaxScale);
                            go.transform.position = hit.point + new Vector3(0, -Settings.StuffGroundIntersection * go.transform.localScale.y, 0);

                            go.transform.rotation = Quaternion.identity;
                            go.transform.Rotate(0, Random.Range(0f, 360f), Random.Range(-0.5f * Settings.StuffRotZVarianceInDeg, 0.5f * Settings.StuffRotZVarianceInDeg), Space.Self);

                            AssignMaterialFromRatios(go, prefabRatio);
                        }
                    }
                }
                currentX += Settings.StuffDistance;
            }

            Debug.Log("Generated " + createdCount + " stuff objects.");
        }

        #endregion

        public void OnValidate()
        {

        }

        protected float prevAllStartGenX = -1;
        protected float prevAllEndGenX = -1;
    }
}

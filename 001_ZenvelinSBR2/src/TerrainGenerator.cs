/*
 * Builds 3D terrain meshes from a 2D SpriteShape outline. GenerateGeometry bakes the controller's
 * polygon collider and reads its points in local space. It pairs each point with width and offset
 * data interpolated from SpriteShapeMetaPoints, then hands the result to TerrainGroundSegment and
 * TerrainFront to build a ground strip plus a front and a back. Child SpriteShapeControllers are
 * treated as holes: they get their own segments, feed both fronts, and are merged into the main
 * collider as extra paths. The output lives under a "Terrain" child, can be merged into a
 * "Combined Terrain" child, and is tracked by GroundSegments, Fronts, Terrain and CombinedTerrain,
 * which DestroyGeometry and CombineGeometry reset.
 */
using UnityEngine;

using Zenvelin.Helpers;
using Zenvelin.Helpers.ColorVolume;
using System.Collections.Generic;
using UnityEngine.U2D;
using System.Linq;
using UnityEngine.Rendering;
using UnityEngine.Events;
using UnityEngine.Experimental.Rendering.Universal;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Unity adds these components when TerrainGenerator is added, so CreateNewTerrain also gets a
    /// SpriteShapeMetaPoints even though it does not list that type.
    /// </summary>
    [RequireComponent(typeof(SpriteShapeController))]
    [RequireComponent(typeof(QualityChanger))]
    [RequireComponent(typeof(SpriteShapeMetaPoints))]
    [RequireComponent(typeof(GroundMaterial))]
    public class TerrainGenerator : MonoBehaviour, IQualityChanger
    {
        /// <summary>
        /// CombineGeometry and DestroyGeometry look the combined object up by this name with
        /// transform.Find, so renaming it leaves objects created under the old name behind.
        /// </summary>
        public const string CombinedTerrainObjectName = "Combined Terrain";

        public enum MeshCompressions
        {
            Off = 0,
            Low = 1,
            Mid = 2,
            High = 3
        }

        /// <summary>
        /// Half of this, negated, is the offset given to the ground segments and the front; the
        /// positive half goes to the back. With the default 2, they get -1 and +1.
        /// </summary>
        public float TrackWidth = 2f;
        [Tooltip("Reduce to about 1 for filigree shapes. Increase to about 10 for big landscapes.")]
        public float FrontBulgeWidth = 4f;
        /// <summary>
        /// GenerateGeometry clamps this to at least 1 before passing it on, but AddSteinerPoint
        /// divides by the raw value.
        /// </summary>
        public int FrontBulgeSegments = 5;
        public float FrontShrinkFactor = 7f;

        /// <summary>
        /// Reduce to about 1 for filigree shapes.
        /// Increase to about 10 for big landscapes.
        /// </summary>
        [Tooltip("Reduce to about 1 for filigree shapes. Increase to about 10 for big landscapes.")]
        public float BackShrinkFactor;
        /// <summary>
        /// The Back settings feed only the second TerrainFront.Create call. BackShrinkFactor has no
        /// initializer, so it starts at 0.
        /// </summary>
        public float BackBulgeWidth = 4f;
        public int BackBulgeSegments = 2;
        public bool AddCollider = true;
        [Range(0.01f, 20f)]
        public float FrontTextureScale = 10f;

        /// <summary>
        /// Points whose slope angle is at or above this limit get no OffsetTop in
        /// createMetaVertices.
        /// </summary>
        [Range(0, 90f)]
        public float OffsetTopAngleLimit = 50f;
        /// <summary>
        /// How much to move the front and back in up dir.
        /// </summary>
        [Range(0, 4f)]
        public float OffsetTop = 0f;

        [Tooltip("Shorten the curve to generate a more organicl terrain?")]
        public bool ShortenCurve = true;
        [Tooltip("Should the terrain mesh cast shadows?")]
        public bool CastShadows = false;
        [Tooltip("Average the normals after generation to smoothen the surface?")]
        public bool SmoothMeshNormals = true;
        [Tooltip("Combine into one mesh?")]
        public bool CombineMeshes = true;
        [Tooltip("Bake the color volumes after generation?")]
        public bool BakeColorVolumes = true;

        public MeshCompressions MeshCompression = MeshCompressions.Mid;
        /// <summary>
        /// GetMaterial is called again for every mesh and renderer, and again by UpdateMaterial, so
        /// a quality change takes effect when materials are reapplied.
        /// </summary>
        public QualityMaterial QualityMaterial;

        protected SpriteShapeController spriteShapeController = null;

        /// <summary>
        /// The controller is cached on first use. GetComponentInParent checks this GameObject
        /// before its parents, so it finds the required controller on this object.
        /// </summary>
        public SpriteShapeController SpriteShapeController
        {
            get
            {
                if (spriteShapeController == null)
                {
                    spriteShapeController = GetComponentInParent<SpriteShapeController>();
                }
                return spriteShapeController;
            }
        }

        protected SpriteShapeMetaPoints metaPoints = null;

        /// <summary>
        /// This property is a cached lookup on this GameObject. createMetaVertices does not use it;
        /// it reads the component from each controller's own GameObject, which matters for holes.
        /// </summary>
        public SpriteShapeMetaPoints MetaPoints
        {
            get
            {
                if (metaPoints == null)
                {
                    metaPoints = GetComponent<SpriteShapeMetaPoints>();
                }
                return metaPoints;
            }
        }

        [Header("Generated Data")]
        public GameObject Terrain;

        public GameObject CombinedTerrain;

        /// <summary>
        /// The remaining ground mesh segments which are not covered by the fronts.
        /// If there are any then they usually form a single mesh segement in the back.
        /// </summary>
        public List<TerrainGroundSegment> GroundSegments;
        /// <summary>
        /// The generated front geometry (there could be multiple fronts if some of the curve
        /// is too concave)
        /// </summary>
        public List<TerrainFront> Fronts;

        /// <summary>
        /// Every SpriteShapeController in the hierarchy, including this object's own controller and
        /// each hole, is disabled together with its renderer, so only the generated meshes show.
        /// </summary>
        protected void Awake()
        {
            GetComponentsInChildren<SpriteShapeController>().ForEach(s =>
            {
                s.spriteShapeRenderer.enabled = false;
                s.enabled = false;
            });

            // Don't wake this thing. It would bake the SpriteShape again OnDidApplyAnimationProperties().
            this.enabled = false;
        }

        /// <summary>
        /// This runs right after DestroyGeometry, so the new container never sits next to an old
        /// one. The lists are created if they were deserialized as null and emptied otherwise.
        /// </summary>
        protected void createEmptyTerrainObject()
        {
            Terrain = new GameObject("Terrain");
            Terrain.transform.parent = transform;
            Terrain.transform.localPosition = Vector3.zero;
            Terrain.transform.localScale = Vector3.one;
            Terrain.transform.localRotation = Quaternion.identity;

            if (GroundSegments == null)
            {
                GroundSegments = new List<TerrainGroundSegment>();
            }
            GroundSegments.Clear();

            if (Fronts == null)
            {
                Fronts = new List<TerrainFront>();
            }
            Fronts.Clear();
        }

        /// <summary>
        /// Points come from the controller's baked collider, plus an offset that moves hole points
        /// into this object's space. A point is kept only if it lies more than 0.01 from the first
        /// point and from the point just before it in the raw array. Example: (0,0),(0.005,0),(1,0)
        /// keeps (0,0) and (1,0), because the middle point is within 0.01 of both its neighbours. A
        /// closing copy of the first point is dropped the same way. The collider must have at least
        /// one point, since index 0 is read unchecked.
        /// </summary>
        public List<Vector2> GetColliderPointsInLocalSpace(SpriteShapeController spriteShapeController, Vector2 offset)
        {
            var poins = spriteShapeController.polygonCollider.points;
            var localPoints = new List<Vector2>();
            localPoints.Add(poins[0] + offset);
            for (int i = 1; i < poins.Length; i++)
            {
                // filter out some points that are too close
                if (   Vector3.Distance(poins[0], poins[i]) > 0.01f
                    && Vector3.Distance(poins[i-1], poins[i]) > 0.01f
                   )
                {
                    localPoints.Add(poins[i] + offset);
                }
            }

            return localPoints;
        }

        /// <summary>
        /// This collects the children that Utils.FindManyByName returns for "Steiner Point". The
        /// cast to Vector2 drops their local z.
        /// </summary>
        public List<Vector2> GetSteinerPointsInLocalSpace()
        {
            var points = Utils.FindManyByName(transform, "Steiner Point")
                        .Select(s => (Vector2)s.localPosition)
                        .ToList();

            return points;
        }

        /// <summary>
        /// For every SpriteShapeRenderer under this object, mask interaction is cleared and the
        /// material is replaced by a two-slot array whose entries are null. CreateNewTerrain calls
        /// this on each new terrain.
        /// </summary>
        public void SetupSpriteShape()
        {
            foreach(var renderer in gameObject.GetComponentsInChildren<SpriteShapeRenderer>())
            {
                renderer.maskInteraction = SpriteMaskInteraction.None;
                renderer.sharedMaterial = null;
                renderer.sharedMaterials = new Material[2];
            }
        }

        /// <summary>
        /// This adds the collider to this GameObject. GenerateGeometry instead adds a missing
        /// collider to the controller's GameObject.
        /// </summary>
        public void AddColliderComponent()
        {
            gameObject.AddComponent<PolygonCollider2D>();
        }

        /// <summary>
        /// A collider point tied to the two meta points it lies between. Width and extra top offset
        /// are blended between those two points by LERPFactor.
        /// </summary>
        public class MetaVertex
        {
            public SpriteShapeMetaPoints.MetaPoint PointA, PointB;
            public Vector2 Position;
            public float LERPFactor;
            /// <summary>
            /// The 2D angle of the surface segment in x-dir.
            /// </summary>
            public float SlopeAngle;

            /// <summary>
            /// This slope-scaled share of the global OffsetTop comes from createMetaVertices.
            /// OffsetTopTotal adds the per-point extra to it.
            /// </summary>
            public float OffsetTop;
            public float OffsetTopExtra
            {
                get
                {
                    return Mathf.Lerp(PointA.OffsetTopExtra, PointB.OffsetTopExtra, LERPFactor);
                }
            }
            public float OffsetTopTotal
            {
                get
                {
                    return OffsetTop + OffsetTopExtra;
                }
            }

            public float WidthFront
            {
                get
                {
                    return Mathf.Lerp(PointA.WidthFront, PointB.WidthFront, LERPFactor);
                }
            }

            public float WidthBack
            {
                get
                {
                    return Mathf.Lerp(PointA.WidthBack, PointB.WidthBack, LERPFactor);
                }
            }

            public MetaVertex(SpriteShapeMetaPoints.MetaPoint pointA, SpriteShapeMetaPoints.MetaPoint pointB, Vector2 position, float slopeAngle, float offsetTop)
            {
                PointA = pointA;
                PointB = pointB;
                Position = position;
                SlopeAngle = slopeAngle;
                OffsetTop = offsetTop;
                updateLERP();
            }

            /// <summary>
            /// The factor is Position's straight-line distance from A over the distance from A to
            /// B. Example: A at (0,0), B at (4,0) and Position at (1,0) give 0.25, so WidthFront is
            /// 0.75·A + 0.25·B. Mathf.Lerp clamps the factor to 0..1, so a point past B takes B's
            /// values.
            /// </summary>
            protected void updateLERP()
            {
                LERPFactor = (PointA.Position - Position).magnitude / (PointB.Position - PointA.Position).magnitude;
            }
        }

        /// <summary>
        /// Walks the collider points in order and moves forward through the controller's meta
        /// points as it goes. This relies on both lists following the outline in the same
        /// direction. At least two meta points are needed, because index 1 is read before any wrap.
        /// </summary>
        protected List<MetaVertex> createMetaVertices(List<Vector2> colliderPoints, SpriteShapeController controller)
        {
            // Copy the meta points into local space
            var metaPoints = new List<SpriteShapeMetaPoints.MetaPoint>();
            var metaPointsComponent = controller.gameObject.GetComponent<SpriteShapeMetaPoints>();
            var split = metaPointsComponent.Points.Count;
            for (int i = 0; i < split; i++)
            {
                // Copies are used so the transform below leaves the component's stored positions
                // unchanged. Positions go from the controller's space through world space into
                // this object's space, matching the collider points, which for holes already
                // include their localPosition.
                var p = metaPointsComponent.Points[i].Copy();
                p.Position = transform.InverseTransformPoint(controller.transform.TransformPoint(p.Position));
                metaPoints.Add(p);
            }

            var metaVertices = new List<MetaVertex>();

            // These indices mark the current pair (A, B), starting at meta points 0 and 1.
            var metaPointIndex = 0;
            var metaPointIndexB = 1;

            float slopeAngle = 0;
            float offsetTop = 0;

            // Calc u for p2
            if (controller.spline.isOpenEnded)
            {
                // On an open spline the first point has only one neighbour, so its slope comes
                // from the segment to the next point.
                slopeAngle = Utils.AngleX(colliderPoints[0], colliderPoints[1]);
                // The offset shrinks linearly with slope. Example: OffsetTop 2 at 45 degrees gives
                // 2 * (1 - 45/90) = 1, and at 90 degrees it gives 0. Like the points below, the
                // start point gets none at or above OffsetTopAngleLimit.
                offsetTop = slopeAngle < OffsetTopAngleLimit ? OffsetTop * (1f - slopeAngle / 90f) : 0f;
            }
            else
            {
                // On a closed spline the first point's neighbours are the last and the second
                // point, wrapping around the way interior points use i-1 and i+1.
                slopeAngle = Utils.AngleX(colliderPoints.Last(), colliderPoints[1]);
                offsetTop = slopeAngle < OffsetTopAngleLimit ? OffsetTop * (1f - slopeAngle / 90f) : 0f;
            }
            metaVertices.Add(new MetaVertex(metaPoints[metaPointIndex], metaPoints[metaPointIndexB], colliderPoints[0], slopeAngle, offsetTop));
            for (int i = 1; i < colliderPoints.Count; i++)
            {
                // The reset leaves the last point of an open spline at slope 0 with no offset,
                // because neither branch below applies to it.
                slopeAngle = 0;
                offsetTop = 0;

                // Calc u for p2 with the help of p0 and p3.
                if (i < colliderPoints.Count - 1)
                {
                    // Interior points take their slope from the chord between their two
                    // neighbours, not from either adjacent segment alone.
                    slopeAngle = Utils.AngleX(colliderPoints[i - 1], colliderPoints[i + 1]);
                    if (slopeAngle < OffsetTopAngleLimit)
                    {
                        offsetTop = OffsetTop * (1f - slopeAngle / 90f);
                    }
                }
                else if(!controller.spline.isOpenEnded)
                {
                    // On a closed spline the last point's next neighbour wraps to point 0.
                    slopeAngle = Utils.AngleX(colliderPoints[i - 1], colliderPoints[0]);
                    if (slopeAngle < OffsetTopAngleLimit)
                    {
                        offsetTop = OffsetTop * (1f - slopeAngle / 90f);
                    }
                }

                // The pair moves on when the point is within 0.1 of B (squared distance under
                // 0.01) or farther from A than B is (lerp > 1). Example: A (0,0), B (2,0): the
                // point (2.05,0) has squared distance 0.0025 and the point (2.5,0) has lerp 1.25,
                // so both switch to (B, C). The pair moves by at most one meta point per collider
                // point. The modulo wraps B, and later A, back to meta point 0.
                var distMetaB = Vector2.SqrMagnitude(colliderPoints[i] - metaPoints[metaPointIndexB].Position);
                var lerp = ((metaPoints[metaPointIndex].Position - colliderPoints[i]).magnitude / (metaPoints[metaPointIndexB].Position - metaPoints[metaPointIndex].Position).magnitude);
                if (distMetaB < 0.010f || lerp > 1f)
                {
                    metaPointIndex = (metaPointIndex + 1) % metaPoints.Count;
                    metaPointIndexB = (metaPointIndex + 1) % metaPoints.Count;
                }

                // A point that triggered the switch is stored with the new pair, so its LERPFactor
                // is measured from the new A.
                metaVertices.Add(new MetaVertex(metaPoints[metaPointIndex], metaPoints[metaPointIndexB], colliderPoints[i], slopeAngle, offsetTop));
            }

            return metaVertices;
        }

        /// <summary>
        /// Creates the combined terrain front and back mesh.
        /// </summary>
        public void GenerateGeometry()
        {
            // A collider must exist before it is baked, because the outline points are read from
            // it. autoUpdateCollider is switched on for the bake and off again further down.
            if (SpriteShapeController.polygonCollider == null)
            {
                SpriteShapeController.gameObject.AddComponent<PolygonCollider2D>();
            }

            SpriteShapeController.autoUpdateCollider = true;
            SpriteShapeController.BakeCollider();

            // Old objects are removed first so the transform.Find calls here and in
            // CombineGeometry see only freshly built children.
            DestroyGeometry();

            // Create terrain object
            createEmptyTerrainObject();

            // Create Mesh from ground shape
            var colliderPoints = GetColliderPointsInLocalSpace(SpriteShapeController, Vector2.zero);
            var metaVertices = createMetaVertices(colliderPoints, SpriteShapeController);
            // The outer outline's ground segment sits at the front offset, -TrackWidth/2.
            GroundSegments.Add(TerrainGroundSegment.Create(Terrain, colliderPoints, metaVertices, QualityMaterial.GetMaterial(), -TrackWidth * 0.5f, CastShadows, SpriteShapeController.spriteShapeRenderer.renderingLayerMask));

            // Create meshes for each sub shape (these are called holes / hole meshes).
            var subShapes = GetComponentsInChildren<SpriteShapeController>(includeInactive: false)
                            .Where(c => c != SpriteShapeController)
                            .ToList();

            // Throw an error if a hole has a scale set.
            subShapes.ForEach(c =>
            {
                // The scale and rotation checks only log, and generation goes on. Hole points
                // below are shifted by localPosition only, so any scale or rotation would not
                // reach the mesh.
                if (Vector3.Distance(c.transform.localScale, Vector3.one) > 0.001f)
                {
                    UnityEngine.Debug.LogError("Terrain holes must not be scaled!");
                }
            });

            // Throw an error if a hole has a rotation set.
            subShapes.ForEach(c =>
            {
                if (Vector3.Distance(c.transform.localEulerAngles, Vector3.zero) > 0.001f)
                {
                    Debug.LogError("Terrain holes must not be rotated!");
                }
            });

            // We need to make sure all colliders are present when creating the geometry.
            subShapes.ForEach(c =>
            {
                // A hole without a collider gets one here, because its outline is read from
                // polygonCollider just below. The main controller's colliderDetail is copied onto
                // it.
                if (c.polygonCollider == null)
                {
                    var polygonCollider = c.gameObject.AddComponent<PolygonCollider2D>();
                    Utils.SetFieldValue(c, "m_PolygonCollider2D", polygonCollider);
                    c.BakeCollider();
                    c.colliderDetail = SpriteShapeController.colliderDetail;
                }
            });

            // Each hole's points are offset by its localPosition so they share the main outline's
            // space.
            var subColliderPoints = subShapes.Select(c => GetColliderPointsInLocalSpace(c, c.transform.localPosition)).ToList();

            var subMetaVertices = new List<List<MetaVertex>>();
            for (int i = 0; i < subShapes.Count; i++)
            {
                var c = subShapes[i];
                var points = subColliderPoints[i];
                var metas = createMetaVertices(points, c);
                subMetaVertices.Add(metas);

                // Generate sub shape meshes
                var segment = TerrainGroundSegment.Create(Terrain, points, metas, QualityMaterial.GetMaterial(), -TrackWidth * 0.5f, CastShadows, SpriteShapeController.spriteShapeRenderer.renderingLayerMask);
                // Hole segments use the same Create call as the outer outline. This InvertNormals
                // step is the only difference.
                UtilsMesh.InvertNormals(segment.MeshFilter);
                GroundSegments.Add(segment);
            }

            var steinerPoints = GetSteinerPointsInLocalSpace();

            // Create fronts
            Fronts.Add(TerrainFront.Create(
                Terrain,
                colliderPoints,
                metaVertices,
                subColliderPoints,
                subMetaVertices,
                steinerPoints,
                -TrackWidth * 0.5f,
                FrontBulgeWidth,
                Mathf.Max(1, FrontBulgeSegments),
                FrontShrinkFactor,
                ShortenCurve,
                QualityMaterial.GetMaterial(),
                FrontTextureScale,
                CastShadows,
                SpriteShapeController.spriteShapeRenderer.renderingLayerMask
            ));

            Fronts.Add(TerrainFront.Create(
                Terrain,
                colliderPoints,
                metaVertices,
                subColliderPoints,
                subMetaVertices,
                steinerPoints,
                +TrackWidth * 0.5f,
                BackBulgeWidth,
                Mathf.Max(1, BackBulgeSegments),
                BackShrinkFactor,
                ShortenCurve,
                QualityMaterial.GetMaterial(),
                FrontTextureScale,
                CastShadows,
                SpriteShapeController.spriteShapeRenderer.renderingLayerMask
            ));

            // Turning auto update off keeps later sprite shape updates from regenerating the
            // collider and dropping the hole paths added below.
            SpriteShapeController.autoUpdateCollider = false;

            // Without AddCollider, the main collider is removed entirely. With it, each hole's
            // outline is appended as a further path, starting at 1, and pathCount is raised only
            // when the next index does not exist yet.
            if (!AddCollider)
            {
                SmartDestroy(SpriteShapeController.polygonCollider);
            }
            else
            {
                if (subShapes.Count > 0)
                {
                    // Create extra paths (holes are inverted outlines)
                    int pathsIndex = 1; // Zero index is used by the main collider.
                    subShapes.ForEach(c =>
                    {
                        if (c.polygonCollider != null)
                        {
                            if (SpriteShapeController.polygonCollider.pathCount <= pathsIndex)
                            {
                                SpriteShapeController.polygonCollider.pathCount++;
                            }

                            SpriteShapeController.polygonCollider.SetPath(
                               pathsIndex,
                               c.polygonCollider.points
                                   .Select(p => p + (Vector2)c.transform.localPosition).ToArray()
                            );
                            // The lambda captures pathsIndex, so each hole that has a collider
                            // advances it by one.
                            pathsIndex++;
                        }
                    });
                }
            }

            // Destroy the sub shape colliders
            subShapes.ForEach(c =>
            {
                if (c.polygonCollider != null)
                {
                    SmartDestroy(c.polygonCollider);
                }
            });

            // Combining runs before smoothing, so SmoothGeometry then finds empty lists and
            // smooths only the combined mesh. Color volumes are baked last, on the final geometry.
            if (CombineMeshes)
            {
                CombineGeometry();
            }

            if (SmoothMeshNormals)
            {
                SmoothGeometry();
            }

            if (BakeColorVolumes)
            {
                ColorVolumeBaker.Bake(generateUVs: false, bakeTarget: true);
            }
        }

        /// <summary>
        /// The new point is numbered by the count of existing matches and placed in z at
        /// -FrontBulgeWidth - FrontBulgeWidth/FrontBulgeSegments. With the defaults 4 and 5, that
        /// is -4.8.
        /// </summary>
        public GameObject AddSteinerPoint()
        {
            var count = Utils.FindManyByName(transform, "Steiner Point").Count();
            var steinerPoint = new GameObject("Steiner Point " + count);
            steinerPoint.transform.SetParent(transform);
            steinerPoint.transform.localPosition = new Vector3(0f, 0f, -FrontBulgeWidth - FrontBulgeWidth / FrontBulgeSegments);
            steinerPoint.transform.localScale = Vector3.one;
            steinerPoint.transform.localRotation = Quaternion.identity;
            return steinerPoint;
        }

        /// <summary>
        /// Normals are averaged between segments to create a smooth look.
        /// </summary>
        public void SmoothGeometry()
        {
            // Segment meshes are gathered only when both lists exist. After CombineGeometry they
            // are empty, so only the combined mesh is passed on.
            var meshes = new List<Mesh>();
            if (GroundSegments != null && Fronts != null)
            {
                foreach (var segment in GroundSegments)
                {
                    meshes.Add(segment.MeshFilter.sharedMesh);
                }

                foreach (var front in Fronts)
                {
                    foreach (var segment in front.Segments)
                    {
                        meshes.Add(segment.MeshFilter.sharedMesh);
                    }
                }
            }

            if(CombinedTerrain != null)
            {
                var meshFilter = CombinedTerrain.GetComponent<MeshFilter>();
                if(meshFilter != null)
                {
                    meshes.Add(meshFilter.sharedMesh);
                }
            }

            UtilsMesh.SmoothMeshes(meshes);
        }

        /// <summary>
        /// The old combined object is found by name, not through the CombinedTerrain reference.
        /// Terrain is cleared before the early return, so with no ground segments the reference is
        /// dropped while the container stays.
        /// </summary>
        public void CombineGeometry()
        {
            // Remove old combined terrains if present (scene changes and paste do cause the following equals call to fail).
            var old = transform.Find(CombinedTerrainObjectName);
            if (old != null)
            {
                SmartDestroy(old.gameObject);
            }

            // Reset reference.
            Terrain = null;

            if (GroundSegments == null || GroundSegments.Count == 0)
            {
                return;
            }

            // Front segments are merged in, but only after checking that ground segments exist.
            // Fronts must therefore be non-null whenever GroundSegments holds items.
            var meshFilters = GroundSegments.Select(g => g.MeshFilter)
                                            .Concat(Fronts.SelectMany(f => f.Segments).Select(f => f.MeshFilter))
                                            .ToArray();

            // The renderer copies the material, layer mask and shadow setting that the separate
            // segments use, with probes and dynamic occlusion turned off.
            CombinedTerrain = new GameObject(CombinedTerrainObjectName, typeof(MeshRenderer), typeof(MeshFilter));
            var renderer = CombinedTerrain.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = QualityMaterial.GetMaterial();
            renderer.renderingLayerMask = SpriteShapeController.spriteShapeRenderer.renderingLayerMask;
            renderer.shadowCastingMode = CastShadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            renderer.allowOcclusionWhenDynamic = false;

            CombinedTerrain.transform.SetParent(transform);
            CombinedTerrain.transform.localPosition = Vector3.zero;
            CombinedTerrain.transform.localScale = Vector3.one;
            CombinedTerrain.transform.localRotation = Quaternion.identity;

            var combinedFilter = CombinedTerrain.GetComponent<MeshFilter>();
            UtilsMesh.CombineMesh(meshFilters, combinedFilter, false);

            CombinedTerrain.SetActive(true);

            // Destroy children.
            var genContainer = transform.Find("Terrain");
            if (genContainer != null)
            {
                SmartDestroy(genContainer.gameObject);
            }

            GroundSegments.Clear();
            Fronts.Clear();
        }

        /// <summary>
        /// Only points whose front and back widths both still equal the defaults are randomized, so
        /// hand-edited points keep their values. Example: a default of 2 with the default deltas
        /// yields a width between 1.2 and 2.8.
        /// </summary>
        public void RandomizeWidth(float minDelta = -0.8f, float maxDelta = 0.8f)
        {
            var metaPoints = SpriteShapeController.GetComponent<SpriteShapeMetaPoints>();
            for (int i = 0; i < metaPoints.Points.Count; i++)
            {
                if (metaPoints.Points[i].WidthFront == metaPoints.DefaultWidthFront
                 && metaPoints.Points[i].WidthBack == metaPoints.DefaultWidthBack
                )
                {
                    metaPoints.Points[i].WidthFront = metaPoints.DefaultWidthFront + Random.Range(minDelta, maxDelta);
                    metaPoints.Points[i].WidthBack = metaPoints.DefaultWidthBack + Random.Range(minDelta, maxDelta);
                }
            }
        }

        /// <summary>
        /// Materials are fetched anew for each segment, front and the combined renderer, so
        /// whatever QualityMaterial returns now is applied everywhere the geometry still exists.
        /// </summary>
        public void UpdateMaterial()
        {
            if (GroundSegments != null && Fronts != null)
            {
                foreach (var segment in GroundSegments)
                {
                    segment.SetMaterial(QualityMaterial.GetMaterial());
                }

                foreach (var front in Fronts)
                {
                    front.SetMaterial(QualityMaterial.GetMaterial());
                }
            }

            if (CombinedTerrain != null)
            {
                CombinedTerrain.GetComponent<MeshRenderer>().sharedMaterial = QualityMaterial.GetMaterial();
            }
        }

        /// <summary>
        /// Both children are located by name rather than through the stored references, so
        /// leftovers are removed even when those references are already null. Fronts is cleared
        /// together with GroundSegments because createEmptyTerrainObject creates both.
        /// </summary>
        public void DestroyGeometry()
        {
            var old = transform.Find(CombinedTerrainObjectName);
            if (old != null)
            {
                SmartDestroy(old.gameObject);
            }
            CombinedTerrain = null;

            var genContainer = transform.Find("Terrain");
            if (genContainer != null)
            {
                SmartDestroy(genContainer.gameObject);
            }
            Terrain = null;

            if (GroundSegments != null)
            {
                GroundSegments.Clear();
                Fronts.Clear();
            }
        }

        /// <summary>
        /// The level number is not read. The material choice is left to QualityMaterial.GetMaterial
        /// inside UpdateMaterial.
        /// </summary>
        public void ChangeQualityLevel(int newQualityLevel)
        {
            UpdateMaterial();
        }

        /// <summary>
        /// Some quick presets. Feel free to modify as you see fit.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static TerrainGenerator CreateNewTerrainGround(Transform parent)
        {
            return CreateNewTerrain(parent, "Terrain Ground");
        }

        /// <summary>
        /// Some quick presets. Feel free to modify as you see fit.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static TerrainGenerator CreateNewTerrain(Transform parent, string baseName = "Terrain")
        {
            // Find an unused number
            int nr = Utils.FindObjectsInActiveScene<TerrainGroundSegment>(true).Count;

            var go = new GameObject(baseName+" "+nr, typeof(SpriteShapeController), typeof(TerrainGenerator), typeof(QualityChanger), typeof(GroundMaterial));
            go.transform.SetParent(parent.transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;

            var t = go.GetComponent<TerrainGenerator>();
            t.SetupSpriteShape();
            return t;
        }

        /// <summary>
        /// Unity's overloaded equality treats already destroyed objects as null, so they are
        /// skipped as well. This accepts both components and GameObjects.
        /// </summary>
        public static void SmartDestroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            // In the editor objects are destroyed at once. At runtime Object.Destroy is deferred
            // to the end of the frame, so game objects are detached first to keep Find from
            // returning them.
            if (!Application.isPlaying)
            {
                DestroyImmediate(obj);
                return;
            }

            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
            }
            Destroy(obj);
        }
    }
}

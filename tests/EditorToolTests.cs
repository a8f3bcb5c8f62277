using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;
using Xunit;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    /// <summary>The editor tools (job 39), called the way their inspector buttons do on objects built as a scene holds them.</summary>
    public class EditorToolTests : EngineTest
    {
        static PolygonCollider2D Collider(params Vector2[][] paths)
        {
            var collider = new GameObject("Ground").AddComponent<PolygonCollider2D>();
            collider.pathCount = paths.Length;
            for (int i = 0; i < paths.Length; i++) collider.SetPath(i, paths[i]);
            return collider;
        }

        static Vector2[] Rect(float x0, float y0, float x1, float y1) =>
            new[] { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) };

        static float Area(Vector2[] p)
        {
            float a = 0f;
            for (int i = 0; i < p.Length; i++) a += p[i].x * p[(i + 1) % p.Length].y - p[(i + 1) % p.Length].x * p[i].y;
            return Mathf.Abs(a) * 0.5f;
        }

        static List<Transform> Pieces(PolygonCollider2D source) =>
            Enumerable.Range(0, source.transform.Find("ColliderSegments").childCount).Select(i => source.transform.Find("ColliderSegments").GetChild(i)).ToList();

        [Fact]
        public void DivideCutsTheColliderIntoGridCellsWithOneColliderPerIsland()
        {
            // A U: its two prongs fall into the upper cell of a 2-unit grid as two islands.
            var u = Collider(new[] { new Vector2(0, 0), new Vector2(1.5f, 0), new Vector2(1.5f, 3), new Vector2(1.1f, 3),
                new Vector2(1.1f, 1), new Vector2(0.4f, 1), new Vector2(0.4f, 3), new Vector2(0, 3) });
            ColliderDivider2D.Divide(u, 2f);
            ColliderDivider2D.Divide(u, 2f); // a second run replaces the first output

            var pieces = Pieces(u);
            Assert.Equal(new[] { "ColliderSegment (0)", "ColliderSegment (1)" }, pieces.Select(p => p.name));
            Assert.Equal(new Vector3(-0.001f, -0.001f, 0f), pieces[0].localPosition);
            Assert.Equal(new Vector3(-0.001f, 1.999f, 0f), pieces[1].localPosition);
            Assert.Single(pieces[0].GetComponents<PolygonCollider2D>());
            var prongs = pieces[1].GetComponents<PolygonCollider2D>();
            Assert.Equal(2, prongs.Length);
            // Cell-relative points: the prongs are 0.4 wide, 1 unit of them lies in the upper cell.
            Assert.All(prongs, c => Assert.Equal(0.4f, Area(c.points), 3));
            Assert.All(prongs.SelectMany(c => c.points), p => Assert.InRange(p.x, 0f, 2f));
            float total = pieces.SelectMany(p => p.GetComponents<PolygonCollider2D>()).Sum(c => Area(c.points));
            Assert.Equal(1.5f * 3f - 0.7f * 2f, total, 3);
            Assert.False(u.enabled);
        }

        [Fact]
        public void DivideCutsHolesFromASecondPathAndSkipsEmptyCells()
        {
            // A 3x3 square with a 1x1 hole in the middle: four L-shaped pieces of 2 each.
            var holed = Collider(Rect(0, 0, 3, 3), Rect(1, 1, 2, 2));
            ColliderDivider2D.Divide(holed, 2f);
            var pieces = Pieces(holed);
            Assert.Equal(4, pieces.Count);
            Assert.Equal(8f, pieces.Sum(p => Area(p.GetComponent<PolygonCollider2D>().points)), 2);

            // An L leaves its upper right cell empty: no piece there.
            var l = Collider(new[] { new Vector2(0, 0), new Vector2(3, 0), new Vector2(3, 1), new Vector2(1, 1), new Vector2(1, 3), new Vector2(0, 3) });
            ColliderDivider2D.Divide(l, 2f);
            Assert.Equal(new[] { new Vector3(-0.001f, -0.001f), new Vector3(-0.001f, 1.999f), new Vector3(1.999f, -0.001f) },
                Pieces(l).Select(p => p.localPosition));
        }

        static TerrainGenerator Terrain(out Material material, params Vector3[] outline)
        {
            var t = TerrainGenerator.CreateNewTerrain(new GameObject("Level").transform);
            var spline = t.SpriteShapeController.spline;
            if (outline.Length == 0) outline = new[] { new Vector3(0, 0), new Vector3(20, 0), new Vector3(20, 5), new Vector3(10, 8), new Vector3(0, 5) };
            for (int i = 0; i < outline.Length; i++) spline.InsertPointAt(i, outline[i]);
            t.MetaPoints.SyncWithSpline();
            material = new Material(Shader.Find("Standard"));
            t.QualityMaterial = new QualityMaterial { Bad = material };
            return t;
        }

        static SpriteShapeController Hole(TerrainGenerator t, params Vector3[] outline)
        {
            var hole = new GameObject("Hole", typeof(SpriteShapeController), typeof(SpriteShapeMetaPoints)).GetComponent<SpriteShapeController>();
            hole.transform.SetParent(t.transform);
            hole.transform.localPosition = new Vector3(5, 2, 0);
            foreach (var p in outline) hole.spline.InsertPointAt(hole.spline.GetPointCount(), p);
            hole.GetComponent<SpriteShapeMetaPoints>().SyncWithSpline();
            return hole;
        }

        [Fact]
        public void GenerateGeometryBuildsGroundFrontsAndColliderFromTheSpline()
        {
            var t = Terrain(out var material);
            var hole = Hole(t, new Vector3(0, 0), new Vector3(0, 1), new Vector3(2, 1), new Vector3(2, 0));
            t.CombineMeshes = false;
            t.GenerateGeometry();

            // One ground strip per outline (4 vertices a point), its edges at the meta widths around the track.
            Assert.Equal(new[] { 20, 16 }, t.GroundSegments.Select(g => g.MeshFilter.sharedMesh.vertexCount));
            var ground = t.GroundSegments[0].MeshFilter.sharedMesh.vertices;
            Assert.Equal(new[] { -1f, 1f }, ground.Select(v => v.z).Distinct().OrderBy(z => z));
            Assert.Same(material, t.GroundSegments[0].MeshRenderer.sharedMaterial);

            // A front and a back, each bulging out by its width beyond the track edge.
            Assert.Equal(new[] { "Terrain Front", "Terrain Back" }, t.Fronts.Select(f => f.name));
            var front = t.Fronts[0].Segments[0].MeshFilter.sharedMesh;
            var back = t.Fronts[1].Segments[0].MeshFilter.sharedMesh;
            Assert.Equal(-1f - t.FrontBulgeWidth, front.vertices.Min(v => v.z), 3);
            Assert.Equal(1f + t.BackBulgeWidth, back.vertices.Max(v => v.z), 3);
            Assert.True(front.triangles.Length > 0 && front.triangles.Length % 3 == 0);

            // The collider: the outline, then the hole moved by its position; the hole's own collider goes.
            var collider = t.SpriteShapeController.polygonCollider;
            Assert.Equal(2, collider.pathCount);
            Assert.Equal(new Vector2(20, 5), collider.GetPath(0)[2]);
            Assert.Equal(new[] { new Vector2(5, 2), new Vector2(5, 3), new Vector2(7, 3), new Vector2(7, 2) }, collider.GetPath(1));
            EngineLoop.Frame();
            Assert.Null(hole.GetComponent<PolygonCollider2D>());

            // Generating again combined: one mesh holding every part, the part lists emptied.
            int parts = t.GroundSegments.Sum(g => g.MeshFilter.sharedMesh.vertexCount) + front.vertexCount + back.vertexCount;
            t.CombineMeshes = true;
            t.GenerateGeometry();
            EngineLoop.Frame();
            Assert.Empty(t.GroundSegments);
            var combined = t.transform.Find(TerrainGenerator.CombinedTerrainObjectName);
            Assert.Same(t.CombinedTerrain.transform, combined);
            Assert.Equal(parts, combined.GetComponent<MeshFilter>().sharedMesh.vertexCount);
            Assert.Same(material, combined.GetComponent<MeshRenderer>().sharedMaterial);
        }

        [Fact]
        public void GroundIsRaisedByEachOutlinesSlopeBelowTheAngleLimit()
        {
            // An open outline starting up an 84 degree wall; a closed hole whose start slopes 63 degrees
            // (from its last point to its second) and its last point 27 (from its third to its first).
            var t = Terrain(out _, new Vector3(0, 0), new Vector3(0.5f, 5), new Vector3(20, 5), new Vector3(20, 0));
            t.SpriteShapeController.spline.isOpenEnded = true;
            Hole(t, new Vector3(0, 0), new Vector3(0, 2), new Vector3(4, 2), new Vector3(1, 0));
            t.OffsetTop = 2f;
            t.CombineMeshes = false;
            t.GenerateGeometry();

            // Vertex 4i of a ground strip is point i raised by its offset; at or above the 50 degree limit none.
            float Raised(int segment, int point) => t.GroundSegments[segment].MeshFilter.sharedMesh.vertices[4 * point].y;
            Assert.Equal(0f, Raised(0, 0), 4);
            Assert.Equal(2f, Raised(1, 0), 4);
            Assert.Equal(2f + 2f * (1f - Mathf.Atan2(2, 4) * Mathf.Rad2Deg / 90f), Raised(1, 3), 4);
        }

        [Fact]
        public void FoliageGenerationClearsItsRangeOfTheTerrainAndQualityThinsTheRest()
        {
            var t = Terrain(out _);
            t.GenerateGeometry();
            EngineLoop.Frame();
            var foliage = t.gameObject.AddComponent<FoliageGenerator>();
            foliage.Settings = ScriptableObject.CreateInstance<FoliageSettings>();
            foliage.Settings.TreeDistance = 1f;
            foliage.Settings.TreePrefabRatios = new[] { new FoliageSettings.PrefabRatio { Prefab = new GameObject("Tree") } };
            Assert.Equal(t.transform, foliage.Root.parent);
            for (int x = 0; x <= 20; x += 2)
            {
                var tree = new GameObject("Tree " + x, typeof(MeshRenderer));
                tree.transform.position = new Vector3(x, 0, 0);
                tree.transform.SetParent(foliage.Trees, true);
            }

            // 50..100 % of the terrain's 0..20, inside its 2 margin: 10..18, widened by one spacing.
            foliage.TreeStartGenX = 50f;
            foliage.GenerateTrees();
            EngineLoop.Frame();
            Assert.Equal(new[] { "Tree 0", "Tree 2", "Tree 4", "Tree 6", "Tree 8", "Tree 20" },
                Enumerable.Range(0, foliage.Trees.childCount).Select(i => foliage.Trees.GetChild(i).name));

            // The lowest quality keeps every third tree, a high one shows them all again.
            foliage.ChangeQualityLevel(0);
            Assert.Equal(new[] { true, false, false, true, false, false },
                Enumerable.Range(0, 6).Select(i => foliage.Trees.GetChild(i).GetComponent<MeshRenderer>().enabled));
            foliage.ChangeQualityLevel(3);
            Assert.All(Enumerable.Range(0, 6), i => Assert.True(foliage.Trees.GetChild(i).GetComponent<MeshRenderer>().enabled));

            // Grass over 10..12: the front row steps by 3 to 13, the back row by 1 to 11 and 12. Each row
            // reads GrassCurve at its own cursor, so only the back row's two steps cast a ray.
            int rays = 0;
            Application.logMessageReceived += (text, stack, type) => { if (text.Contains("IntersectRayMesh")) rays++; };
            foliage.GrassStartGenX = 50f;
            foliage.GrassEndGenX = 60f;
            foliage.Settings.GrassDensityFront = -0.75f;
            foliage.Settings.GrassDensityBack = 0f;
            foliage.Settings.GrassFallOfCurve = new AnimationCurve(new Keyframe(0f, 1f));
            foliage.GrassCurve = new AnimationCurve(new Keyframe(0.52f, 0f), new Keyframe(0.54f, 1f), new Keyframe(0.61f, 1f), new Keyframe(0.63f, 0f));
            foliage.GenerateGrass();
            Assert.Equal(2, rays);
        }

        [Fact]
        public void TerrainTypeIsTheFirstThemeNamedElseForest()
        {
            Assert.Equal(TerrainType.Forest, TerrainTypeHelper.StringToTerrainType("Forest_Spawn_EasyGlide"));
            Assert.Equal(TerrainType.Winter, TerrainTypeHelper.StringToTerrainType("Winter_Cloud"));
            Assert.Equal(TerrainType.HangBridge, TerrainTypeHelper.StringToTerrainType("HangBridge_Long"));
            Assert.Equal(TerrainType.Forest, TerrainTypeHelper.StringToTerrainType("Desert"));
        }
    }
}

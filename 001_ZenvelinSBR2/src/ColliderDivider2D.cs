/*
 * Splits a PolygonCollider2D into a grid of square child colliders. Divide measures the collider's
 * bounds and walks every grid cell. For each cell it intersects all paths of the source collider
 * with the cell rectangle, using Clipper on integer coordinates scaled by 1000. Each non-empty
 * cell becomes a child GameObject under a "ColliderSegments" root, holding one PolygonCollider2D
 * per resulting polygon. CreateNewGameObject replaces any existing child with the same name, so a
 * repeated Divide rebuilds the root instead of stacking a second one. The source collider is
 * disabled at the end.
 */
using ClipperLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public static class ColliderDivider2D
    {
        /// <summary>
        /// segmentSize is the edge length of each square cell, in the same units as the collider's
        /// bounds.
        /// </summary>
        public static void Divide(PolygonCollider2D collider, float segmentSize)
        {
            Debug.Log("Collider points: " + collider.GetTotalPointCount());

            GameObject partsRoot = CreateNewGameObject(collider.transform, "ColliderSegments");
            // The collider is enabled before its bounds are read, because a disabled Collider2D
            // reports empty bounds.
            collider.enabled = true;

            int totalPoints = 0;
            int colPartCounter = 0;

            // The bounds minimum is pushed out by 0.001 on each axis and converted into the
            // collider's local space, the space GetPath returns, so the grid origin sits just
            // outside the shape.
            Vector2 boundsMin = collider.transform.InverseTransformPoint(collider.bounds.min - new Vector3(0.001f, 0.001f, 0.001f));

            // The 0.002 covers the 0.001 margin on both sides. For example, a width of 4.5 with
            // segmentSize 1 gives CeilToInt(4.502) = 5 columns.
            int xParts = Mathf.CeilToInt((collider.bounds.size.x + .002f) / segmentSize);
            int yParts = Mathf.CeilToInt((collider.bounds.size.y + .002f) / segmentSize);
            Transform[,] colliderPartGrid = new Transform[xParts, yParts];

            // One Clipper instance is reused for every cell. Clear after each Execute drops both
            // subject and clip paths, so each cell starts empty.
            ClipperLib.Clipper c = new ClipperLib.Clipper();

            for(int x = 0; x < xParts; x++)
            {
                for(int y = 0; y < yParts; y++)
                {
                    // Set the original collider
                    for (int i = 0; i < collider.pathCount; i++)
                    {
                        // The source paths are added again for every cell because Clear removed
                        // them. Multiplying by 1000 and rounding keeps 0.001 units of precision.
                        c.AddPath(
                            collider.GetPath(i).Select(p => new IntPoint(
                                Mathf.RoundToInt(p.x * 1000f),
                                Mathf.RoundToInt(p.y * 1000f)
                            )).ToList(),
                            PolyType.ptSubject, true
                        );
                    }

                    // Create the clipping box
                    List<IntPoint> clippingRect = new List<IntPoint>();
                    // The corners run lower-left, upper-left, upper-right, lower-right.
                    // clippingRect[0] is the lower-left corner, which later becomes the segment's
                    // origin.
                    clippingRect.Add(new IntPoint(
                        Mathf.RoundToInt((boundsMin.x + (x + 0) * segmentSize) * 1000),
                        Mathf.RoundToInt((boundsMin.y + (y + 0) * segmentSize) * 1000)
                    ));
                    clippingRect.Add(new IntPoint(
                        Mathf.RoundToInt((boundsMin.x + (x + 0) * segmentSize) * 1000),
                        Mathf.RoundToInt((boundsMin.y + (y + 1) * segmentSize) * 1000)
                    ));
                    clippingRect.Add(new IntPoint(
                        Mathf.RoundToInt((boundsMin.x + (x + 1) * segmentSize) * 1000),
                        Mathf.RoundToInt((boundsMin.y + (y + 1) * segmentSize) * 1000)
                    ));
                    clippingRect.Add(new IntPoint(
                        Mathf.RoundToInt((boundsMin.x + (x + 1) * segmentSize) * 1000),
                        Mathf.RoundToInt((boundsMin.y + (y + 0) * segmentSize) * 1000)
                    ));
                    c.AddPath(clippingRect, PolyType.ptClip, true);

                    // create new collider
                    List<List<IntPoint>> solution = new List<List<IntPoint>>();
                    // With even-odd fill, regions covered by an even number of source paths count
                    // as outside, so holes formed by nested paths are kept out of the result.
                    c.Execute(ClipType.ctIntersection, solution, PolyFillType.pftEvenOdd);

                    // clip
                    c.Clear();

                    // An empty intersection creates no GameObject and leaves the grid slot null.
                    if (solution.Count > 0)
                    {
                        var go = CreateNewGameObject(partsRoot.transform, "ColliderSegment (" + colPartCounter + ")");
                        // The segment sits at the cell's lower-left corner, and its points are
                        // stored relative to that corner. For example, a corner of (2000, 3000)
                        // gives localPosition (2, 3), and a solution point (2500, 3000) becomes
                        // (0.5, 0).
                        go.transform.localPosition = new Vector3(clippingRect[0].X / 1000f, clippingRect[0].Y / 1000f);
                        colPartCounter++;
                        colliderPartGrid[x, y] = go.transform;

                        foreach (var path in solution)
                        {
                            totalPoints += path.Count();

                            // Each solution path gets its own PolygonCollider2D, so separate
                            // pieces inside one cell share a GameObject.
                            var newCollider = go.AddComponent<PolygonCollider2D>();
                            newCollider.points = path.Select(p => new Vector2(
                                (p.X - clippingRect[0].X)/ 1000f, (p.Y - clippingRect[0].Y)/ 1000f
                            )).ToArray();
                        }
                    }
                    else
                    {
                        colliderPartGrid[x, y] = null;
                    }
                }
            }

            Debug.Log("Divided collider points: " + totalPoints);
            // Disabling the source leaves only the segments active for collision.
            collider.enabled = false;
        }

        /// <summary>
        /// Find matches a direct child by name, and DestroyImmediate removes it at once, so the new
        /// object never coexists with the old one. The new object gets an identity local transform
        /// and copies the parent's layer.
        /// </summary>
        public static GameObject CreateNewGameObject(Transform parent, string name)
        {
            var existingChild = parent.Find(name);
            if (existingChild != null)
            {
                GameObject.DestroyImmediate(existingChild.gameObject);
            }

            GameObject go = new GameObject(name);
            go.transform.SetParent(parent);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
            go.layer = parent.gameObject.layer;
            return go;
        }

        /// <summary>
        /// Draws a Clipper path as a closed outline. The modulo links the last point back to the
        /// first, and points are divided by 1000 and mapped from the collider's local space to
        /// world space.
        /// </summary>
        static void DebugDraw(List<IntPoint> points, float z, Color color, float duration, PolygonCollider2D collider)
        {
            for (int i = 0; i < points.Count; i++)
            {
                var pointA = points[i];
                var pointB = points[(i + 1) % points.Count];

                Debug.DrawLine(collider.transform.TransformPoint(new Vector3(pointA.X / 1000f, pointA.Y / 1000f, z)), collider.transform.TransformPoint(new Vector3(pointB.X / 1000f, pointB.Y / 1000f, z)), color, duration);
            }
        }

    }
}

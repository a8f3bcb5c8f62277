// Stand-in for UnityEngine.U2D's SpriteShape package: the spline keeps its points for real;
// SpriteShapeController.BakeCollider writes the spline's outline (Bezier segments sampled
// colliderDetail times) into its PolygonCollider2D. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public enum ShapeTangentMode { Linear = 0, Continuous = 1, Broken = 2 }

    [Serializable]
    public class SplineControlPoint
    {
        public Vector3 position, leftTangent, rightTangent;
        public ShapeTangentMode mode;
    }

    [Serializable]
    public class Spline
    {
        [SerializeField] List<SplineControlPoint> m_ControlPoints = new List<SplineControlPoint>();
        [SerializeField] bool m_IsOpenEnded;

        public bool isOpenEnded { get => m_IsOpenEnded; set => m_IsOpenEnded = value; }
        public int GetPointCount() => m_ControlPoints.Count;
        /// <summary>
        /// The point is inserted with no closeness check, while the SpriteShape package rejects a
        /// point too close to a neighbour with an ArgumentException.
        /// </summary>
        public void InsertPointAt(int index, Vector3 point) => m_ControlPoints.Insert(index, new SplineControlPoint { position = point });
        public Vector3 GetPosition(int index) => m_ControlPoints[index].position;
        public Vector3 GetLeftTangent(int index) => m_ControlPoints[index].leftTangent;
        public Vector3 GetRightTangent(int index) => m_ControlPoints[index].rightTangent;
        public ShapeTangentMode GetTangentMode(int index) => m_ControlPoints[index].mode;
    }

    public sealed class SpriteShapeRenderer : Renderer
    {
        [field: SerializeField] public SpriteMaskInteraction maskInteraction { get; set; }
    }

    [RequireComponent(typeof(SpriteShapeRenderer))]
    public class SpriteShapeController : MonoBehaviour
    {
        [SerializeField] Spline m_Spline = new Spline();
        PolygonCollider2D m_PolygonCollider2D; // not serialized: found again with GetComponent
        [SerializeField] int m_ColliderDetail = 16;
        [SerializeField] bool m_UpdateCollider = true;

        public Spline spline => m_Spline;
        public SpriteShapeRenderer spriteShapeRenderer => GetComponent<SpriteShapeRenderer>();
        public PolygonCollider2D polygonCollider
        {
            get { if (m_PolygonCollider2D == null) m_PolygonCollider2D = GetComponent<PolygonCollider2D>(); return m_PolygonCollider2D; }
        }
        public int colliderDetail { get => m_ColliderDetail; set => m_ColliderDetail = value; }
        /// <summary>
        /// Only the flag is stored here, and nothing rebakes the collider when the spline changes,
        /// while the package keeps the collider updated automatically when this is on.
        /// </summary>
        public bool autoUpdateCollider { get => m_UpdateCollider; set => m_UpdateCollider = value; }

        /// <summary>Writes the sampled spline outline into path 0 of the polygon collider.</summary>
        public void BakeCollider()
        {
            var collider = polygonCollider;
            if (collider == null) return;
            int n = m_Spline.GetPointCount(), detail = Mathf.Max(1, m_ColliderDetail);
            var points = new List<Vector2>();
            int segments = m_Spline.isOpenEnded ? n - 1 : n;
            for (int i = 0; i < segments; i++)
            {
                int j = (i + 1) % n;
                Vector3 p0 = m_Spline.GetPosition(i), p3 = m_Spline.GetPosition(j);
                Vector3 p1 = p0, p2 = p3;
                if (m_Spline.GetTangentMode(i) != ShapeTangentMode.Linear) p1 += m_Spline.GetRightTangent(i);
                if (m_Spline.GetTangentMode(j) != ShapeTangentMode.Linear) p2 += m_Spline.GetLeftTangent(j);
                bool straight = p1 == p0 && p2 == p3;
                for (int k = 0; k < (straight ? 1 : detail); k++)
                {
                    float t = (float)k / detail, u = 1f - t;
                    points.Add(u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3);
                }
            }
            if (m_Spline.isOpenEnded && n > 0) points.Add(m_Spline.GetPosition(n - 1));
            if (collider.pathCount == 0) collider.pathCount = 1;
            collider.SetPath(0, points);
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Per control point of the terrain's SpriteShape: how far the track reaches to the front and
    /// back, and extra height on top. TerrainGenerator blends them between points. Points follow
    /// the spline's control points (in the shape's local space).
    /// </summary>
    [ExecuteInEditMode]
    public class SpriteShapeMetaPoints : MonoBehaviour
    {
        [Serializable]
        public class MetaPoint
        {
            public Vector2 Position;
            public float OffsetTopExtra = 0f;
            public float WidthFront = 1f;
            public float WidthBack = 1f;

            public MetaPoint Copy()
            {
                return (MetaPoint)MemberwiseClone();
            }
        }

        public float DefaultWidthFront = 1f;
        public float DefaultWidthBack = 1f;
        public List<MetaPoint> Points = new List<MetaPoint>();

        protected void Reset()
        {
            SyncWithSpline();
        }

        protected void OnValidate()
        {
            SyncWithSpline();
        }

        /// <summary>
        /// One meta point per spline control point: positions follow the spline, new points get the
        /// default widths, surplus points are dropped.
        /// </summary>
        public void SyncWithSpline()
        {
            var controller = GetComponent<SpriteShapeController>();
            if (controller == null || controller.spline == null)
                return;
            int count = controller.spline.GetPointCount();
            while (Points.Count > count)
                Points.RemoveAt(Points.Count - 1);
            for (int i = 0; i < count; i++)
            {
                if (i >= Points.Count)
                    Points.Add(new MetaPoint { WidthFront = DefaultWidthFront, WidthBack = DefaultWidthBack });
                Points[i].Position = controller.spline.GetPosition(i);
            }
        }
    }
}

using UnityEngine;

// In the namespace Zenvelin (not Zenvelin.Helpers) so that every Zenvelin.* file sees these,
// also files that only import UnityEngine.
namespace Zenvelin
{
    public static class TransformExtensions
    {
        public static void SetLocalPositionX(this Transform transform, float x)
        {
            var p = transform.localPosition;
            p.x = x;
            transform.localPosition = p;
        }

        public static void SetLocalScaleY(this Transform transform, float y)
        {
            var s = transform.localScale;
            s.y = y;
            transform.localScale = s;
        }

        public static void SetLocalScaleUniform(this Transform transform, float scale)
        {
            transform.localScale = new Vector3(scale, scale, scale);
        }

        public static void SetLocalEulerAngleZ(this Transform transform, float z)
        {
            var e = transform.localEulerAngles;
            e.z = z;
            transform.localEulerAngles = e;
        }

        public static void AddToLocalEulerAngleZ(this Transform transform, float deltaZ)
        {
            transform.SetLocalEulerAngleZ(transform.localEulerAngles.z + deltaZ);
        }

        /// <summary>The direct child with that name; created (at the parent's origin) if missing.</summary>
        public static Transform FindOrCreate(this Transform transform, string name)
        {
            var child = transform.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(transform, false);
            }
            return child;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.Helpers.ColorVolume
{
    /// <summary>
    /// A box (Size, centred on the object, in its local space) that tints what is inside it with
    /// Color: receivers blend to it while they are inside, the baker writes it into meshes.
    /// </summary>
    public class ColorVolume : MonoBehaviour
    {
        /// <summary>
        /// The enabled volumes, in the order they were enabled.
        /// </summary>
        internal static readonly List<ColorVolume> Active = new List<ColorVolume>();

        public Color Color = Color.white;
        public Vector3 Size = Vector3.one;

        public void OnEnable()
        {
            if (!Active.Contains(this))
                Active.Add(this);
        }

        public void OnDisable()
        {
            Active.Remove(this);
        }

        public bool ContainsPoint(Vector3 worldPoint)
        {
            var p = transform.InverseTransformPoint(worldPoint);
            return Mathf.Abs(p.x) <= Size.x * 0.5f && Mathf.Abs(p.y) <= Size.y * 0.5f && Mathf.Abs(p.z) <= Size.z * 0.5f;
        }

        /// <summary>
        /// The last enabled volume containing the point, or null.
        /// </summary>
        internal static ColorVolume Find(Vector3 worldPoint)
        {
            for (int i = Active.Count - 1; i >= 0; i--)
            {
                if (Active[i] != null && Active[i].ContainsPoint(worldPoint))
                    return Active[i];
            }
            return null;
        }
    }
}

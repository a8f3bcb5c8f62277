using UnityEngine;

namespace Zenvelin.Helpers
{
    public static class UtilsCollider
    {
        public struct NormalAndPointStruct
        {
            public Vector2 Normal;
            public Vector2 Point;
        }

        /// <summary>
        /// Averages the normals and points of up to <paramref name="steps"/> current contacts of
        /// the collider. Without contacts both are zero (callers test Normal.sqrMagnitude); null
        /// only for a missing collider.
        /// </summary>
        public static NormalAndPointStruct? GetContactNormalAndPointAVG(Collider2D collider, int steps)
        {
            if (collider == null)
                return null;

            var contacts = new ContactPoint2D[Mathf.Max(1, steps)];
            int count = collider.GetContacts(contacts);
            var result = new NormalAndPointStruct();
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    result.Normal += contacts[i].normal;
                    result.Point += contacts[i].point;
                }
                result.Normal = (result.Normal / count).normalized;
                result.Point /= count;
            }
            return result;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.Helpers.Tweening
{
    /// <summary>
    /// Remembers a transform's local position, rotation and scale, so objects moved by tweens can be put back to their resting place.
    /// </summary>
    public class TransformMemoryWithTarget : ITransformMemoryWithTarget
    {
        protected Transform target;
        protected Vector3 localPosition;
        protected Quaternion localRotation;
        protected Vector3 localScale;

        public TransformMemoryWithTarget(Transform target)
        {
            this.target = target;
            localPosition = target.localPosition;
            localRotation = target.localRotation;
            localScale = target.localScale;
        }

        public void Apply()
        {
            if (target == null)
                return;
            target.localPosition = localPosition;
            target.localRotation = localRotation;
            target.localScale = localScale;
        }

        /// <summary>
        /// One memory per (non-null) object, taken now.
        /// </summary>
        public static List<ITransformMemoryWithTarget> CreateFrom(GameObject[] objects)
        {
            var result = new List<ITransformMemoryWithTarget>();
            if (objects != null)
            {
                foreach (var obj in objects)
                {
                    if (obj != null)
                        result.Add(new TransformMemoryWithTarget(obj.transform));
                }
            }
            return result;
        }

        public static void Apply(List<ITransformMemoryWithTarget> memories)
        {
            if (memories == null)
                return;
            foreach (var memory in memories)
                memory.Apply();
        }
    }
}

using UnityEngine;

namespace Zenvelin.Helpers
{
    public static class ObjectExtensions
    {
        /// <summary>Destroy while playing, DestroyImmediate in edit mode (generators also run in the editor).</summary>
        public static void SmartDestroy(this Object obj)
        {
            if (obj == null)
                return;
            if (Application.isPlaying)
                Object.Destroy(obj);
            else
                Object.DestroyImmediate(obj);
        }
    }
}

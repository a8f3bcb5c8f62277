// Stand-in for UnityEngine.QualitySettings: five quality levels, the current one, and a render
// pipeline asset per level (values kept, nothing rendered).
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class QualitySettings
    {
        static readonly RenderPipelineAsset[] pipelines = new RenderPipelineAsset[5];
        static int level = 4;

        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Mathf.Clamp(index, 0, pipelines.Length - 1);

        /// <summary>The current level's pipeline asset.</summary>
        public static RenderPipelineAsset renderPipeline { get => GetRenderPipelineAssetAt(level); set => pipelines[level] = value; }

        /// <summary>The pipeline asset of a level: on first use a new instance of the pipeline asset class the loaded code declares (one per level, as a project holds).</summary>
        public static RenderPipelineAsset GetRenderPipelineAssetAt(int index)
        {
            if (index < 0 || index >= pipelines.Length) throw new IndexOutOfRangeException("Quality level " + index + " is out of range.");
            if (!pipelines[index])
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(ScriptableObject.SafeTypes)
                    .FirstOrDefault(t => !t.IsAbstract && typeof(RenderPipelineAsset).IsAssignableFrom(t));
                if (type == null) return null;
                pipelines[index] = (RenderPipelineAsset)ScriptableObject.CreateInstance(type);
                pipelines[index].name = names[index];
            }
            return pipelines[index];
        }

        internal static void Reset()
        {
            Array.Clear(pipelines, 0, pipelines.Length);
            level = 4;
        }
    }
}

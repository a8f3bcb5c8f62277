using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Asset through which scenes reach the session's RuntimeData (Main creates it).
    /// </summary>
    [CreateAssetMenu(fileName = "RuntimeDataProvider", menuName = "ScriptableObjects/RuntimeDataProvider", order = 3)]
    public class RuntimeDataProvider : ScriptableObject
    {
        public RuntimeData Data { get; set; }
    }
}

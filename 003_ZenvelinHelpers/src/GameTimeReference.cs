using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// Shared asset for game time: objects read deltaTime from it instead of Time, so the game
    /// can slow or stop them (TimeScale) without touching Time.timeScale.
    /// </summary>
    [CreateAssetMenu(menuName = "Zenvelin/GameTimeReference")]
    public class GameTimeReference : ScriptableObject
    {
        public float TimeScale = 1f;

        public float deltaTime => Time.deltaTime * TimeScale;
    }
}

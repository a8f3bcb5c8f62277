using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Base of the tutorials placed in a level. Game calls UpdateTutorial each frame with its
    /// state, ResetTutorial on a restart and OnResume when the tutorial's hint is closed. game is
    /// found on first use, since derived classes have their own Awake.
    /// </summary>
    public abstract class TutorialInLevel : MonoBehaviour
    {
        protected Game cachedGame;

        protected Game game
        {
            get
            {
                if (cachedGame == null)
                    cachedGame = Utils.FindObjectWithTag<Game>(Config.GameTag);
                return cachedGame;
            }
        }

        public virtual void ResetTutorial()
        {
        }

        public virtual void UpdateTutorial(Game.GameState state)
        {
        }

        public virtual void OnResume()
        {
        }
    }
}

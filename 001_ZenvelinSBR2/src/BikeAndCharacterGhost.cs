using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Root of a replayed rider. The replay moves it (SetPose); BikeGhost fades by the distance to
    /// the player's bike in Game.
    /// </summary>
    public class BikeAndCharacterGhost : MonoBehaviour
    {
        public CharacterGhost CharacterGhost;
        public BikeGhost BikeGhost;

        protected Game game;

        public Game Game
        {
            get
            {
                if (game == null)
                    game = Utils.FindObjectInAllLoadedScenes<Game>(true);
                return game;
            }
            set => game = value;
        }

        public bool IsPlayerRacing => Game != null && Game.IsRacing;

        /// <summary>
        /// A replay carries the pose only (Game records no mechanics), so none is ever started.
        /// </summary>
        public bool IsAnyMechanicStarted(params Mechanic[] mechanics)
        {
            return false;
        }

        /// <summary>
        /// Places the ghost bike; turned mirrors it like the player's bike.
        /// </summary>
        public void SetPose(Vector3 position, float rotationZ, bool turned)
        {
            var t = BikeGhost.transform;
            t.position = position;
            t.rotation = Quaternion.Euler(0f, 0f, rotationZ);
            var s = t.localScale;
            s.x = Mathf.Abs(s.x) * (turned ? -1f : 1f);
            t.localScale = s;
        }
    }
}

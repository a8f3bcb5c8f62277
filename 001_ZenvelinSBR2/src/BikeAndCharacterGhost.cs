using System.Collections.Generic;
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Root of a replayed rider. The replay moves it (SetPose) and reports the recorded mechanics
    /// (EnableMechanic, StartMechanic/StopMechanic); BikeGhost reads them back and fades by the
    /// distance to the player's bike in Game.
    /// </summary>
    public class BikeAndCharacterGhost : MonoBehaviour
    {
        public CharacterGhost CharacterGhost;
        public BikeGhost BikeGhost;

        protected Game game;
        protected List<Mechanic> startedMechanics = new List<Mechanic>();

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

        public List<Mechanic> StartedMechanics => startedMechanics;

        public bool IsAnyMechanicStarted(params Mechanic[] mechanics)
        {
            foreach (var m in mechanics)
                if (startedMechanics.Contains(m))
                    return true;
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

        public void EnableMechanic(Mechanic mechanic)
        {
            BikeGhost.SetMechanicEnabled(this, mechanic, true);
        }

        public void StartMechanic(Mechanic mechanic)
        {
            startedMechanics.AddIfNotContained(mechanic);
            setActive(mechanic, true);
        }

        public void StopMechanic(Mechanic mechanic)
        {
            startedMechanics.Remove(mechanic);
            setActive(mechanic, false);
        }

        // Only enabled mechanics have a visual on the ghost (BikeBase refuses the rest).
        protected void setActive(Mechanic mechanic, bool active)
        {
            if (BikeGhost.GetEnabledMechanics().Contains(mechanic))
                BikeGhost.SetMechanicActive(this, mechanic, active);
        }

        public void SetIsHighlighted(bool highlighted)
        {
            BikeGhost.SetIsHighlighted(highlighted);
        }
    }
}

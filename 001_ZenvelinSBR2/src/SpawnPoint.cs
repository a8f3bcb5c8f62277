/*
 * Data-only component for a spawn location, holding the starting turn behaviour, mechanics to
 * preload, tutorial flags and dev auto-start info.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Zenvelin.SBR2
{
    public class SpawnPoint : MonoBehaviour
    {
        [Serializable]
        public enum TurnBehaviour { TurnRight, TurnLeft, Memorize };
        public TurnBehaviour StartTurnBehaviour;
        public List<Mechanic> MechanicsToPreload;

        public bool IgnoreTutorialClearSlots;
        public bool IgnoreTutorials;

        public DevAutoStartLevelInfo DevAutoStartLevelInfo;
    }

}

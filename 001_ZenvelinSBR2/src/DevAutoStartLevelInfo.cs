using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Set on a level's spawn point for development: with AutoStart, playing the level scene on its
    /// own starts this race directly.
    /// </summary>
    [Serializable]
    public class DevAutoStartLevelInfo
    {
        public bool AutoStart = false;
        public RaceType RaceType = RaceType.Race;
        public int Difficulty = 1;
        public int Region = 0;
        public int Level = 1;
    }
}

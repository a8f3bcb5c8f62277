using System;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A recorded run as the server stores it: the level it was made on (Label), what kind of
    /// result it holds (Type) and that result, which recordings are ranked by (GetValue).
    /// Sent as JSON through JsonUtility, Base64-encoded.
    /// </summary>
    [Serializable]
    public class Recording
    {
        /// <summary>
        /// Sent and stored as its number.
        /// </summary>
        public enum RecordingType
        {
            Time = 0,
            Score = 1
        }

        public string Label;
        public RecordingType Type;
        /// <summary>Race time in seconds (Time recordings).</summary>
        public float TimeInSec;
        /// <summary>Points (Score recordings).</summary>
        public int Score;

        /// <summary>
        /// The time in whole milliseconds, or the score.
        /// </summary>
        public int GetValue()
        {
            return Type == RecordingType.Time ? Mathf.RoundToInt(TimeInSec * 1000f) : Score;
        }
    }
}

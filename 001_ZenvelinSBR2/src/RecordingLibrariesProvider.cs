/*
 * Lazily creates one RecordingLibraries per provider asset instance.
 */
using System;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Hands out the single runtime RecordingLibraries.
    /// </summary>
    [CreateAssetMenu(fileName = "RecordingLibrariesProvider", menuName = "ScriptableObjects/RecordingLibrariesProvider", order = 1)]
    public class RecordingLibrariesProvider : ScriptableObject
    {
        /// <summary>
        /// Not saved with the asset; it is created on the first read of Libs and then reused.
        /// </summary>
        [NonSerialized]
        protected RecordingLibraries libs;

        public RecordingLibraries Libs
        {
            get { return libs ?? (libs = new RecordingLibraries()); }
        }
    }
}

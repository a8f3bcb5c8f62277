using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin
{
    /// <summary>
    /// Takes and restores the states of every IRewindable under a root (the root included), in
    /// hierarchy order. The hierarchy must be the same when restoring as when the states were
    /// taken, since states are matched by position in the list.
    /// </summary>
    public static class RewinderUtils
    {
        public static List<object> GetRewindStatesInChildren(Transform root, bool includeInactive)
        {
            var states = new List<object>();
            if (root == null)
                return states;
            foreach (var rewindable in root.GetComponentsInChildren<IRewindable>(includeInactive))
                states.Add(rewindable.RewindGetState());
            return states;
        }

        public static void SetRewindStatesInChildrenInOrder(Transform root, List<object> states, bool includeInactive)
        {
            if (root == null || states == null)
                return;
            var rewindables = root.GetComponentsInChildren<IRewindable>(includeInactive);
            for (int i = 0; i < rewindables.Length && i < states.Count; i++)
                rewindables[i].RewindSetState(states[i]);
        }
    }
}

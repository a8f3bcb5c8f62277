/*
 * Exposes the KeyEventCatcher asset assigned in the Inspector through a read-only property; other
 * components reach the catcher through this provider, and the getter returns null if none is
 * assigned.
 */
using UnityEngine;

namespace Zenvelin.InputSystem
{
    /// <summary>
    /// Provides access to the KeyEventCatcher asset.
    /// </summary>
    [CreateAssetMenu(fileName = "KeyEventCatcherProvider", menuName = "Input/KeyEventCatcherProvider", order = 2)]
    public class KeyEventCatcherProvider : ScriptableObject
    {
        [SerializeField]
        protected KeyEventCatcher KeyEventCatcherAsset;

        public KeyEventCatcher KeyEventCatcher
        {
            get
            {
                return KeyEventCatcherAsset;
            }
        }
    }
}

/*
 * Exposes the InputMatrix asset assigned in the Inspector through a read-only property whose
 * getter returns the serialized reference unchanged, null when none is set.
 */
using UnityEngine;

namespace Zenvelin.InputSystem
{
    /// <summary>
    /// Provides access to the InputMatrix asset.
    /// </summary>
    [CreateAssetMenu(fileName = "InputMatrixProvider", menuName = "Input/InputMatrixProvider", order = 2)]
    public class InputMatrixProvider : ScriptableObject
    {
        [SerializeField]
        protected InputMatrix InputMatrixAsset;

        public InputMatrix InputMatrix
        {
            get
            {
                return InputMatrixAsset;
            }
        }
    }
}

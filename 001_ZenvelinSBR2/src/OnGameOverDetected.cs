/*
 * Delegate receiving the Collider2D involved when game over is detected.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    public delegate void OnGameOverDetected(Collider2D other);
}

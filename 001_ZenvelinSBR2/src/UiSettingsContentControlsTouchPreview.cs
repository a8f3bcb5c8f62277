/*
 * Declares an empty MonoBehaviour with no fields, methods or callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenvelin.InputSystem;

namespace Zenvelin.SBR2
{
    public class UiSettingsContentControlsTouchPreview : MonoBehaviour
    {

    }
}

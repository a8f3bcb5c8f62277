/*
 * Time machine overlay that only reports its stack, GameOverlay, and adds nothing else to
 * UiBaseForMatrix.
 */
using DG.Tweening;
using Zenvelin.Helpers;
using Zenvelin.Helpers.Control;
using Zenvelin.Helpers.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

namespace Zenvelin.SBR2
{
    public class UiGameTimeMachine : Zenvelin.InputSystem.UiBaseForMatrix<UiStack>
    {
        public override UiStack GetUiStack()
        {
            return UiStack.GameOverlay;
        }
    }
}

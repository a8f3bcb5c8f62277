/*
 * Shows a loading overlay during a restart, with a bike image placed at a given world position on
 * screen. SetActiveAndInput stores the pose before calling the base method, because OnEnable reads
 * it to place, rotate and mirror BikeHolder.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class UiGameRestartLoadingOverlay : Zenvelin.InputSystem.UiBaseForMatrix<UiStack>
    {
        public RectTransform BikeHolder;

        protected Vector3 bikePos;
        protected float bikeRot;
        protected bool bikeTurn;

        public override UiStack GetUiStack()
        {
            return UiStack.GameOverlay;
        }

        public void SetActiveAndInput(bool active, Vector3 bikePosition, float bikeRotation, bool bikeTurned)
        {
            bikePos = bikePosition;
            bikeRot = bikeRotation;
            bikeTurn = bikeTurned;

            base.SetActiveAndInput(active);
        }

        private void OnEnable()
        {
            BikeHolder.anchoredPosition = Zenvelin.Helpers.Utils.WorldToRectSpace(bikePos, BikeHolder.parent as RectTransform, Camera.main, null);
            BikeHolder.SetLocalEulerAngleZ(bikeRot);
            // A turned bike is mirrored by setting the x scale to -1.
            BikeHolder.transform.localScale = new Vector3(bikeTurn ? -1 : 1, 1, 1);
        }
    }
}

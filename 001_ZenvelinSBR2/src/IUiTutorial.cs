using System;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public interface IUiTutorial
    {
        /// <summary>
        /// Returns the tutorial and step that are currently active, which IsTutorial compares
        /// against.
        /// </summary>
        SaveGame.Tutorial GetTutorial();
        int GetTutorialStep();

        /// <summary>
        /// Is true if the tutorial step is currently active and waiting to completed. For instance if 
        /// the step is Tutorial.StepGame_Pause then this should only return true while the tutorial window
        /// is shown and waiting input by the player.
        /// </summary>
        bool IsTutorial(SaveGame.Tutorial tutorial, int step);

        /// <summary>
        /// encapsulationTargets is optional. It gives the UI rects the tutorial should frame, and
        /// null means none.
        /// </summary>
        void Show(string text, Action<SaveGame.Tutorial> onComplete, RectTransform[] encapsulationTargets = null);
    }
}

/*
 * Overlay panel for the booster tutorial that shows which key to press and closes through
 * tutorial.OnResume. In tilt mode (boostOrTilt false) it closes when the key is pressed. In boost
 * mode it closes when the key is released, or, without enough fuel, also when confirm or back is
 * released. In both modes more than 0.3 s must have passed since SetActiveAndInputWithData reset
 * timeShown.
 */
using System;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    public class UiGameTutorialBoosterKeyboardBoost : UiBaseForMatrix<UiStack>
    {
        protected enum Action
        {
            Resume
        }

        public SaveGameProvider SaveGameProvider;
        public TextMeshProUGUI TextTf;
        public UiKey KeyToPress;


        protected TutorialBoosterInLevelKeyboard tutorial;

        protected KeyCode keyToPress;

        protected bool isAboveFuelLimit;
        protected float timeShown;
        protected bool boostOrTilt;
        protected bool resumed;

        public override UiStack GetUiStack()
        {
            return UiStack.GameOverlay;
        }

        public void SetActiveAndInputWithData(bool active, bool isAboveFuelLimit, KeyCode keyToPress, bool boostOrTilt)
        {
            // The key and mode are stored before SetActiveAndInput, so OnEnable shows the new key
            // if that call activates the object.
            this.keyToPress = keyToPress;
            this.boostOrTilt = boostOrTilt;
            SetActiveAndInput(active);
            this.isAboveFuelLimit = isAboveFuelLimit;
            // Overwrites the text set in OnEnable, switching to the no-fuel message when fuel is
            // too low.
            Localize.SetTextAndLocalizeFont(TextTf, UtilsGame.ReplaceKeysInText(Localize.Term(isAboveFuelLimit ? "TutorialBoostPressKey" : "TutorialBoostNoBoosterFuel"), keyToPress, true), Localize.Font.FontText);
            timeShown = 0;
        }

        protected void Awake()
        {
            tutorial = Utils.FindObjectInAllLoadedScenes<TutorialBoosterInLevelKeyboard>(true);
        }

        protected void Update()
        {
            timeShown += Time.deltaTime;
        }

        private void OnEnable()
        {
            resumed = false;
            Localize.SetTextAndLocalizeFont(TextTf, UtilsGame.ReplaceKeysInText(Localize.Term("TutorialBoostPressKey"), keyToPress, true), Localize.Font.FontText);

            KeyToPress.SetKey(keyToPress);
        }

        public override bool OnKeyDown(KeyCode key)
        {
            // Example: a key press 0.2 s after showing is ignored, while one at 0.35 s resumes.
            if (boostOrTilt == false && key == keyToPress &&
                timeShown > 0.3f)
            {
                return onAction(Action.Resume);
            }

            return false;
        }

        public override bool OnKeyUp(KeyCode key)
        {
            // resumed stops a second release from calling OnResume again. OnEnable clears it each
            // time the panel appears.
            if (resumed)
                return false;

            if (boostOrTilt)
            {
                if (key == keyToPress || (isAboveFuelLimit == false && (UtilsInput.ConfirmReleased() || UtilsInput.BackReleased())))
                {
                    if (timeShown > 0.3f)
                    {
                        return onAction(Action.Resume);
                    }
                }
            }

            return false;
        }

        protected bool onAction(Action action)
        {
            switch (action)
            {
                case Action.Resume:
                    // Set before OnResume, which hides this panel through
                    // SetActiveAndInput(false).
                    resumed = true;
                    tutorial.OnResume();
                    return true;
            }

            Debug.LogError("Unknown Action in " + name + "!");
            return false;
        }
    }
}

/*
 * Shows the overlay after a crash, where the player restarts from the beginning, from a
 * checkpoint, or opens the main menu. Awake finds the Game and records the buttons' transforms.
 * OnEnable resets the buttons to that record and plays an intro sequence, and both the sequence's
 * kill callback and OnDisable restore the record again. Clicks and the back key become an Action,
 * and onAction hides the overlay before forwarding the request to Game.
 */
using DG.Tweening;
using InGameDebugConsole;
using Zenvelin.Helpers;
using Zenvelin.Helpers.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace Zenvelin.SBR2
{
    public class UiGameCrashed : UiBaseWithLetterBoxes
    {
        protected Game game;
        protected enum Action
        {
            OpenMenu,
            StartFromBeginning,
            StartFromCheckpoint
        }

        public GameObject[] Buttons;
        protected Sequence showButtonsSequence;
        protected List<ITransformMemoryWithTarget> buttonTransformMemories;

        public override UiStack GetUiStack()
        {
            return UiStack.GameOverlay;
        }

        protected void Awake()
        {
            // Looked up once; every branch of onAction calls it.
            game = Utils.FindObjectInAllLoadedScenes<Game>();

            // Taken in Awake, before this class has tweened the buttons, so the record holds their
            // resting layout.
            buttonTransformMemories = TransformMemoryWithTarget.CreateFrom(Buttons);
        }

        public override void OnEnable()
        {
            // Starting from the recorded layout means each new sequence is built from the same
            // positions, whatever the previous run left behind.
            TransformMemoryWithTarget.Apply(buttonTransformMemories);

            showButtonsSequence = UtilsDoTween.CreateTweenUpWithDelay(Buttons, 
                -300, 0.3f, 0.7f, 0.05f);
           // Whenever the sequence is killed, the buttons snap back to the recorded layout.
           showButtonsSequence.onKill += ()=> TransformMemoryWithTarget.Apply(buttonTransformMemories);
            showButtonsSequence.PlayForward();

            base.OnEnable();
        }

        public override void OnDisable()
        {
            UtilsDoTween.KillIfActive(showButtonsSequence);
            TransformMemoryWithTarget.Apply(buttonTransformMemories);

            base.OnDisable();
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.BackPressed())
            {
                onAction(Action.OpenMenu);
                return true;
            }

            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            // Names are matched by substring in this order, so a name containing more than one key
            // goes to the first match. Unmatched targets return false.
            if (target.name.Contains("RestartFromBeginning"))
            {
                onAction(Action.StartFromBeginning);
                return true;
            }

            if (target.name.Contains("RestartFromCheckpoint"))
            {
                onAction(Action.StartFromCheckpoint);
                return true;
            }

            if (target.name.Contains("Menu"))
            {
                onAction(Action.OpenMenu);
                return true;
            }
            return false;
        }

        protected void onAction(Action action)
        {
            switch (action)
            {
                case Action.StartFromBeginning:
                    SetActiveAndInput(false);
                    game.RequestRestart(false);
                    break;
                case Action.StartFromCheckpoint:
                    SetActiveAndInput(false);
                    game.RequestRestart(true);
                    break;
                case Action.OpenMenu:
                    SetActiveAndInput(false);
                    game.RequestMenu(UiMainMenuTabBar.TabId.LastOpened, true, Game.GameState.Crashed, null);
                    break;
                default:
                    Debug.LogError("Unknown Action in UiGameRestartChoice!");
                    break;
            }
        }
    }
}

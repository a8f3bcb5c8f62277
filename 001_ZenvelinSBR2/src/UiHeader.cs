using DG.Tweening;
using Zenvelin.InputSystem;
using TMPro;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Menu header showing the player's level and resources from the save game: gems, coins and
    /// keys with the time until the next recharged key. The values are polled, so every change to
    /// the save game shows up; with animate the numbers count towards the new value.
    /// </summary>
    public class UiHeader : UiBaseForMatrix<UiStack>
    {
        /// <summary>
        /// NoResources keeps the header but hides the resources (before the first real region is
        /// unlocked). Hidden hides the whole header (while racing).
        /// </summary>
        public enum State { Default, NoResources, Hidden }

        /// <summary>
        /// A state with the flags it was set with, so a dialog can store it and restore it later.
        /// </summary>
        public struct StateAndFlags
        {
            public State State;
            public bool Animate;
            public bool Refresh;

            public StateAndFlags(State state, bool animate, bool refresh)
            {
                State = state;
                Animate = animate;
                Refresh = refresh;
            }
        }

        public SaveGameProvider SaveGameProvider;

        public GameObject ResourcesCtn;
        public TextMeshProUGUI PlayerLevelTf;
        public TextMeshProUGUI GemsTf;
        public TextMeshProUGUI CoinsTf;
        public TextMeshProUGUI KeysTf;
        public TextMeshProUGUI KeyTimerTf;
        public float CountAnimationInSec = 0.5f;
        public float KeyTimerIntervalInSec = 0.5f;

        protected StateAndFlags current = new StateAndFlags(State.Default, false, true);

        // Index 0 gems, 1 coins: the shown (maybe counting) value, the target and the count tween.
        protected static readonly Resource[] countedResources = { Resource.Gem, Resource.Coin };
        protected float[] shownValues = new float[2];
        protected int[] targetValues = { -1, -1 };
        protected Tween[] countTweens = new Tween[2];
        protected float keyTimerSec;

        public override UiStack GetUiStack()
        {
            return UiStack.Header;
        }

        public StateAndFlags GetState()
        {
            return current;
        }

        public void SetState(StateAndFlags stateAndFlags)
        {
            SetState(stateAndFlags.State, stateAndFlags.Animate, stateAndFlags.Refresh);
        }

        public void SetState(State state, bool animate, bool refresh)
        {
            current = new StateAndFlags(state, animate, refresh);

            if (state == State.Hidden)
            {
                SetActiveAndInput(false);
                return;
            }

            SetActiveAndInput(true);
            ResourcesCtn.SetActive(state == State.Default);
            if (refresh)
            {
                refreshValues(animate);
            }
        }

        public void OnEnable()
        {
            refreshValues(false);
        }

        public void OnDisable()
        {
            for (int i = 0; i < countTweens.Length; i++)
            {
                countTweens[i]?.Kill(true);
                countTweens[i] = null;
            }
        }

        public void Update()
        {
            refreshValues(current.Animate);
        }

        protected void refreshValues(bool animate)
        {
            var saveGame = SaveGameProvider.SaveGame;

            for (int i = 0; i < countedResources.Length; i++)
            {
                int value = saveGame.GetResource(countedResources[i]);
                if (value != targetValues[i])
                {
                    setCountedValue(i, value, animate && targetValues[i] >= 0);
                }
            }

            PlayerLevelTf.text = Config.GetPlayerLevelForXp(saveGame.GetResource(Resource.XP)).ToString();

            int keys = saveGame.GetResource(Resource.Key);
            KeysTf.text = UtilsGame.FormatNumber(keys) + "/" + Config.MaxRechargingKeys;

            // The timer text is rebuilt only a few times per second, since it is localized text.
            keyTimerSec -= Time.unscaledDeltaTime;
            if (keyTimerSec <= 0)
            {
                keyTimerSec = KeyTimerIntervalInSec;
                KeyTimerTf.text = keys < Config.MaxRechargingKeys ? Config.GetFormattedTimeUntilNextKey(SaveGameProvider) : "";
            }
        }

        protected void setCountedValue(int index, int value, bool animate)
        {
            targetValues[index] = value;
            countTweens[index]?.Kill();
            countTweens[index] = null;

            var tf = index == 0 ? GemsTf : CoinsTf;
            if (animate)
            {
                countTweens[index] = DOTween.To(() => shownValues[index],
                                                 (v) => { shownValues[index] = v; tf.text = UtilsGame.FormatNumber(Mathf.RoundToInt(v)); },
                                                 value, CountAnimationInSec)
                                            .SetUpdate(true)
                                            .OnComplete(() => countTweens[index] = null);
            }
            else
            {
                shownValues[index] = value;
                tf.text = UtilsGame.FormatNumber(value);
            }
        }
    }
}

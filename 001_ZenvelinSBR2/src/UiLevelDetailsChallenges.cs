/*
 * Shows a level's challenge list in the level details panel. UiLevelChallengeEntry renders one
 * challenge: localized text (Balls2 and Balls3 pass the challenge value formatted as a time), a
 * checkbox, a matching decoration and an optional check-mark animation. UiLevelDetailsChallenges
 * takes the challenges from Config.GetChallenges and fills the child entries already in the
 * hierarchy. It flags the challenge just completed in the last race result and updates the title,
 * completed count and medal. Clicks on an entry invoke the stored onStartChallenge with that
 * entry's config and the level config, both of which are set by SetData.
 */
using Zenvelin.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    public class UiLevelChallengeEntry : MonoBehaviour
    {
        /// <summary>
        /// Each pairing's GameObject is active only while its type matches this entry's challenge,
        /// so several pairings of the same type all show together.
        /// </summary>
        public List<UiGameChallengesEnd.ChallengeTypeToGameObject> ChallengeDeco;
        public Button Button;
        public Image BgButtonImage;
        public UiCheckbox Checkbox;
        public TextMeshProUGUI Text;
        [NonSerialized]
        public ChallengeConfig ChallengConfig;

        public Animation CheckMarkAnimation;

        public void SetData(bool completed, ChallengeConfig challengeConfig, bool completedJustNow, bool interactable)
        {
            // Kept so that OnPointerClick can pass the clicked entry's config on.
            this.ChallengConfig = challengeConfig;

            setTextForChallenge(Text, challengeConfig);
            Checkbox.Checked = completed;
            Button.interactable = interactable;

            if (completedJustNow)
                CheckMarkAnimation.Play();
        }

        /// <summary>
        /// Balls1 takes no argument, and Balls2 and Balls3 receive challengeConfig.Value formatted
        /// through UtilsGame.FormatTime. Any other type shows a plain text containing the type
        /// name.
        /// </summary>
        protected void setTextForChallenge(TextMeshProUGUI tf, ChallengeConfig challengeConfig)
        {
            ChallengeType challengeType = challengeConfig.ChallengeType;
            switch (challengeType)
            {
                case ChallengeType.Balls1:
                    tf.SetTermAndLocalizeFont("ChallengeBalls1", Localize.Font.FontText);
                    break;
                case ChallengeType.Balls2:
                    tf.SetTermAndLocalizeFont("ChallengeBalls2", Localize.Font.FontText, Localize.Preset.Default, UtilsGame.FormatTime(challengeConfig.Value));
                    break;
                case ChallengeType.Balls3:
                    tf.SetTermAndLocalizeFont("ChallengeBalls3", Localize.Font.FontText, Localize.Preset.Default, UtilsGame.FormatTime(challengeConfig.Value));
                    break;
                default:
                    tf.SetTextAndLocalizeFont("Unkown challenge: " + challengeConfig.ChallengeType, Localize.Font.FontText);
                    break;
            }

            // Runs for every type, unknown ones included, so only decorations paired with this
            // exact type stay active.
            foreach (var c in ChallengeDeco)
            {
                c.GameObject.SetActive(c.ChallengeType == challengeConfig.ChallengeType);
            }
        }
    }

    public class UiLevelDetailsChallenges : MonoBehaviour, Zenvelin.InputSystem.IUiEventReceiver
    {
        public RuntimeDataProvider RuntimeDataProvider;

        public TextMeshProUGUI TitleTf;
        public TextMeshProUGUI CompletedChallengesTf;
        public ContentSizeFitterForChildren ContentSizeFitter;
        public Image MedalImg;

        protected System.Action<ChallengeConfig, LevelConfig> onStartChallenge;

        protected LevelConfig levelConfig;
        protected LevelData levelData;

        protected List<UiLevelChallengeEntry> challengeEntries;
        protected List<ChallengeConfig> challengeConfigs;

        public void SetData(System.Action<ChallengeConfig, LevelConfig> onStartChallenge, LevelConfig levelConfig, LevelData levelData)
        {
            this.onStartChallenge = onStartChallenge;
            this.levelConfig = levelConfig;
            this.levelData = levelData;

            updateVisuals(levelConfig, levelData);
        }

        /// <summary>
        /// Entries come from the existing children, not from spawning. With 3 configs and 5
        /// entries, entries 3 and 4 are hidden. With 4 configs and 2 entries, only two are shown,
        /// yet the count text still reports 4 as the total.
        /// </summary>
        public void updateVisuals(LevelConfig levelConfig, LevelData levelData)
        {
            challengeConfigs = Config.GetChallenges(levelConfig);

            bool hasNewMedal = false;
            var entries = GetComponentsInChildren<UiLevelChallengeEntry>(includeInactive: true);
            for (int i = 0; i < entries.Length; i++)
            {
                if (i < challengeConfigs.Count)
                {
                    // The null check on CompletedNewChallenge comes before any field access, and
                    // short-circuiting skips the field reads when it is null. A match needs type,
                    // difficulty, region and level to agree.
                    bool newlyCompleted = RuntimeDataProvider.Data.NeedsToShowChallengeCompletedInLevelDetails
                                          && RuntimeDataProvider.Data.RaceResult.CompletedNewChallenge != null
                                          // Yeah yeah I know this is a very ugly way of checking for a particular challenge.
                                          && RuntimeDataProvider.Data.RaceResult.CompletedNewChallenge.ChallengeType == challengeConfigs[i].ChallengeType
                                          && RuntimeDataProvider.Data.RaceResult.CompletedNewChallenge.Difficulty == challengeConfigs[i].Difficulty
                                          && RuntimeDataProvider.Data.RaceResult.CompletedNewChallenge.Region == challengeConfigs[i].Region
                                          && RuntimeDataProvider.Data.RaceResult.CompletedNewChallenge.Level == challengeConfigs[i].Level;

                    if (newlyCompleted)
                    {
                        hasNewMedal = true;
                    }

                    entries[i].gameObject.SetActive(true);

                    // The completed state is checked by challenge type only. completedJustNow
                    // repeats the flag check already inside newlyCompleted, so it equals
                    // newlyCompleted.
                    entries[i].SetData(levelData.HasCompletetedChallenge(challengeConfigs[i].ChallengeType),
                                       challengeConfigs[i],
                                       completedJustNow: RuntimeDataProvider.Data.NeedsToShowChallengeCompletedInLevelDetails && newlyCompleted,
                                       interactable: levelData.Unlocked);
                }
                else
                {
                    // Surplus entries are hidden. A later call that needs them activates them again.
                    entries[i].gameObject.SetActive(false);
                }
            }

            TitleTf.SetTermAndLocalizeFont("ChallengesDetails", Localize.Font.FontTextBold);
            // The arguments are the number of completed challenges, then the total number of
            // configs.
            CompletedChallengesTf.SetTermAndLocalizeFont("CompletedChallenges", Localize.Font.FontText, Localize.Preset.Default, levelData.NumOfCompletedChallenges().ToString(), challengeConfigs.Count.ToString());

            MedalImg.gameObject.SetActive(levelData.HasCompletetedAllChallenges());

            // Set when any shown entry was newly completed; here its only effect is a log message.
            if(hasNewMedal)
            {
                Debug.Log("TODO: show MEDAL UNLOCKED effect.");
            }
        }

        /// <summary>
        /// Refreshes the layout each time the panel becomes visible.
        /// </summary>
        public void OnEnable()
        {
            ContentSizeFitter.Refresh();
        }

        /// <summary>
        /// Only a target under this panel that itself carries UiLevelChallengeEntry counts, because
        /// GetComponent does not search parents. The null-conditional call means a click before
        /// SetData starts nothing.
        /// </summary>
        public bool OnPointerClick(GameObject target)
        {
            bool found = false;
            if (target.transform.IsChildOf(transform))
            {
                var entry = target.GetComponent<UiLevelChallengeEntry>();
                if (entry != null)
                {
                    onStartChallenge?.Invoke(entry.ChallengConfig, levelConfig);
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// The remaining pointer and touch events always return false; only clicks are acted on.
        /// </summary>
        public bool OnPointerDown(GameObject target)
        {
            return false;
        }

        public bool OnPointerUp(GameObject target)
        {
            return false;
        }

        public bool OnTouchStart(GameObject target)
        {
            return false;
        }

        public bool OnTouchEnd(GameObject target)
        {
            return false;
        }
    }
}

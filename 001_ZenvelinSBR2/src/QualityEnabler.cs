/*
 * Turns groups of GameObjects on or off according to the quality level. Awake applies Unity's
 * current quality level, and ChangeQualityLevel, also called through QualityChanger, reapplies all
 * actions.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    [System.Serializable]
    [RequireComponent(typeof(QualityChanger))]
    public class QualityEnabler : MonoBehaviour, IQualityChanger
    {
        [System.Serializable]
        public class QualityEnableAction
        {
            public int QualityLevel;
            /// <summary>
            /// Chooses when targets are turned off if the level does not equal the action's
            /// QualityLevel.
            /// </summary>
            public enum DisableCond { LevelIsUnequal, LevelIsLower, LevelIsHigher }
            public DisableCond DisableIf = DisableCond.LevelIsLower;
            public GameObject[] Targets;
        }

        public int QualityLevel = 2;
        public QualityEnableAction[] Actions;

        void Awake()
        {
            QualityLevel = UnityEngine.QualitySettings.GetQualityLevel();
            ChangeQualityLevel(QualityLevel);
        }

        /// <summary>
        /// An exact match enables an action's targets. Otherwise they are disabled only when
        /// DisableIf holds, and left untouched if it does not. For example, an action at level 3
        /// with LevelIsLower leaves its targets alone at level 4 and disables them at level 2. Null
        /// targets are skipped.
        /// </summary>
        public void ChangeQualityLevel(int newQualityLevel)
        {
            QualityLevel = newQualityLevel;
            foreach (var action in Actions)
            {
                if (action.QualityLevel == QualityLevel)
                {
                    foreach (var item in action.Targets)
                    {
                        if (item != null && !item.activeSelf)
                            item.SetActive(true);
                    }
                }
                else if (
                    action.DisableIf == QualityEnableAction.DisableCond.LevelIsUnequal && QualityLevel != action.QualityLevel ||
                    action.DisableIf == QualityEnableAction.DisableCond.LevelIsLower && QualityLevel < action.QualityLevel ||
                    action.DisableIf == QualityEnableAction.DisableCond.LevelIsHigher && QualityLevel > action.QualityLevel
                    )
                {
                    foreach (var item in action.Targets)
                    {
                        if (item != null && item.activeSelf)
                            item.SetActive(false);
                    }
                }
            }
        }
    }
}

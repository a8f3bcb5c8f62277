using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenvelin.Helpers.Control;

namespace Zenvelin.Helpers.SelectionHelper
{
    /// <summary>
    /// Keeps the EventSystem selection valid for keyboard/gamepad navigation: UIs request a
    /// selection with a priority, and (if FixInvalidSelection is on) a selection that became
    /// invalid (none, inactive or not interactable) is replaced every FixInvalidIntervalInSec
    /// by the requested object. Also tracks the enabled UiSelectionHelpers to tell which UI has
    /// the focus.
    /// </summary>
    public class UiSelectionHelperRoot : MonoBehaviour
    {
        protected static UiSelectionHelperRoot instance;
        /// <summary>The root in the loaded scenes; created on first use if there is none.</summary>
        public static UiSelectionHelperRoot Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<UiSelectionHelperRoot>(true);
                    if (instance == null)
                    {
                        var go = new GameObject(nameof(UiSelectionHelperRoot));
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<UiSelectionHelperRoot>();
                    }
                }
                return instance;
            }
        }

        public bool FixInvalidSelection;
        public float FixInvalidIntervalInSec = 0.33f;

        [SerializeField] protected GameObject requestedSelection;
        [SerializeField] protected int requestedPriority;
        protected float nextFixTime;
        protected List<UiSelectionHelper> helpers = new List<UiSelectionHelper>();

        /// <summary>
        /// Selects target now unless a valid earlier request has a higher priority. The request is
        /// remembered and restored when the selection becomes invalid.
        /// </summary>
        public void RequestSelection(GameObject target, int priority)
        {
            if (target == null)
                return;
            if (IsValid(requestedSelection) && requestedSelection != target && requestedPriority > priority)
                return;

            requestedSelection = target;
            requestedPriority = priority;
            var eventSystem = EventSystem.current;
            if (eventSystem != null && IsValid(target))
                eventSystem.SetSelectedGameObject(target);
        }

        public static bool IsValid(GameObject go)
        {
            if (go == null || !go.activeInHierarchy)
                return false;
            var selectable = go.GetComponent<Selectable>();
            return selectable == null || selectable.IsInteractable();
        }

        public void Register(UiSelectionHelper helper)
        {
            helpers.Remove(helper);
            helpers.Add(helper);
        }

        /// <summary>Unregisters without creating a root (a helper may be disabled while the scene is torn down).</summary>
        public static void Unregister(UiSelectionHelper helper)
        {
            if (instance != null)
                instance.helpers.Remove(helper);
        }

        /// <summary>
        /// With a gamepad: the innermost helper that contains the current selection (null if the
        /// selection lies outside all helpers, e.g. in a dialog). Otherwise, or with nothing
        /// selected, the most recently enabled active helper.
        /// </summary>
        public UiSelectionHelper GetFocusedHelper()
        {
            helpers.RemoveAll(h => h == null);
            var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (ControlDetector.Instance.Mode == ControlMode.Gamepad && selected != null && selected.activeInHierarchy)
            {
                // The innermost helper containing the selection wins.
                UiSelectionHelper best = null;
                foreach (var h in helpers)
                    if (h.isActiveAndEnabled && selected.transform.IsChildOf(h.transform) && (best == null || h.transform.IsChildOf(best.transform)))
                        best = h;
                return best;
            }
            for (int i = helpers.Count - 1; i >= 0; i--)
                if (helpers[i].isActiveAndEnabled)
                    return helpers[i];
            return null;
        }

        protected void Awake()
        {
            if (instance == null)
                instance = this;
        }

        protected void Update()
        {
            if (!FixInvalidSelection || Time.unscaledTime < nextFixTime)
                return;
            nextFixTime = Time.unscaledTime + FixInvalidIntervalInSec;

            var eventSystem = EventSystem.current;
            if (eventSystem == null || IsValid(eventSystem.currentSelectedGameObject))
                return;

            if (IsValid(requestedSelection))
                eventSystem.SetSelectedGameObject(requestedSelection);
        }
    }
}

using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>A checkbox display: shows CheckedObject or UncheckedObject; the owning UI toggles Checked.</summary>
    public class UiCheckbox : MonoBehaviour
    {
        public GameObject CheckedObject;
        public GameObject UncheckedObject;

        [SerializeField] protected bool isChecked;

        public bool Checked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                apply();
            }
        }

        protected void OnEnable()
        {
            // A value changed in the inspector goes through no setter, so it shows only when the
            // object is enabled.
            apply();
        }

        protected void apply()
        {
            // Either object may be unassigned, and only the assigned ones are switched.
            if (CheckedObject != null)
                CheckedObject.SetActive(isChecked);
            if (UncheckedObject != null)
                UncheckedObject.SetActive(!isChecked);
        }
    }
}

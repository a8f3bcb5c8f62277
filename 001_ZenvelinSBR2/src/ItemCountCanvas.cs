/*
 * Shows one copy of IconTemplate for each possible charge and colors the first count of them
 * FullColor, the rest EmptyColor. setMax adds or removes copies until there are max of them, then
 * re-applies the stored count so new icons are colored too. setLowered moves Container down by
 * LoweredOffset from the position it had when first asked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A row of icons for an item with charges (rockets, teleports): one icon per possible charge,
    /// full ones bright and used ones dim.
    /// </summary>
    public class ItemCountCanvas : MonoBehaviour
    {
        public RectTransform Container;
        /// <summary>The icon that is copied once per charge.</summary>
        public Image IconTemplate;
        public Color FullColor = Color.white;
        public Color EmptyColor = new Color(1f, 1f, 1f, 0.25f);
        public float LoweredOffset = -120f;

        protected List<Image> icons = new List<Image>();
        protected int count;
        protected Vector2 defaultAnchoredPosition;
        protected bool positionKnown;

        public void SetActive(bool active)
        {
            if (gameObject.activeSelf != active)
                gameObject.SetActive(active);
        }

        protected void setMax(int max)
        {
            // The template stays hidden; copies made from it start inactive, so each copy is
            // switched on after creation.
            IconTemplate.gameObject.SetActive(false);
            while (icons.Count < max)
            {
                var icon = Instantiate(IconTemplate.gameObject, IconTemplate.transform.parent).GetComponent<Image>();
                icon.gameObject.SetActive(true);
                icons.Add(icon);
            }
            while (icons.Count > max)
            {
                // Removing from the end keeps the remaining icons in order, so icon i still stands
                // for charge i.
                Destroy(icons[icons.Count - 1].gameObject);
                icons.RemoveAt(icons.Count - 1);
            }
            // Example: with count 2, going from 3 to 5 icons colors the new icons 3 and 4
            // EmptyColor.
            setCount(count);
        }

        protected void setCount(int count)
        {
            this.count = count;
            // With count 2 and 4 icons, icons 0 and 1 are full and 2 and 3 are dim.
            for (int i = 0; i < icons.Count; i++)
                icons[i].color = i < count ? FullColor : EmptyColor;
        }

        protected void setLowered(bool lowered)
        {
            // The start position is stored only once, so repeated calls do not add up the offset:
            // y 50 becomes -70 when lowered and 50 again when raised.
            if (!positionKnown)
            {
                defaultAnchoredPosition = Container.anchoredPosition;
                positionKnown = true;
            }
            Container.anchoredPosition = defaultAnchoredPosition + (lowered ? new Vector2(0f, LoweredOffset) : Vector2.zero);
        }
    }
}

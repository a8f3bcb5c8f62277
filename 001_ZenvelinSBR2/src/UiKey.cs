/*
 * Turns a Unity KeyCode into an on-screen key cap by switching which child objects are shown and
 * what text they display. SetKey is the only entry point: it stores the key, sets each arrow and
 * wide-icon object to match that key, and hides both text labels. A chain of branches then turns
 * at most one label back on and fills its text. Keys with their own icon need nothing more,
 * KeyCode.None leaves everything hidden, and any other key falls back to its enum name in upper
 * case. All the referenced objects and text components must be assigned before SetKey runs,
 * because each is used without a null check.
 */
using Zenvelin.Rewind;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class UiKey : MonoBehaviour
    {
        /// <summary>
        /// Serialized, so a key can be set in the Inspector, but no shown code updates the visuals
        /// from it until SetKey is called.
        /// </summary>
        [SerializeField] protected KeyCode key;

        /// <summary>
        /// The currently represented key.
        /// </summary>
        public KeyCode Key
        {
            get
            {
                return key;
            }
        }

        /// <summary>
        /// Direction icons; SetKey activates at most one of these, and only for the matching arrow
        /// key.
        /// </summary>
        public GameObject ArrowLeft;
        public GameObject ArrowRight;
        public GameObject ArrowUp;
        public GameObject ArrowDown;

        /// <summary>
        /// The narrow label, used for single characters, digits, symbols, Esc and short fallback
        /// names; KeyWideText is the wider label for longer names.
        /// </summary>
        public GameObject KeyText;
        public TMPro.TextMeshProUGUI KeyTextTf;
        public GameObject KeyWideText;
        public TMPro.TextMeshProUGUI KeyWideTextTf;
        /// <summary>
        /// Objects with a fixed wide icon. Cmd is the only one with its own text component, and
        /// that text is written only for the Command keys.
        /// </summary>
        public GameObject KeyWideBackSpace;
        public GameObject KeyWideCmd;
        public TMPro.TextMeshProUGUI KeyWideCmdTf;
        public GameObject KeyWideShift;
        public GameObject KeyWideSpace;

        /// <summary>
        /// Icons are switched first, outside the branch chain, so each branch only has to deal with
        /// labels. Calling it again with another key fully replaces the previous look.
        /// </summary>
        public void SetKey(KeyCode key)
        {
            this.key = key;

            // Each call both shows and hides, so an arrow left active by an earlier key is
            // switched off here.
            ArrowLeft.SetActive(key == KeyCode.LeftArrow);
            ArrowRight.SetActive(key == KeyCode.RightArrow);
            ArrowUp.SetActive(key == KeyCode.UpArrow);
            ArrowDown.SetActive(key == KeyCode.DownArrow);

            // Both labels are hidden before the branches so that at most one is shown afterwards.
            // Without this, a label from the previous key would stay visible next to the new icon.
            KeyText.SetActive(false);

            KeyWideText.SetActive(false);
            // These checks already show the icon for Backspace, Space and both Shift keys, which
            // is why their branches further down are empty.
            KeyWideBackSpace.SetActive(key == KeyCode.Backspace);
            KeyWideCmd.SetActive(key == KeyCode.RightCommand || key == KeyCode.LeftCommand);
            KeyWideShift.SetActive(key == KeyCode.LeftShift || key == KeyCode.RightShift);
            KeyWideSpace.SetActive(key == KeyCode.Space);

            // mac
            if (key == KeyCode.LeftCommand || key == KeyCode.RightCommand)
            {
                // The Cmd object was activated a few lines up, so only its text is set; neither
                // generic label is shown.
                KeyWideCmdTf.text = "Cmd";
            }
            // windows / linux
            else if (key == KeyCode.LeftControl || key == KeyCode.RightControl)
            {
                KeyWideText.SetActive(true);
                KeyWideTextTf.text = "Ctrl";
            }
            // windows / linux
            else if (key == KeyCode.LeftAlt || key == KeyCode.RightAlt)
            {
                KeyWideText.SetActive(true);
                KeyWideTextTf.text = "Alt";
            }
            // general keys
            else if (key == KeyCode.Return)
            {
                KeyWideText.SetActive(true);
                KeyWideTextTf.text = "Enter";
            }
            else if (key == KeyCode.Alpha0 || key == KeyCode.Alpha1 || key == KeyCode.Alpha2 || key == KeyCode.Alpha3 || key == KeyCode.Alpha4 || key == KeyCode.Alpha5 || key == KeyCode.Alpha6 || key == KeyCode.Alpha7 || key == KeyCode.Alpha8 || key == KeyCode.Alpha9)
            {
                // Every digit key uses the narrow label; exactly one of the checks below matches
                // and writes the digit, e.g. Alpha7 gives "7".
                KeyText.SetActive(true);
                if (key == KeyCode.Alpha0)
                    KeyTextTf.text = "0";
                if (key == KeyCode.Alpha1)
                    KeyTextTf.text = "1";
                if (key == KeyCode.Alpha2)
                    KeyTextTf.text = "2";
                if (key == KeyCode.Alpha3)
                    KeyTextTf.text = "3";
                if (key == KeyCode.Alpha4)
                    KeyTextTf.text = "4";
                if (key == KeyCode.Alpha5)
                    KeyTextTf.text = "5";
                if (key == KeyCode.Alpha6)
                    KeyTextTf.text = "6";
                if (key == KeyCode.Alpha7)
                    KeyTextTf.text = "7";
                if (key == KeyCode.Alpha8)
                    KeyTextTf.text = "8";
                if (key == KeyCode.Alpha9)
                    KeyTextTf.text = "9";
            }
            else if (key == KeyCode.Hash)
            {
                KeyText.SetActive(true);
                KeyTextTf.text = "#";
            }
            else if (key == KeyCode.Plus)
            {
                KeyText.SetActive(true);
                KeyTextTf.text = "+";
            }
            else if (key == KeyCode.Minus)
            {
                KeyText.SetActive(true);
                KeyTextTf.text = "-";
            }
            else if (key == KeyCode.Period)
            {
                KeyText.SetActive(true);
                KeyTextTf.text = ".";
            }
            else if (key == KeyCode.Comma)
            {
                KeyText.SetActive(true);
                KeyTextTf.text = ",";
            }
            else if (key == KeyCode.At)
            {
                KeyText.SetActive(true);
                KeyTextTf.text = "@";
            }
            else if (key == KeyCode.Escape)
            {
                KeyText.SetActive(true);
                KeyTextTf.text = "Esc";
            }
            else if (key == KeyCode.Tab)
            {
                KeyWideText.SetActive(true);
                KeyWideTextTf.text = "Tab";
            }
            else if (key == KeyCode.LeftWindows)
            {
                KeyWideText.SetActive(true);
                KeyWideTextTf.text = "Win";
            }
            else if (key == KeyCode.JoystickButton0 || key == KeyCode.JoystickButton1 || key == KeyCode.JoystickButton2 || key == KeyCode.JoystickButton3 || key == KeyCode.JoystickButton4 || key == KeyCode.JoystickButton5 || key == KeyCode.JoystickButton6 || key == KeyCode.JoystickButton7 || key == KeyCode.JoystickButton8 || key == KeyCode.JoystickButton9 || key == KeyCode.JoystickButton10 || key == KeyCode.JoystickButton11 || key == KeyCode.JoystickButton12 || key == KeyCode.JoystickButton13 || key == KeyCode.JoystickButton14 || key == KeyCode.JoystickButton15 || key == KeyCode.JoystickButton16 || key == KeyCode.JoystickButton17 || key == KeyCode.JoystickButton18 || key == KeyCode.JoystickButton19)
            {
                // The text is written before the label is activated; for JoystickButton12 the wide
                // label ends up showing "Joy12".
                if (key == KeyCode.JoystickButton0)
                    KeyWideTextTf.text = "Joy0";
                if (key == KeyCode.JoystickButton1)
                    KeyWideTextTf.text = "Joy1";
                if (key == KeyCode.JoystickButton2)
                    KeyWideTextTf.text = "Joy2";
                if (key == KeyCode.JoystickButton3)
                    KeyWideTextTf.text = "Joy3";
                if (key == KeyCode.JoystickButton4)
                    KeyWideTextTf.text = "Joy4";
                if (key == KeyCode.JoystickButton5)
                    KeyWideTextTf.text = "Joy5";
                if (key == KeyCode.JoystickButton6)
                    KeyWideTextTf.text = "Joy6";
                if (key == KeyCode.JoystickButton7)
                    KeyWideTextTf.text = "Joy7";
                if (key == KeyCode.JoystickButton8)
                    KeyWideTextTf.text = "Joy8";
                if (key == KeyCode.JoystickButton9)
                    KeyWideTextTf.text = "Joy9";
                if (key == KeyCode.JoystickButton10)
                    KeyWideTextTf.text = "Joy10";
                if (key == KeyCode.JoystickButton11)
                    KeyWideTextTf.text = "Joy11";
                if (key == KeyCode.JoystickButton12)
                    KeyWideTextTf.text = "Joy12";
                if (key == KeyCode.JoystickButton13)
                    KeyWideTextTf.text = "Joy13";
                if (key == KeyCode.JoystickButton14)
                    KeyWideTextTf.text = "Joy14";
                if (key == KeyCode.JoystickButton15)
                    KeyWideTextTf.text = "Joy15";
                if (key == KeyCode.JoystickButton16)
                    KeyWideTextTf.text = "Joy16";
                if (key == KeyCode.JoystickButton17)
                    KeyWideTextTf.text = "Joy17";
                if (key == KeyCode.JoystickButton18)
                    KeyWideTextTf.text = "Joy18";
                if (key == KeyCode.JoystickButton19)
                    KeyWideTextTf.text = "Joy19";
                // The joystick names are four or more characters long, so they use the wide label.
                KeyWideText.SetActive(true);
            }
            else if (key == KeyCode.None)
            {
                // Show nothing
            }
            else if (key == KeyCode.Backspace)
            {
                // Uses a custom icon
            }
            else if (key == KeyCode.Space)
            {
                // Uses a custom icon
            }
            else if (key == KeyCode.UpArrow || key == KeyCode.DownArrow || key == KeyCode.LeftArrow || key == KeyCode.RightArrow)
            {
                // Uses a custom icon
            }
            else if (key == KeyCode.LeftShift)
            {
                // Uses a custom icon
            }
            else if (key == KeyCode.RightShift)
            {
                // Uses a custom icon
            }
            else
            {
                // any regular key
                var keyString = key.ToString();
                // The width is chosen by the length of the enum name: KeyCode.A gives "A" and
                // KeyCode.F10 gives "F10" in the narrow label, while KeyCode.Delete is six
                // characters and shows "DELETE" in the wide label.
                if (keyString.Length < 4)
                {
                    KeyText.SetActive(true);
                    KeyTextTf.text = keyString.ToUpper();
                }
                else
                {
                    // Long names are shown in full in upper case; nothing here shortens them.
                    KeyWideText.SetActive(true);
                    KeyWideTextTf.text = keyString.ToUpper();
                }
            }
        }

    }
}

using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// Back and confirm input over keyboard and gamepad: back is Escape (also Android's back
    /// button) or gamepad B, confirm is Return/Enter or gamepad A.
    /// </summary>
    public static class UtilsInput
    {
        static readonly KeyCode[] backKeys = { KeyCode.Escape, KeyCode.JoystickButton1 };
        static readonly KeyCode[] confirmKeys = { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.JoystickButton0 };

        public static bool BackPressed() => anyDown(backKeys);
        public static bool BackReleased() => anyUp(backKeys);
        public static bool ConfirmPressed() => anyDown(confirmKeys);
        public static bool ConfirmReleased() => anyUp(confirmKeys);

        static bool anyDown(KeyCode[] keys)
        {
            foreach (var key in keys)
                if (Input.GetKeyDown(key))
                    return true;
            return false;
        }

        static bool anyUp(KeyCode[] keys)
        {
            foreach (var key in keys)
                if (Input.GetKeyUp(key))
                    return true;
            return false;
        }
    }
}

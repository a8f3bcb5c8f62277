namespace Zenvelin.SBR2
{
    // Used in control setup selection, debug slot content and in input setup saving.
    public enum GameControlScheme
    {
        /// <summary>
        /// Values are grouped in blocks, touch from 1, keyboard from 20 and controller from 40. The
        /// comment above says these values are saved, so keep them stable.
        /// </summary>
        TouchCustom = 1,
        TouchRightHand = 2,
        TouchLeftHand = 3,
        KeyboardCustom = 20,
        KeyboardDefault = 21,
        ControllerCustom = 40,
        ControllerDefault = 41
    }
}

namespace Zenvelin.Helpers.Control
{
    /// <summary>How the player is currently controlling the game.</summary>
    public enum ControlMode
    {
        Touch = 0,
        KeyboardAndMouse = 1,
        Gamepad = 2,
        /// <summary>Same as Gamepad.</summary>
        Controller = Gamepad
    }
}

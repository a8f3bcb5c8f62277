namespace Zenvelin.Helpers.Control
{
    /// <summary>Input hardware that is available on the device.</summary>
    public enum ControlHardware
    {
        Mobile_TouchScreen,
        Desktop_Keyboard,
        Desktop_Mouse,
        Gamepad
    }
}

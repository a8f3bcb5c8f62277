/*
 * Three control scheme families, touch, keyboard and controller, numbered from zero.
 */
namespace Zenvelin.SBR2
{
    public enum GameControlSchemeType
    {
        Touch,
        Keyboard,
        Controller
    }
}

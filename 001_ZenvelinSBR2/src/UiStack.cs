/*
 * Fifteen UI stack names with implicit values zero to fourteen, Tooltip first and the three debug
 * button stacks last.
 */
namespace Zenvelin.SBR2
{
    public enum UiStack
    {
        Tooltip,
        Modal,
        Header,
        Footer,
        MenuOverlay,
        GameOverlay,
        TabContent,
        TabBar,
        GameControls,
        GameMenu,
        Loading,
        Debug,
        DebugButtons0,
        DebugButtons1,
        DebugButtons2
    }
}

namespace Zenvelin.UIHelpers
{
    /// <summary>Placeholder: the game imports Zenvelin.UIHelpers but uses none of its types.</summary>
    internal static class UIHelpersNamespace
    {
    }
}

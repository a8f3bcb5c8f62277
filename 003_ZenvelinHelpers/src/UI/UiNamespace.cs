namespace Zenvelin.Helpers.UI
{
    /// <summary>Placeholder: the game imports Zenvelin.Helpers.UI but uses none of its types.</summary>
    internal static class UiNamespace
    {
    }
}

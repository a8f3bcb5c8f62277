namespace Zenvelin.Helpers.StringConstants
{
    /// <summary>Placeholder: the game aliases Zenvelin.Helpers.StringConstants but reads nothing from it.</summary>
    internal static class StringConstantsNamespace
    {
    }
}

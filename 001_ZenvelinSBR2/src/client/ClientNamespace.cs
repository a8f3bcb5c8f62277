namespace Zenvelin.SBR2.client
{
    /// <summary>
    /// Placeholder: some dialogs import this namespace but use nothing from it yet.
    /// </summary>
    internal static class ClientNamespace
    {
    }
}

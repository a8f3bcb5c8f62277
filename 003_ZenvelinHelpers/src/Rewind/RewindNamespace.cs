namespace Zenvelin.Rewind
{
    /// <summary>
    /// Some game files import Zenvelin.Rewind but use nothing from it; this keeps the namespace in
    /// the assembly. The rewind types are in namespace Zenvelin, where level objects without that
    /// import see them.
    /// </summary>
    internal static class RewindNamespace
    {
    }
}

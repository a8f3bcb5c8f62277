namespace Zenvelin.Helpers.Tweening
{
    /// <summary>
    /// A remembered transform state together with the transform it belongs to.
    /// </summary>
    public interface ITransformMemoryWithTarget
    {
        /// <summary>
        /// Puts the remembered state back on the target.
        /// </summary>
        void Apply();
    }
}

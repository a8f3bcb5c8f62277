namespace Zenvelin
{
    /// <summary>
    /// Something whose state can be taken as a record and put back later (checkpoints, the time
    /// machine). In namespace Zenvelin so the game's level objects see it without an import.
    /// </summary>
    public interface IRewindable
    {
        object RewindGetState();
        void RewindSetState(object state);
    }
}

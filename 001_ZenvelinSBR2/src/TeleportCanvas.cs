namespace Zenvelin.SBR2
{
    /// <summary>
    /// Shows how many teleports are left; lowered when the rocket row sits above it.
    /// </summary>
    public class TeleportCanvas : ItemCountCanvas
    {
        public void SetMaxNumOfTeleports(int max)
        {
            setMax(max);
        }

        public void SetNumOfTeleports(int count)
        {
            setCount(count);
        }

        public void SetLoweredPosition(bool lowered)
        {
            setLowered(lowered);
        }
    }
}

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Shows how many rockets are left.
    /// </summary>
    public class RocketCanvas : ItemCountCanvas
    {
        public void SetMaxNumOfRockets(int max)
        {
            setMax(max);
        }

        public void SetNumOfRockets(int count)
        {
            setCount(count);
        }
    }
}

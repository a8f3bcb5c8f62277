/*
 * Contract that receives a new quality level as an int.
 */
namespace Zenvelin.SBR2
{
    public interface IQualityChanger
    {
        void ChangeQualityLevel(int newQualityLevel);
    }
}

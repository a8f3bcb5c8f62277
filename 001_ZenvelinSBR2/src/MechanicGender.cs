/*
 * Three gender values, It zero, He one and She two, used by Mechanic's Gender attributes.
 */
namespace Zenvelin.SBR2
{
    public enum MechanicGender
    {
        It = 0,
        He = 1,
        She = 2
    }
}

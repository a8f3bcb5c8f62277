/*
 * Three challenge types numbered one to three, so zero matches no member.
 */
namespace Zenvelin.SBR2
{
    public enum ChallengeType
    {
        Balls1 = 1,
        Balls2 = 2,
        Balls3 = 3
    }
}

/*
 * Names a member's three jobs: idle, dealing or following.
 */
namespace RespectMoneyPower.Models
{
    public enum MemberTask
    {
        Idle,
        Deal,
        Follow
    }
}

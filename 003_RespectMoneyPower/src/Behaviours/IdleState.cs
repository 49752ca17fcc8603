/*
 * Names two idle states: plain Idle, or playing a Scenario.
 */
namespace RespectMoneyPower.Behaviours
{
    public enum IdleState
    {
        Idle,
        Scenario
    }
}

/*
 * The same levels inside RespectMoneyPower: None at 0, rising by 5 up to High at 20.
 */
namespace RespectMoneyPower
{
    public enum PoliceCallChance
    {
        None = 0,
        VeryLow = 5,
        Low = 10,
        Medium = 15,
        High = 20
    }
}

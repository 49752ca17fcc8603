/*
 * Orders the five armor weights, from SuperLight up to VeryHeavy.
 */
namespace RespectMoneyPower.Models
{
    public enum ArmorType
    {
        SuperLight,
        Light,
        Standart,
        Heavy,
        VeryHeavy,
    }
}

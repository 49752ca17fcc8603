/*
 * Names six ethnicity values, from Armenian through White.
 */
namespace RespectMoneyPower.Models
{
    public enum Ethnicity
    {
        Armenian,
        Chinese,
        Black,
        Hispanic,
        Korean,
        White
    }
}

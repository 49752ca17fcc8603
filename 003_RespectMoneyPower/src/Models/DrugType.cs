/*
 * Lists eight drug kinds as named values, from Weed through Acid.
 */
namespace RespectMoneyPower.Models
{
    public enum DrugType
    {
        Weed,
        Cocaine,
        Crack,
        Meth,
        Heroin,
        Downers,
        Ecstasy,
        Acid
    }
}

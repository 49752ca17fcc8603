/*
 * Tells a street-dealer inventory apart from a wholesale one.
 */
namespace RespectMoneyPower.Models
{
    public enum InventoryType
    {
        StreetDealer,
        Wholesale
    }
}

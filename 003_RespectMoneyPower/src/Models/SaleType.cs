/*
 * Tells a street sale apart from a placed order.
 */
namespace RespectMoneyPower.Models
{
    public enum SaleType
    {
        StreetSale,
        Order
    }
}

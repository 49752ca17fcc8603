/*
 * Marks a transaction as either taking or giving.
 */
namespace RespectMoneyPower.Models
{
    public enum TransactionType
    {
        Take,
        Give
    }
}

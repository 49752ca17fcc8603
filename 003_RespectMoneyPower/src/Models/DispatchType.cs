/*
 * Names the two dispatch kinds: a drive-by or a robbery.
 */
namespace RespectMoneyPower.Models
{
    public enum DispatchType
    {
        DriveBy,
        Robbery
    }
}

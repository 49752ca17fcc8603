/*
 * Declares Resource, a class with no members or behaviour.
 */
namespace RespectMoneyPower.Common
{
    public class Resource
    {
    }
}

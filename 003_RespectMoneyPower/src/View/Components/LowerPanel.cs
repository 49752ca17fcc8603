/*
 * Declares an empty internal class with no members.
 */
namespace RespectMoneyPower.View.Components
{
    internal class LowerPanel
    {

    }
}

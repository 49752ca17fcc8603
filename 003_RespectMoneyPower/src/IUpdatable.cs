/*
 * Contract for objects driven by a single parameterless Update call.
 */
namespace RespectMoneyPower
{
    public interface IUpdatable
    {
        void Update();
    }
}

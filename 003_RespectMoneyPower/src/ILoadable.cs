/*
 * Contract for objects that expose a single parameterless Load step.
 */
namespace RespectMoneyPower
{
    public interface ILoadable
    {
        void Load();
    }
}

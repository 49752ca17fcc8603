/*
 * Per-tick entry point shared by behaviours and tasks.
 */
namespace BehavioursFramework
{
    public interface IProcessable
    {
        void Process();
    }
}

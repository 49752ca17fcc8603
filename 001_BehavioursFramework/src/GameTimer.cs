/*
 * Tracks a deadline in Game.GameTime milliseconds; Wait sets or extends it, and the two properties
 * compare the clock against it.
 */
using GTA;

namespace BehavioursFramework
{
    public class GameTimer
    {
        private int endTime;

        public GameTimer() { }
        public GameTimer(int ms)
        {
            Wait(ms);
        }

        public void Wait(int ms)
        {
            if (IsWaiting)
            {
                // Extends an active wait: Wait(500) at time 1000 and then Wait(300) at 1200 ends
                // at 1800.
                endTime += ms;
                return;
            }
            endTime = Game.GameTime + ms;
        }
        public void Reset()
        {
            endTime = Game.GameTime;
        }
        public bool IsWaiting => Game.GameTime < endTime;
        public bool Ended => Game.GameTime > endTime;
    }
}

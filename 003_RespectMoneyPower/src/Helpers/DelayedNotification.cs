/*
 * Shows an icon notification after a delay. Process checks the timer on each call; on the first
 * call after it has ended, it shows the notification and removes this object from Main.ObjectPool.
 */
using BehavioursFramework;

namespace RespectMoneyPower.Helpers
{
    public class DelayedNotification : IProcessable
    {
        private readonly string texture;
        private readonly string sender;
        private readonly string subject;
        private readonly string message;
        private readonly bool fadeIn;
        private readonly bool blinking;
        private readonly GameTimer timer;

        public DelayedNotification(string texture, string sender, string subject, string message, int delayMs,
            bool fadeIn = false, bool blinking = false)
        {
            this.texture = texture;
            this.sender = sender;
            this.subject = subject;
            this.message = message;
            this.fadeIn = fadeIn;
            this.blinking = blinking;
            timer = new GameTimer(delayMs);
        }
        public void Process()
        {
            if (timer.Ended)
            {
                // Removing the object right after showing keeps the notification from repeating on
                // later calls.
                Main.IconNotification(texture, sender, subject, message, fadeIn, blinking);
                Main.ObjectPool.Remove(this);
            }
        }
    }
}

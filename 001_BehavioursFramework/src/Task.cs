/*
 * Wraps an action that runs once per Process call until MarkAsComplete sets IsComplete; Phase
 * starts at 0 and the action advances it to stage its work.
 */
using System;

namespace BehavioursFramework
{
    public class Task : IProcessable
    {
        private readonly Action action;
        public event Action TaskCompleted;

        public bool IsComplete { get; private set; }
        public int Phase { get; set; }

        public Task(Action processAction)
        {
            action = processAction;
            Phase = 0;
        }

        public void Process()
        {
            if (!IsComplete)
            {
                action?.Invoke();
            }
        }

        public void MarkAsComplete()
        {
            IsComplete = true;
            // This event is raised on every call, even if the task is already complete.
            TaskCompleted?.Invoke();
        }
    }
}

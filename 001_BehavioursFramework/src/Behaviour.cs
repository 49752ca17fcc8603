/*
 * Runs a queue of Task objects, one per game tick, gated by a GameTimer: Process does nothing
 * while a wait is pending, then checks ShouldTerminate, and otherwise processes the head task and
 * advances once that task marks itself complete. The head of the queue is always CurrentTask, and
 * the Phase property reads and writes that task's own phase, so subclass task actions act on
 * whichever task is being processed.
 */
using System;
using System.Collections.Generic;

namespace BehavioursFramework
{
    public abstract class Behaviour : IProcessable
    {
        private readonly Queue<Task> taskQueue = new Queue<Task>();
        private readonly GameTimer timer = new GameTimer();

        /// <summary>
        /// Called when a task is completed and before the next task begins.
        /// </summary>
        public event Action<Task> TaskCompleted;

        /// <summary>
        /// Called when the entire behaviour is completed.
        /// </summary>
        public event Action BehaviourCompleted;

        /// <summary>
        /// Gets the currently running task, if any.
        /// </summary>
        public Task CurrentTask { get; private set; }

        /// <summary>
        /// Reads -1 when no task is current, and writes are dropped in that case.
        /// </summary>
        protected int Phase
        {
            get => CurrentTask?.Phase ?? -1;
            set
            {
                if (CurrentTask != null)
                {
                    CurrentTask.Phase = value;
                }
            }
        }

        protected bool IsWaiting => timer.IsWaiting;
        public bool IsFinished { get; protected set; }

        public virtual void Process()
        {
            // Ended uses a strict comparison, so the tick at exactly the end time is skipped as
            // well.
            if (timer.Ended)
            {
                // This check runs before the task, so termination takes effect even partway
                // through a task.
                if (ShouldTerminate())
                {
                    Finish();
                    return;
                }

                if (CurrentTask != null)
                {
                    CurrentTask.Process();
                    TransitionToNextTask();
                }
            }
        }

        protected abstract bool ShouldTerminate();

        public void AddTask(params Task[] tasks)
        {
            foreach (Task task in tasks)
            {
                taskQueue.Enqueue(task);
            }
            // Re-peeks the head, so adding tasks to a non-empty queue keeps the current task.
            SetCurrentTask();
        }


        public void ClearTasks()
        {
            taskQueue.Clear();
            CurrentTask = null;
        }

        public void Wait(int ms)
        {
            timer.Wait(ms);
        }

        public int WaitRandom(Random random, int min, int max)
        {
            // Random.Next excludes its upper bound, so max + 1 makes max reachable: min 500 and
            // max 1000 give 500 to 1000 inclusive.
            int ms = random.Next(min, max + 1);
            timer.Wait(ms);
            return ms;
        }

        public virtual void Finish()
        {
            IsFinished = true;
            BehaviourCompleted?.Invoke();
        }

        private void TransitionToNextTask()
        {
            if (CurrentTask != null && CurrentTask.IsComplete)
            {
                Task completedTask = CurrentTask;
                // For the last task, DequeueTask raises BehaviourCompleted before TaskCompleted is
                // raised here.
                DequeueTask();
                TaskCompleted?.Invoke(completedTask);
            }
        }

        private void DequeueTask()
        {
            if (taskQueue.Count > 0)
            {
                taskQueue.Dequeue();
                SetCurrentTask();
                if (taskQueue.Count > 0)
                {
                    return;
                }
            }
            
            // Reached when the queue is empty; unlike Finish, this path leaves IsFinished false.
            CurrentTask = null;
            BehaviourCompleted?.Invoke();
        }
        private void SetCurrentTask()
        {
            CurrentTask = taskQueue.Count > 0 ? taskQueue.Peek() : null;
        }
    }
}

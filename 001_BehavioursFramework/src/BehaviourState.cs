/*
 * Base for states tied to one behaviour of type T, given at construction, where null throws;
 * subclasses define Enter, Update and Exit.
 */
using System;

namespace BehavioursFramework
{
    public abstract class BehaviourState<T> where T : Behaviour
    {
        protected readonly T Behaviour;

        protected BehaviourState(T behaviour)
        {
            Behaviour = behaviour ?? throw new ArgumentNullException(nameof(behaviour));
        }

        public abstract void Enter();
        public abstract void Update();
        public abstract void Exit();
    }
}

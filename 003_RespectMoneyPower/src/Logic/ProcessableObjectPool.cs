/*
 * Keeps a set of processables and runs each once per Process call, dropping any Behaviour that
 * reports IsFinished afterwards; adding an object twice has no effect.
 */
using BehavioursFramework;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Logic
{
    public class ProcessableObjectPool : IEnumerable<IProcessable>
    {
        private readonly HashSet<IProcessable> objects = new HashSet<IProcessable>();

        public IEnumerator<IProcessable> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(IProcessable processable)
        {
            objects.Add(processable);
        }

        public void Remove(IProcessable processable)
        {
            objects.Remove(processable);
        }

        public void Process()
        {
            // Iterating a copy lets Process calls add or remove pool entries without breaking the
            // HashSet enumeration; objects added during a pass first run on the next one.
            var snapshot = objects.ToArray();

            foreach (var processable in snapshot)
            {
                processable.Process();
                if (processable is Behaviour b && b.IsFinished)
                {
                    Remove(processable);
                }
            }
        }
    }
}

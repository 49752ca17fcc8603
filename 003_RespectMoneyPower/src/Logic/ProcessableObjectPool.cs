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

        public void Add(IProcessable obj)
        {
            objects.Add(obj);
        }

        public void Remove(IProcessable obj)
        {
            objects.Remove(obj);
        }

        /// <summary>
        /// Iterating a snapshot lets an object remove itself or add others during Process without
        /// breaking the HashSet enumerator; additions first run on the next call.
        /// </summary>
        public void Process()
        {
            var array = objects.ToArray();

            foreach (var m in array)
            {
                m.Process();
                if (m is Behaviour b && b.IsFinished)
                {
                    Remove(m);
                }
            }
        }
    }
}

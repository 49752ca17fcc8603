/*
 * Applies a behaviour to a list of peds. Each Process call first prunes null and dead peds,
 * marking the dead ones as no longer needed, and then runs the base task loop.
 */
using System;
using System.Linq;
using GTA;
using System.Collections.Generic;

namespace BehavioursFramework
{
    public abstract class GroupBehaviour : Behaviour
    {
        public List<Ped> Peds { get; }
        public int Count => Peds.Count;
        /// <summary>
        /// True when no live ped remains, which includes an empty list.
        /// </summary>
        public bool AllPedsDead => !Peds.Any(p => !p.IsDead);

        public GroupBehaviour(List<Ped> peds)
        {
            // The caller's list reference is stored, so the pruning in Process and the Clear in
            // Finish change that same list.
            Peds = peds ?? throw new ArgumentNullException(nameof(peds));
        }

        public override void Process()
        {
            Peds.RemoveAll(p =>
            {
                if (p == null || p.IsDead)
                {
                    p?.MarkAsNoLongerNeeded();
                    return true;
                }
                return false;
            });

            base.Process();
        }

        public override void Finish()
        {
            foreach (var ped in Peds)
            {
                if (ped != null && ped.Exists())
                {
                    ped.MarkAsNoLongerNeeded();
                }
            }
            Peds.Clear();
            base.Finish();
        }

        public Ped GetLeaderPed()
        {
            // The leader is simply the first remaining ped, or null when the list is empty.
            return Peds.FirstOrDefault();
        }
        
    }
}

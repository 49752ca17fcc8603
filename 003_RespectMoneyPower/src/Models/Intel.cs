/*
 * Records where, and at what in-game date, a ped was last seen; Dispatch keeps one per sighted ped
 * and refreshes it on each sighting.
 */
using GTA;
using GTA.Math;
using System;

namespace RespectMoneyPower.Models
{
    public class Intel
    {
        public Ped Target { get; private set; }
        public Vector3 LastKnownLocation { get; private set; }
        public DateTime TimeOfLastSighting { get; private set; }

        public void Update(Vector3 newLocation)
        {
            LastKnownLocation = newLocation;
            TimeOfLastSighting = World.CurrentDate;
        }

        public Intel(Ped target)
        {
            this.Target = target;
            // A zero position and DateTime.MinValue mean the target has not been seen yet.
            this.LastKnownLocation = Vector3.Zero;
            this.TimeOfLastSighting = DateTime.MinValue;
        }
    }
}

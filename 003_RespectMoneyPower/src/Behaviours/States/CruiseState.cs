/*
 * Gang state that queues a vehicle cruise task on entry when the group is a VehicleGroup, and does
 * nothing otherwise. After that, each update only runs the base check for a switch to combat.
 */
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Helpers;

namespace RespectMoneyPower.Behaviours.States
{
    public class CruiseState : GangGroupState
    {
        public CruiseState(GangGroup gangGroup) : base(gangGroup) { }

        public override void Enter()
        {
            if (Behaviour is VehicleGroup group)
            {
                group.AddTask(group.CruiseWithVehicle());
            }
        }

        public override void Update()
        {
            HandleTransitions();
        }
    }
}

/*
 * Gang state that clears each member's tasks and starts a Robbery of the given victims on entry.
 * Each update processes the robbery, and once it reports finished the group switches to
 * FlightState. The flight uses the first victim's position as the threat point and that victim as
 * the threat ped.
 */
using GTA;
using GTA.Math;
using RespectMoneyPower.Logic;
using System.Linq;

namespace RespectMoneyPower.Behaviours.States
{
    public class RobberyState : GangGroupState
    {
        private Robbery robbery;
        private readonly System.Collections.Generic.List<Ped> victims;

        public RobberyState(GangGroup behaviour, System.Collections.Generic.List<Ped> victims) : base(behaviour)
        {
            this.victims = victims;
        }

        public override void Enter()
        {
            Behaviour.Members.ForEach(member => member.ClearTasks());
            robbery = new Robbery(Behaviour.Peds, victims);
        }

        public override void Update()
        {
            robbery?.Process();

            if (robbery?.IsFinished ?? false)
            {
                TransitionToFlightState();
            }
        }

        /// <summary>
        /// Empty override, so unlike the base Exit it leaves group tasks in place.
        /// </summary>
        public override void Exit()
        {

        }

        private void TransitionToFlightState()
        {
            var victim = victims.FirstOrDefault();
            Behaviour.ChangeState(new FlightState(Behaviour, victim.Position, victim));
        }

        protected override void HandleTransitions()
        {
            base.HandleTransitions();
        }
    }
}

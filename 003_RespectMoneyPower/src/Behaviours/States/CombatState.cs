/*
 * Keeps a gang group in combat until none of its peds is fighting, then switches the group to
 * FlightState starting from the leader's current position.
 */
using System.Linq;
using BehavioursFramework;
using GTA;
using static RespectMoneyPower.Main;

namespace RespectMoneyPower.Behaviours.States
{
    public class CombatState : GangGroupState
    {
        public CombatState(GangGroup gangGroup) : base(gangGroup)
        {
        }

        public override void Enter()
        {

        }

        public override void Update()
        {
            HandleTransitions();
        }

        protected override void HandleTransitions()
        {
            if (Behaviour.Peds.All(p => p.IsInCombat == false))
            {
                Behaviour.ChangeState(new FlightState(Behaviour, Behaviour.GetLeaderPed().Position, null));
            }
        }
    }
}

/*
 * Names six dealer states: standing, wandering, following a route, selling, aggro and PlayerLift.
 */
using GTA;
using GTA.Math;
using LemonUI.Menus;
using BehavioursFramework;
using RespectMoneyPower.Models;
using RespectMoneyPower.Logic;

namespace RespectMoneyPower.Behaviours
{
    public enum DealerState
    {
        Standing,
        Wandering,
        FollowingRoute,
        Selling,
        Aggro,
        PlayerLift
    }
}

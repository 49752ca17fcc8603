/*
 * Lists the six kinds of mission: hustle, robbery, hit, shootout, drop and lift.
 */
using GTA;
using GTA.Math;
using LemonUI.TimerBars;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Models;
using RespectMoneyPower.Common;
using RespectMoneyPower.Helpers;

namespace RespectMoneyPower.Missions
{
    public enum MissionType
    {
        Hustle,
        Robbery,
        Hit,
        Shootout,
        Drop,
        Lift,
    }
}

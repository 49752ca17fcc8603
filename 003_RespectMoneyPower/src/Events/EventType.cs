/*
 * Names three event kinds: drive-by, gang attack and car deal.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using BehavioursFramework;
using RespectMoneyPower.Common;

namespace RespectMoneyPower.Events
{
    public enum EventType { DriveBy, GangAttack, CarDeal }
}

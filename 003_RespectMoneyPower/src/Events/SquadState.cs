/*
 * Names a squad's phases: driving, waiting, dismounted attack and fleeing.
 */
using RespectMoneyPower;
using GTA;
using GTA.Math;

namespace RespectMoneyPower.Events
{
    public enum SquadState
    {
        Driving,
        Waiting,
        DismountedAttack,
        Fleeing
    }
}

/*
 * Keeps a ped in the player's crew group as a bodyguard that follows the player on foot, copies
 * the player's stealth movement and switches between following and fighting. The constructor
 * clears the ped's tasks and joins it to the crew group. Each Update runs Follow, which compares
 * the player's state with the cached fields stealthMode, lastMovementSpeed and neverLeavesGroup
 * and only issues calls when something changes. Finish takes the ped out of the group and the
 * object pool.
 */
using GTA;
using GTA.Native;
using System.Collections.Generic;

namespace RespectMoneyPower.Behaviours
{
    internal class BodyguardBehaviour : PedBehaviour
    {
        public override Ped Ped { get; set; }
        /// <summary>
        /// Exists() is tested first, so IsDead is never read on an entity that is gone.
        /// </summary>
        public override bool Terminate => !Ped.Exists() || Ped.IsDead;

        /// <summary>
        /// Mirrors Ped.NeverLeavesGroup so the combat and regroup branches in Follow run once per
        /// change instead of every tick.
        /// </summary>
        private bool neverLeavesGroup = true;
        /// <summary>
        /// Last recorded speed: 0 at start, then 1 for walking or 2 for running or sprinting.
        /// </summary>
        private float lastMovementSpeed = 0;
        private bool stealthMode = false;
        private float distanceToFollow = 8f;
        private bool playerSpeedChanged => playerMovementSpeed != lastMovementSpeed;
        /// <summary>
        /// Walking or stopped gives 1f and anything else gives 2f, so a sprinting player gives 2f.
        /// </summary>
        private float playerMovementSpeed => Player.IsWalking || Player.IsStopped ? 1f : 2f;
        private bool playerIsInVehicle => Player.IsInVehicle();
        /// <summary>
        /// Counts peds in combat with the player within the bodyguard's seeing range; any count
        /// above zero means the player is in combat.
        /// </summary>
        private bool isPlayerInCombat => Function.Call<int>(Hash.COUNT_PEDS_IN_COMBAT_WITH_TARGET, Player, Ped.SeeingRange) > 0;
        private bool playerIsMoving => Player.IsWalking || Player.IsRunning || Player.IsSprinting;

        public BodyguardBehaviour(Ped ped) : base(ped)
        {
            // Existing tasks are cleared first so they don't compete with group following.
            ClearTasksImmediately();
            Main.PlayerCrew.AddToGroup(ped, true);
        }

        public override void Update()
        {
            Follow();        
        }

        private void Follow()
        {
            if (!playerIsInVehicle)
            {
                // The native is called only when the player's stealth state differs from the
                // cached one.
                if (stealthMode != Player.IsInStealthMode)
                {
                    Function.Call(Hash.SET_PED_STEALTH_MOVEMENT, Ped, Player.IsInStealthMode, "DEFAULT_ACTION");
                    stealthMode = Player.IsInStealthMode;
                }

                // The speed is recorded only if the bodyguard is more than 8 units away and the
                // player is moving. For example, the player starts sprinting with the bodyguard 10
                // units back: 2 differs from 1, so 2 is stored.
                if (playerSpeedChanged)
                {
                    if (DistanceToPlayer > distanceToFollow)
                    {
                        if (playerIsMoving)
                        {
                            if (Player.IsWalking)
                                lastMovementSpeed = 1f;
                            else
                                lastMovementSpeed = playerMovementSpeed;
                        }
                    }
                }

                // On entering combat the ped may leave the group, separation widens to 50 so it
                // can chase, and it attacks hated peds within its seeing range; its task is kept
                // even if it is released.
                if (isPlayerInCombat && neverLeavesGroup)
                {                    
                    Ped.NeverLeavesGroup = false;
                    neverLeavesGroup = false;
                    Main.PlayerCrew.Group.SeparationRange = 50f;
                    Ped.Task.CombatHatedTargetsAroundPed(Ped.SeeingRange);
                    Ped.KeepTaskWhenMarkedAsNoLongerNeeded = true;
                }
                else if (!neverLeavesGroup && !isPlayerInCombat)
                {
                    // When combat ends the fight task is cleared, the ped is tied to the group
                    // again and separation goes back to 6.
                    Ped.Task.ClearAll();
                    Ped.KeepTaskWhenMarkedAsNoLongerNeeded = false;
                    Ped.NeverLeavesGroup = true;
                    neverLeavesGroup = true;
                    Main.PlayerCrew.Group.SeparationRange = 6f;
                }                   
            }

            // Runs in vehicles too, so Interval always paces the loop.
            Wait(Interval);
        }
        public override void Finish()
        {
            Main.PlayerCrew.RemoveFromGroup(Ped);
            Main.ObjectPool.Remove(this);
        }
    }
}

/*
 * Measures how much a turf's gang has noticed the player trespassing. On each timed pass while the
 * player stands in the turf area, every alerted, not yet agitated ped with clear line of sight
 * within NoticingRange adds to its own level. A ped whose level has reached 5 gets a
 * TrespassBehaviour in Main.ObjectPool and is marked agitated, which ends its counting. The pass's
 * summed gain raises total, capped at MaxValue, and is reported to the gang's relationship;
 * outside the turf, total decays instead.
 */
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Models;
using System.Collections.Generic;
using System.Linq;
using System;

namespace RespectMoneyPower.Logic
{
    public class TrespassHandler
    {
        private readonly Turf turf;
        private const float MaxValue = 100;
        private const float NoticingRange = 25f;
        private const float AttitudeMultiplier = 0.05f;
        /// <summary>
        /// Returns the gang dispatch's own set, so pruning it below also changes what the dispatch
        /// sees.
        /// </summary>
        private HashSet<Ped> alertedPeds { get => turf.Gang.Dispatch.AlertedPeds; }


        public readonly HashSet<Ped> AgitatedPeds = new HashSet<Ped>();


        /// <summary>
        /// The cast drops the height, so only the player's map position is tested.
        /// </summary>
        public bool IsTrespassing { get => turf.Area.Contains((Vector2)Game.Player.Character.Position); }
        private readonly GameTimer timer = new GameTimer();

        // Store the peds and the level of trespassing each ped has noticed, plus an overall total capped at MaxValue
        private readonly Dictionary<Ped, float> trespassLevel = new Dictionary<Ped, float>();
        private float total = 0f;

        public TrespassHandler(Turf turf)
        {
            this.turf = turf;
        }

        public void Update()
        {
            if (!timer.IsWaiting)
            {
                Ped player = Game.Player.Character;
                var playerPos = player.Position;
                if (IsTrespassing)
                {
                    // Peds that no longer exist are pruned before any of the checks below use
                    // them.
                    alertedPeds.RemoveWhere(p => p == null || !p.Exists());
                    AgitatedPeds.RemoveWhere(p => p == null || !p.Exists());


                    if (alertedPeds.Any())
                    {

                        float addition = 0f;

                        foreach (var ped in alertedPeds)
                        {
                            if (!AgitatedPeds.Contains(ped))
                            {
                                if (!trespassLevel.ContainsKey(ped))
                                    trespassLevel.Add(ped, 0f);

                                // The level is tested before it grows, so a ped that passes 5 on
                                // one pass is only agitated on the next.
                                if (trespassLevel[ped] < 5f)
                                {
                                    bool hasSeen = Function.Call<bool>(Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY, ped, player);
                                    if (hasSeen)
                                    {
                                        var distance = ped.Position.DistanceTo(playerPos);
                                        if (distance < NoticingRange)
                                        {
                                            // The gain shrinks with distance: 0.6 per tick at 10
                                            // units, 0.2 at 20. A ped at 10 units needs 9 ticks
                                            // to reach 5.
                                            var gain = 1f - distance / NoticingRange;

                                            addition += gain;
                                            trespassLevel[ped] += gain;

                                        }
                                    }
                                }
                                else
                                {
                                    Main.ObjectPool.Add(new TrespassBehaviour(ped, player, this));
                                    AgitatedPeds.Add(ped);
                                }
                            }

                        }
                        this.total = Math.Min(MaxValue, this.total + addition);

                        // Scaled by AttitudeMultiplier: a pass with a summed gain of 2 records
                        // 0.1.
                        turf.Gang.PlayerRelationship.RecordEvent(AttitudeEventType.Trespassing, addition * AttitudeMultiplier);


                        ValueDebug.Text = $"{this.total}";
                    }


                }
                else
                {
                    // Outside the turf total falls by 5 each pass, so a full 100 drains to 0 in 20
                    // passes.
                    this.total = Math.Max(0, this.total - 5);
                }
                // Both branches reset the timer, so either path runs at most once per 1000 ms.
                timer.Wait(1000);
            }

        }
    }
}

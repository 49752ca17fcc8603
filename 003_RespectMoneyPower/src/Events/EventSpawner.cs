/*
 * Schedules the random world events: each event type has its own timer, and when one expires
 * Process asks TryStart to launch that type. A successful start reschedules the type at a random
 * delay up to its maximum, while a failed one retries after five seconds. TryStart looks for a
 * turf near the player and passes the turf, or the turf's gang for car deals, to the matching
 * event's static Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehavioursFramework;
using GTA;
using GTA.Native;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Models;
using RespectMoneyPower.Logic;

namespace RespectMoneyPower.Events
{
    public class EventSpawner : IProcessable
    {
        private const int RetryDelay = 5000;
        private const float TurfCheckDistance = 100.0f;

        /// <summary>
        /// Upper bounds on the delay between starts of each type; every EventType value needs an
        /// entry here, or the constructor's lookup throws.
        /// </summary>
        private static readonly Dictionary<EventType, int> eventDelays = new Dictionary<EventType, int>
        {
            { EventType.DriveBy, 1500000 },  // 25 min
            { EventType.GangAttack, 3600000 },// 60 min
            { EventType.CarDeal, 900000 } // 15 min
        };

        private readonly Dictionary<EventType, GameTimer> eventTimers = new Dictionary<EventType, GameTimer>();
        private readonly GameTimer timer = new GameTimer();

        private readonly Random random = new Random();

        public EventSpawner()
        {
            foreach (EventType e in Enum.GetValues(typeof(EventType)))
            {
                // use random time up to max time for startup
                var baseTime = random.Next(eventDelays[e]);
                eventTimers.Add(e, new GameTimer(baseTime));
            }
        }

        public void Process()
        {
            if (!timer.IsWaiting)
            {
                foreach (var pair in eventTimers)
                {
                    var timer = pair.Value;
                    if (timer.Ended)
                    {
                        var eventType = pair.Key;

                        if (TryStart(eventType))
                        {
                            // Random.Next(max) returns 0 to max-1, so after a car deal starts the
                            // next one is due within 0 to 899,999 ms.
                            var duration = random.Next(eventDelays[eventType]);
                            timer.Wait(duration);
                        }
                        else
                        {
                            timer.Wait(RetryDelay);
                        }
                    }
                }
            }
        }

        public bool TryStart(EventType eventType)
        {
            // At least one playable gang besides the player's gang must exist for any event to
            // start.
            var availableGangs = Main.PlayableGangs.Where(x => x != Main.PlayerGang).ToList();

            if (!availableGangs.Any()) return false;

            // check if any ped is right next to a turf
            if (eventType == EventType.DriveBy || eventType == EventType.GangAttack)
            {
                var playerTurfs = Main.GetNearbyTurves(TurfCheckDistance);

                if (playerTurfs.Any())
                {
                    // Only the first turf in the returned sequence is used.
                    var turf = playerTurfs.First();
                    switch (eventType)
                    {
                        case EventType.DriveBy:
                            return DriveBy.Start(turf);
                        case EventType.GangAttack:
                            return GangAttack.Start(turf);
                        default:
                            break;
                    }
                }
            }
            else if (eventType == EventType.CarDeal)
            {
                // Car deals search a wider 800-unit radius and use the turf owner as the selling
                // gang.
                var playerTurfs = Main.GetNearbyTurves(800);

                if (playerTurfs.Any())
                {
                    var turf = playerTurfs.First();
                    return CarDeal.Start(turf.Gang);
                }
            }

            return false;
        }
    }

}

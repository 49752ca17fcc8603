/*
 * Creates delivery drops at random intervals while the player is dealing, keeping at most
 * MaxDeliveries live at once. Each Update ticks every Drop and discards completed ones. Unless the
 * one-second throttle is active, it then adds a new Drop when dealing and delivering are both on,
 * no drop is still unaccepted and the current interval has passed; otherwise it waits 1000 ms.
 * LastOrderTime is static, so every instance shares it.
 */
using GTA;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Missions;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Logic
{
    internal class DeliveryHandler : IUpdatable
    {
        public static TimeSpan LastOrderTime = TimeSpan.Zero;
        private static int MinWaitMinutes = Main.Configuration.GetValue<int>("DEALING", "MinWaitMinutes", 5);
        private static int MaxWaitMinutes = Main.Configuration.GetValue<int>("DEALING", "MaxWaitMinutes", 40);
        const int MaxDeliveries = 3;

        private int Timer;

        private List<Drop> Deliveries = new List<Drop>();

        private TimeSpan OrderInterval { get; set; }

        public DeliveryHandler()
        {
            ResetOrderInterval();
        }

        private bool CanScheduleNewOrders
        {
            get
            {
                if (!Main.IsDelivering)
                    return false;

                if (Deliveries.Count >= MaxDeliveries)
                    return false;

                var currentTime = Main.CurrentTime;
                if (currentTime - LastOrderTime > OrderInterval)
                    return true;

                return false;
            }

        }

        /// <summary>
        /// The upper bound grows with the live drop count, and an empty list counts as one. With
        /// the defaults 5 and 40 and two drops, Random.Next(5, 80) gives 5 to 79 minutes, since the
        /// upper bound is exclusive. The bound must be at least MinWaitMinutes or Random.Next
        /// throws.
        /// </summary>
        private void ResetOrderInterval()
        {
            int deliveriesNumber = Deliveries.Any() ? Deliveries.Count : 1;
            var minutes = Main.Random.Next(MinWaitMinutes, MaxWaitMinutes * deliveriesNumber);
            OrderInterval = TimeSpan.FromMinutes(minutes);
            LastOrderTime = Main.CurrentTime;
        }

        public void Update()
        {
            foreach (Drop d in Deliveries)
                d.Update();

            Deliveries.RemoveAll(drop => drop.Completed);

            if (!IsWaiting)
            {
                bool pendingDropExists = Deliveries.Any(drop => !drop.Accepted);
                if (Main.IsDealing && !pendingDropExists && CanScheduleNewOrders)
                {
                    Drop d = new Drop();
                    Deliveries.Add(d);
                    ResetOrderInterval();
                }
                else
                {
                    Wait(1000);
                }
            }
        }

        public bool IsWaiting { get => Game.GameTime < Timer; }
        public void Wait(int ms)
        {
            Timer = Game.GameTime + ms;
        }
    }
}

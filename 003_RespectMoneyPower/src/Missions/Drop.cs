/*
 * Runs a texted delivery order. The constructor picks a road-side customer spot, spawns a
 * persistent random ped there, builds a DrugSale from the player's inventory and the travel
 * distance, and texts the request. Update then shows an accept/reject prompt each frame until the
 * player chooses or five minutes pass. Accepting hands the ped and order to a BuyerBehaviour in
 * Main.ObjectPool. From then on, Update finishes when the order completes or the behaviour ends
 * without it, sends one impatience text at three quarters of TimeLimit and gives up at TimeLimit.
 * Delivery zones load once into a static set that every Drop shares.
 */
using GTA;
using GTA.Math;
using GTA.UI;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static GTA.Native.Hash;
using static GTA.Native.Function;
using Newtonsoft.Json;

namespace RespectMoneyPower.Missions
{
    public class Drop : Mission
    {
        public Ped Ped { get; private set; }
        /// <summary>
        /// Created only when a customer position is found; Update ends the mission through Finish
        /// as soon as its Completed flag is set.
        /// </summary>
        private DrugSale Order;

        // Delivery
        private BuyerBehaviour buyerBehaviour { get; set; }
        /// <summary>
        /// WaitForPlayerToAccept sets this just before calling Accept, which switches Update from
        /// the prompt to delivery tracking.
        /// </summary>
        public bool Accepted = false;
        /// <summary>
        /// Keeps the impatience text to a single send. The give-up branch in CheckForDelay also
        /// waits on this, so the delay text always comes before the fail text.
        /// </summary>
        private bool Delayed = false;

        private static string HelpText = "Press ~INPUT_CONTEXT~ to accept or ~INPUT_CONTEXT_SECONDARY~ to reject.";
        /// <summary>
        /// These three settings are read once, when the type is first used, with the given
        /// defaults. TimeLimit is in minutes, because Accept passes it to TimeSpan.FromMinutes.
        /// </summary>
        private static int DistanceMin = Main.Configuration.GetValue<int>("DEALING", "MinOrderDistance", 250);
        private static int DistanceMax = Main.Configuration.GetValue<int>("DEALING", "MaxOrderDistance", 2750);
        private static int TimeLimit = Main.Configuration.GetValue<int>("DEALING", "TimeLimit", 120);
        /// <summary>
        /// Static and loaded lazily, so the file is read by the first Drop only. Entries are zone
        /// display names, and a HashSet drops any duplicates.
        /// </summary>
        public static HashSet<string> DeliveryZones;

        private string HeadshotTexture => Main.Headshots.GetTexture(Ped);

        private TimeSpan StartedTime { get; set; }
        private TimeSpan DelayInterval { get; set; }
        private TimeSpan FailInterval { get; set; }
        /// <summary>
        /// Only meaningful after Accept, since buyerBehaviour stays null until then; Update checks
        /// Accepted before it reads this.
        /// </summary>
        private bool FailCondition => !Order.Completed && buyerBehaviour.Finished;
        public override Ped MissionPed => Ped;

        public Drop() : base(MissionType.Drop)
        {
            LoadDeliveryZones();
            Vector3 orderLocation = GetCustomerPosition();
            if (orderLocation != Vector3.Zero)
            {
                // This is a route distance rather than a straight line, and it goes to DrugSale
                // together with the inventory.
                float travelDistance = World.CalculateTravelDistance(Player.Position, orderLocation);
                Order = new DrugSale(SaleType.Order, Main.PlayerInventory, travelDistance);
                Ped = World.CreateRandomPed(orderLocation);
                // Persistence keeps the customer from being cleaned up before delivery; Finish
                // turns it back off.
                Ped.IsPersistent = true;
                Main.ScriptEntities.Add(Ped);
                
                string[] initialMessages =
                {
                    "Hey there! Can you hook me up with {0}?",
                    "Yo, need a favor. Can you drop off {0}?",
                    "Hey, can you do {0}?",
                    "Sup! Looking for {0}.",
                    "Hey, need a quick {0}?"
                };
                string message = GenerateDescription(initialMessages, Order.OrderText);

                string streetName = World.GetStreetName(Ped.Position);
                string[] responseMessages = 
                {
                    "Alright, I'll meet you on {0}. Let's keep it discreet.",
                    "I'll be on {0}. See you there!",
                    "See you on {0}. Thanks again!",
                    "I'll wait for you on {0}. No need to rush.",
                    "I'll be on {0}. Looking forward to it!"
                };

                // Kept in Description so that Accept can send the same reply again once the player
                // agrees.
                Description = GenerateDescription(responseMessages, streetName);
                Main.IconNotification(HeadshotTexture, "~bold~Message~bold~", "Drop", message, false, false);
                Audio.PlaySoundFrontendAndForget("Text_Arrive_Tone", "Phone_SoundSet_Default");
                StartedTime = Main.CurrentTime;
                // This five-minute window is how long the accept/reject prompt stays up; Accept
                // replaces both StartedTime and FailInterval.
                FailInterval = TimeSpan.FromMinutes(5);
            }
            else
            {
                // No valid spot was found, so the mission ends at once without texting the player
                // and stamps DeliveryHandler.LastOrderTime with the current time.
                DeliveryHandler.LastOrderTime = Main.CurrentTime;
                Completed = true;
            }
        }

        public override void Start()
        {
        }

        public override void Accept()
        {
            buyerBehaviour = new BuyerBehaviour(Ped, Order);
            Main.ObjectPool.Add(buyerBehaviour);
            Main.IconNotification(HeadshotTexture, "~bold~Message~bold~", "Drop", Description, false, false);
            Audio.PlaySoundFrontendAndForget("CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET");
            Screen.ShowSubtitle("Go to ~y~" + World.GetStreetName(Ped.Position) + ".~w~", 10000);
            // The timers restart at acceptance. With the default TimeLimit of 120, the delay text
            // fires after 90 minutes and the order is abandoned after 120.
            StartedTime = Main.CurrentTime;
            DelayInterval = TimeSpan.FromMinutes(TimeLimit * 0.75);
            FailInterval = TimeSpan.FromMinutes(TimeLimit);
        }

        public override void Update()
        {
            if (!Accepted)
            {
                WaitForPlayerToAccept();
            }
            else
            {
                if (Order.Completed)
                {
                    Finish();
                }
                else if (FailCondition)
                {
                    Finish();
                }
                else
                {
                    CheckForDelay();
                }
            }
        }

        public override void Decline()
        {
            Audio.PlaySoundFrontend("CANCEL", "HUD_MINI_GAME_SOUNDSET");
            string[] failMessages =
            {
                "No worries, maybe next time. Take care.",
                "Alright, thanks anyway. Let me know if you're available later.",
                "Okay, no problem. Hit me up when you're free.",
                "Got it, maybe another time. Stay safe out there.",
                "Sure thing, just let me know when you're good to go. Bye for now.",
                "Alright, thanks for letting me know. I'll check back later.",
                "Okay, no worries. Let me know when you're available.",
                "Got it. If you're busy, I'll find someone else. Take care.",
                "Understood. If you change your mind, let me know.",
                "No problem, maybe next time. Take care."
            };
            string message = failMessages[Random.Next(failMessages.Length)];
            Main.IconNotification(HeadshotTexture, "~bold~Message~bold~", "Drop", message, false, false);
            Finish();
        }

        public override void Finish()
        {
            // The ped may already be gone, and Finish also runs when no customer was ever created,
            // so it is checked before its persistence is released.
            if (Ped != null && Ped.Exists())
            {
                Ped.IsPersistent = false; 
                Main.Headshots.Unregister(Ped);
            }
          
            Completed = true;
        }

        private void WaitForPlayerToAccept()
        {
            Screen.ShowHelpTextThisFrame(HelpText, false);
            if (Player.IsInVehicle())
            {
                Game.DisableControlThisFrame(GTA.Control.VehicleHorn);
                Game.DisableControlThisFrame(GTA.Control.VehicleNextRadio);
            }

            // Context accepts and ContextSecondary rejects; only the first press of either counts.
            if (Game.IsControlJustPressed(GTA.Control.Context))
            {
                Accepted = true;
                Accept();
            }
            else if (Game.IsControlJustPressed(GTA.Control.ContextSecondary))
            {
                Decline();
            }

            // Unanswered requests expire when the window measured from construction runs out.
            if (Main.CurrentTime - StartedTime > FailInterval)
            {
                Finish();
            }
        }

        private void CheckForDelay()
        {
            TimeSpan currentTime = Main.CurrentTime;
            // The first branch sends the impatience text once; after that, the second branch
            // abandons the order when FailInterval passes.
            if (!Delayed && currentTime - StartedTime > DelayInterval)
            {
                string[] delayMessages =
                {
                    "Just checking in. How much longer?",
                    "I'm getting a little impatient here. What's the holdup?",
                    "Time is money, and you're wasting both. Hurry up!",
                    "You're taking your sweet time, and I'm getting real tired of it.",
                    "I can't believe this is taking so long. What's the deal?",
                    "This is getting ridiculous. How much longer do I have to wait?",
                    "I'm losing patience here. You better have a good reason for the delay.",
                    "I can't wait forever, dude. Get a move on and bring my stuff!"
                };

                string message = delayMessages[Random.Next(delayMessages.Length)];
                Main.IconNotification(HeadshotTexture, "~bold~Message~bold~",
                    "Drop", message, false, false);
                Delayed = true;
            }
            else if (Delayed && currentTime - StartedTime > FailInterval)
            {
                string[] failMessages =
                {
                    "You know what, forget it. This is taking way too long.",
                    "I don't have all day for this. Never mind, I'll find another way.",
                    "I've been waiting forever, and you're nowhere to be found. This is ridiculous.",
                    "I can't believe you're wasting my time like this. Consider the deal off.",
                    "I've had enough waiting around. This deal is off, don't bother.",
                    "Looks like we'll have to pass on this one. Maybe next time.",
                    "Alright, I guess something came up. Let's forget about it for now."
                };
                string message = failMessages[Random.Next(failMessages.Length)];
                Main.IconNotification(HeadshotTexture, "~bold~Message~bold~", "Drop", message, false, false);
                Audio.PlaySoundFrontendAndForget("LOSER", "HUD_AWARDS");
                Finish();
            }
        }

        public static void LoadDeliveryZones()
        {
            // Guarded so that repeated constructions reuse the set. The path is relative and is
            // read as a JSON array of strings.
            if (DeliveryZones == null)
            {
                string path = "scripts/RespectMoneyPower/data/delivery_zones.json";
                string json = File.ReadAllText(path);
                DeliveryZones = JsonConvert.DeserializeObject<string[]>(json).ToHashSet();
            }
        }

        private Vector3 GetCustomerPosition()
        {
            if (DeliveryZones == null)
            {
                LoadDeliveryZones();
            }

            // Squaring a uniform number skews the distance toward DistanceMin. With the defaults,
            // a draw of 0.5 gives t = 0.25, so 0.25 × 2500 + 250 = 875, truncated by the int cast.
            double bias = 2.0;
            double t = Math.Pow(Main.Random.NextDouble(), bias);
            float distanceFromPlayer = (int)(t * (DistanceMax - DistanceMin) + DistanceMin);

            // The distance stays fixed while up to 100 candidates are tried, each in a new
            // direction around the player.
            int failLimit = 100;
            Vector3 spawnPosition = Vector3.Zero;
            do
            {
                Vector3 candidate = Player.Position.Around(distanceFromPlayer);
                // Each candidate is dropped to ground height and then moved to the next road node
                // before it is tested.
                candidate = new Vector3(candidate.X, candidate.Y, World.GetGroundHeight(candidate));
                candidate = Main.GetNextPositionOnStreet(candidate, Main.Nodetype.Road);
                // A candidate is kept only if its zone is listed, its street name has neither
                // "Fwy" nor "Freeway", and some building lies within 100 units.
                bool isWithinAllowedZone = DeliveryZones.Contains(World.GetZoneDisplayName(candidate));
                Building building = World.GetClosestBuilding(candidate, 100f);
                bool canPerformDrop = building != null;

                string streetName = World.GetStreetName(candidate);
                bool onHighway = streetName.Contains("Fwy") || streetName.Contains("Freeway");
                if (isWithinAllowedZone && !onHighway && canPerformDrop)
                {
                    candidate = Main.GetPointOnRoadSide(candidate);
                    spawnPosition = candidate;
                }
                failLimit--;
                // Yielding each attempt spreads the search over frames instead of blocking the
                // script.
                Script.Yield();
            }
            while (spawnPosition == Vector3.Zero && failLimit > 0);
            // This is Vector3.Zero when all 100 tries fail, which makes the constructor end the
            // mission at once.
            return spawnPosition;
        }
    }
}

/*
 * Models one gang territory: its polygon area, owning gang, member count, integrity from 0 to 200
 * and drug dealers. Update, called repeatedly, runs the turf war, checks for trespassing on
 * hostile rival turfs and for takeover, recalculates integrity and player income after a random
 * 30–90 minute gap, tops dealers up every 4–5 hours, and removes dead dealers. Kills lower members
 * and integrity and record the killer gang. At zero integrity or no members the turf passes to the
 * player's gang during a turf war, otherwise to the gang with most recent kills. Turfs are built
 * from XML; after a save is restored, Load rebuilds the non-serialized parts from turves.xml
 * before Initialize.
 */
using GTA;
using GTA.Math;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using BehavioursFramework;
using RespectMoneyPower.Logic;
using LemonUI.Scaleform;

namespace RespectMoneyPower.Models
{
    [Serializable]
    public class Turf
    {
        /// <summary>
        /// Tuning values are read once from the TURVES section with the invariant culture; the
        /// third argument is the text used when the key is absent.
        /// </summary>
        public static float EconomyRatio = float.Parse(Main.Configuration.GetValue<string>(
        "TURVES", "EconomyRatio", "0.015"),
        CultureInfo.InvariantCulture);

        public static float EconomicFactor = float.Parse(Main.Configuration.GetValue<string>(
        "TURVES", "EconomicFactor", "0.3"),
        CultureInfo.InvariantCulture);

        public static float UpkeepMultiplier = float.Parse(Main.Configuration.GetValue<string>(
        "TURVES", "UpkeepMultiplier", "0.9"),
        CultureInfo.InvariantCulture);

        /// <summary>
        /// Read from the IncomeMultiplier key and used as income per member per day in
        /// UpdateIntegrity.
        /// </summary>
        public static float IncomePerMember = float.Parse(Main.Configuration.GetValue<string>(
        "TURVES", "IncomeMultiplier", "200"),
        CultureInfo.InvariantCulture);

        public static float KillMultiplier = float.Parse(Main.Configuration.GetValue<string>(
        "TURVES", "KillMultiplier", "2"),
        CultureInfo.InvariantCulture);

        /// <summary>
        /// Integrity always stays between these bounds after each change; reaching MinIntegrity
        /// triggers a takeover.
        /// </summary>
        public const float MaxIntegrity = 200.0f;
        public const float MinIntegrity = 0.0f;
        public const int KillThreshold = 3;
        /// <summary>
        /// Not serialized, so both the constructor and Load set it from the XML member count; it
        /// drives KillPenalty, membership regrowth and the reset on takeover.
        /// </summary>
        [NonSerialized]
        private int MaxMembers;

        [NonSerialized]
        private TrespassHandler trespassHandler;
        [NonSerialized]
        public PolygonArea Area;
        [NonSerialized]
        public TurfBlip Blip;

        public string Name { get; set; }
        public Gang Gang { get; set; }
        public List<DrugDealer> Dealers = new List<DrugDealer>();
        /// <summary>
        /// Serialized and starting at zero, so the first Update restocks as soon as
        /// Main.CurrentTime is past zero.
        /// </summary>
        private TimeSpan LastRestockTime = TimeSpan.Zero;
        private TimeSpan RestockInterval = TimeSpan.Zero;

        /// <summary>
        /// Not serialized; Load resets LastRefreshTime to the current time, so the first integrity
        /// update after loading only counts time since the load.
        /// </summary>
        [NonSerialized]
        private TimeSpan LastRefreshTime = TimeSpan.Zero;
        [NonSerialized]
        private TimeSpan RefreshInterval = TimeSpan.Zero;

        [NonSerialized]
        private TurfWar turfWar;
        public float Integrity { get; set; }
        private const int KillHistoryLimit = 10;
        /// <summary>
        /// Non-zero only below 100 integrity, for example 10 members at 50 integrity gives 500.
        /// </summary>
        public int Attrition => Integrity < 100f ? (int)(Members * Integrity) : 0;
        /// <summary>
        /// Integrity lost per kill, for example 200 / 20 max members * 2 = 20, so ten kills take a
        /// full turf to zero.
        /// </summary>
        public float KillPenalty => MaxIntegrity / MaxMembers * KillMultiplier;
        public int Members { get; set; }
        public bool PlayerTerritory { get; set; } = false;
        public float GeneratedIncome { get; set; }
        /// <summary>
        /// Target hustle for the turf, for example 20 members * 0.015 = 0.3; it shrinks as members
        /// die.
        /// </summary>
        private float TotalHustle => Members * EconomyRatio;
        /// <summary>
        /// Dealer hustle relative to the target. RestockDealers keeps adding dealers while this is
        /// below TotalHustle, so with a target of 0.3 it stops once the dealers' Hustle adds up to
        /// at least 0.09.
        /// </summary>
        private float CurrentRawHustle => Dealers.Sum(val => val.Hustle) / TotalHustle;
        private float CurrentAdjustedHustle => Dealers.Sum(val => val.CurrentHustle) / TotalHustle;
        /// <summary>
        /// Divides the adjusted hustle in UpdateIntegrity, for example 0.3 * 0.9 = 0.27.
        /// </summary>
        private float UpkeepCosts => TotalHustle * UpkeepMultiplier;
        public Vector3[] OccupiedPositions => Dealers.Select(val => val.Position).ToArray();
        /// <summary>
        /// Most recent killer gangs, capped at KillHistoryLimit entries, used to pick who takes the
        /// turf outside a turf war.
        /// </summary>
        private List<Gang> killHistory = new List<Gang>();

        /// <summary>
        /// Setting this toggles the blip of every turf in Main.Turves, so each turf needs a Blip,
        /// which Load creates only when the XML has a Blips node.
        /// </summary>
        public static bool ShowBlips
        {
            get { return blipsEnabled; }
            set
            {
                foreach (var turf in Main.Turves)
                {
                    turf.Blip.Toggle(value);
                }
                blipsEnabled = value;
            }
        }
        private static bool blipsEnabled = true;

        // Determines if this turf is rival or not
        public bool IsRivalTurf => Gang != Main.PlayerGang;

        private static Ped Player => Game.Player.Character;
        private static Random Random => Main.Random;
        /// <summary>
        /// Reads the name, owning gang and member count from a Turf node. The gang name must match
        /// one of gangs, because the turf is added straight to that gang's Turves; integrity starts
        /// full and MaxMembers equals the starting members.
        /// </summary>
        public Turf(XmlNode turfNode, Gang[] gangs)
        {
            Name = turfNode.Attributes["Name"].Value;

            XmlNode gangNode = turfNode.SelectSingleNode("Gang");
            string gangName = gangNode.Attributes["Name"].Value;

            Gang = gangs.FirstOrDefault(g => g.Name == gangName);

            Members = int.Parse(gangNode["Members"].InnerText);

            MaxMembers = Members;
            Integrity = MaxIntegrity;

            XmlNode polyNode = turfNode.SelectSingleNode("Polygon");
            if (polyNode != null)
            {
                Area = new PolygonArea(polyNode);
            }
            Dealers = new List<DrugDealer>();

            Gang.Turves.Add(this);

        }
        /// <summary>
        /// Finds the node in turves.xml whose Name matches and rebuilds the area, MaxMembers and
        /// blip; the saved Members value is kept. It then creates the trespass handler and reloads
        /// each saved dealer.
        /// </summary>
        public void Load()
        {
            XmlDocument configuration = new XmlDocument();
            configuration.Load(@"scripts/RespectMoneyPower/turves.xml");

            XmlNodeList turvesNodes = configuration.SelectNodes("//Turf");
            foreach (XmlNode turfNode in turvesNodes)
            {
                string turfName = turfNode.Attributes["Name"].Value;

                if (turfName == Name)
                {
                    XmlNode areaNode = turfNode.SelectSingleNode("Polygon");
                    Area = new PolygonArea(areaNode);

                    XmlNode gangNode = turfNode.SelectSingleNode("Gang");

                    MaxMembers = int.Parse(gangNode["Members"].InnerText, CultureInfo.InvariantCulture);

                    XmlNode blipsNode = turfNode.SelectSingleNode("Blips");
                    if (blipsNode != null)
                    {
                        Blip = new TurfBlip(blipsNode, Gang.BlipColor);
                    }
                    break;
                }
            }
            LastRefreshTime = Main.CurrentTime;

            trespassHandler = new TrespassHandler(this);
            foreach (DrugDealer dealer in Dealers)
            {
                dealer.Load();
            }
        }
        /// <summary>
        /// Must run after the area exists, because RestockDealers picks zones by proximity to Area.
        /// </summary>
        public void Initialize()
        {
            turfWar = new TurfWar(this);
            turfWar.InitializeObjectives();
            RestockDealers();
        }
        public void Update()
        {
            turfWar.Update();

            // Trespassing is checked only outside turf wars, when the player has a gang, the turf
            // belongs to another gang and that gang's attitude to the player is zero or lower.
            if (!TurfWar.Active && Main.PlayerGang != null && IsRivalTurf && Gang.PlayerRelationship.Attitude <= 0)
            {
                trespassHandler.Update();
            }
            ProcessTakeover();

            TimeSpan currentTime = Main.CurrentTime;
            // Minutes are turned into days, so a 60-minute gap passes 60 / 1440 ≈ 0.042 days to
            // UpdateIntegrity.
            if (currentTime - LastRefreshTime > RefreshInterval)
            {
                // Calculate elapsed time
                TimeSpan elapsed = currentTime - LastRefreshTime;

                // Convert elapsed time to days
                float elapsedDays = (float)elapsed.TotalMinutes / 1440;

                // Update integrity of the turf
                UpdateIntegrity(elapsedDays);

                // Set the last refresh time to the current time
                LastRefreshTime = currentTime;

                // Generate a random refresh interval between 30 and 90 minutes
                int intervalMinutes = Random.Next(30, 91);
                RefreshInterval = TimeSpan.FromMinutes(intervalMinutes);
            }

            // Random.Next(4, 6) gives 4 or 5, so the next restock comes 4 or 5 hours later.
            if (currentTime - LastRestockTime > RestockInterval)
            {
                RestockDealers();

                // Set the next restock time
                LastRestockTime = currentTime;

                // Generate a random interval between 4 and 5 hours
                int intervalHours = Random.Next(4, 6);
                RestockInterval = TimeSpan.FromHours(intervalHours);
            }

            // Dead dealers and their blips are deleted first and only then removed from the list,
            // because the Where query is evaluated while Dealers is still intact.
            var deadDealers = Dealers.Where(d => d.IsDead);
            if (deadDealers.Any())
            {
                foreach (DrugDealer dealer in deadDealers)
                {
                    dealer.Delete();
                    if (dealer.Blip != null)
                    {
                        dealer.Blip.Delete();
                    }
                }
            }
            Dealers.RemoveAll(d => d.IsDead);
        }
        /// <summary>
        /// Growth per call is adjusted hustle / upkeep * days * EconomicFactor * 200. With 20
        /// members, an upkeep of 0.27 and dealer CurrentHustle adding up to 0.09 (adjusted 0.3),
        /// one day adds 0.3 / 0.27 * 0.3 * 200 ≈ 66.7 integrity before clamping.
        /// </summary>
        public void UpdateIntegrity(float deltaTime)
        {
            // Calculate growth based on active hustle and vigor
            float growth = CurrentAdjustedHustle / UpkeepCosts * deltaTime;
            growth *= EconomicFactor * MaxIntegrity;

            // Update integrity
            Integrity += growth;

            // Clamp integrity between MIN and MAX
            Integrity = Math.Max(MinIntegrity, Math.Min(MaxIntegrity, Integrity));

            // Update income of your gang.
            if (PlayerTerritory)
            {
                // Accrues only on player-owned turfs, for example 20 members * 200 * 1 day = 4000.
                GeneratedIncome += Members * IncomePerMember * deltaTime;
            }
        }
        /// <summary>
        /// Besides adding dealers up to the hustle target, a turf at full integrity that has lost
        /// members may regain one member per restock.
        /// </summary>
        private void RestockDealers()
        {
            // A turf with no members left gets no dealers; otherwise each new dealer raises
            // CurrentRawHustle. It also needs at least one playable zone.
            while (Members > 0 && CurrentRawHustle < TotalHustle)
            {
                Zone zone = WeightedRandomSelection();
                DrugDealer newDealer = new DrugDealer(Gang, zone);
                Dealers.Add(newDealer);
            }
            if (Integrity == MaxIntegrity && Members < MaxMembers)
            {
                if (Main.Probability(20))
                {
                    Members++;
                }
            }
        }
        // Makes weighted random selection among the playable zones,
        // which takes proximity to the turf, demand and probability into consideration.
        private Zone WeightedRandomSelection()
        {
            // Zones with no cached positions are left out. Each remaining zone is weighted by
            // unmet demand, proximity to this turf and a random factor from 0.80 to 1.19; the
            // weights are then normalized and one zone is picked by cumulative probability. With
            // weights 3 and 1 (0.75 and 0.25), a roll of 0.6 picks the first zone and 0.9 the
            // second.
            List<(Zone, float)> weightedZones = new List<(Zone, float)>();
            var filteredZones = Main.PlayableZones.Where(x => x.PositionCache.Any());
            foreach (Zone zone in filteredZones)
            {
                // Increasing weight by proximity
                float proximityFactor = Area.CalculateProximityFactor(zone.Area);

                // Increasing weight by chance factor
                float probabilityFactor = Random.Next(80, 120) * 0.01f;

                // Final weight calculation
                float weight = zone.UnmetDemand * proximityFactor * probabilityFactor;

                weightedZones.Add((zone, weight));
            }
            float totalWeight = weightedZones.Sum(pair => pair.Item2);

            for (int i = 0; i < weightedZones.Count; i++)
            {
                var (item, weight) = weightedZones[i];
                weightedZones[i] = (item, weight / totalWeight);
            }
            float randomNumber = (float)Random.NextDouble();

            var cumulativeProbability = 0.0f;

            foreach (var (item, probability) in weightedZones)
            {
                cumulativeProbability += probability;
                if (randomNumber <= cumulativeProbability)
                {
                    return item;
                }
            }
            // Reached only when rounding leaves the cumulative sum just below the roll; the last
            // zone is returned.
            return weightedZones.Last().Item1;
        }
        /// <summary>
        /// Each kill removes one member and KillPenalty integrity, clamped at zero, and passes the
        /// kill to the turf war; either drop can trigger a takeover on the next Update.
        /// </summary>
        public void ProcessKill(bool playerKill, Gang killerGang)
        {
            Members -= 1;
            Integrity -= KillPenalty;
            Integrity = Math.Max(MinIntegrity, Math.Min(MaxIntegrity, Integrity));

            // Counting player kills
            turfWar.ProcessKill(playerKill);

            if (killerGang != null)
            {
                // Once the list passes ten entries the oldest is removed, so only the latest ten
                // kills decide the majority.
                killHistory.Add(killerGang);

                // Limiting the history based on the constant set
                if (killHistory.Count > KillHistoryLimit)
                {
                    killHistory.RemoveAt(0);
                }
            }
        }
        private void ProcessTakeover()
        {
            if (Integrity == MinIntegrity || Members < 1)
            {
                // During an active turf war the player's gang always takes the turf; otherwise the
                // turf changes hands only if a killer gang has been recorded.
                Gang takeoverGang = TurfWar.Active ? Main.PlayerGang : DetermineMajorityGang();

                if (takeoverGang != null)
                {
                    Takeover(takeoverGang);
                }
            }
        }
        private Gang DetermineMajorityGang()
        {
            // With no recorded kills there is no taker, and the turf stays with its owner even at
            // zero integrity.
            if (killHistory.Count == 0) return null;

            Dictionary<Gang, int> counter = new Dictionary<Gang, int>();
            foreach (Gang killer in killHistory)
            {
                if (!counter.ContainsKey(killer))
                {
                    counter[killer] = 0;
                }
                counter[killer]++;
            }

            return counter.OrderByDescending(k => k.Value).FirstOrDefault().Key;
        }
        /// <summary>
        /// Moves the turf to the new gang: the old members flee, the turf war stops and the turf is
        /// reset to full strength under its new owner, with a notification when the player's gang
        /// wins.
        /// </summary>
        private void Takeover(Gang gang)
        {
            Gang.Turves.Remove(this);
            // Find all peds who are members of this turf
            var gangMembers =
                PedHandler.PedTurfMapping
                .Where(kv => kv.Value == this)
                .Select(kv => kv.Key);

            foreach (var memberPed in gangMembers)
            {
                // Skipping player
                if (memberPed == Player)
                {
                    continue;
                }

                // If the player's gang conquers the turf, members flee from the player.
                // Otherwise they flee from where they are.
                if(gang == Main.PlayerGang)
                {
                    // A duration of -1 makes the flee task open-ended; the two flags below stop
                    // the members from dropping it or reacting to events.
                    memberPed.Task.FleeFrom(Player, -1);
                }
                else
                {
                    memberPed.Task.FleeFrom(memberPed.Position, -1);
                }

                memberPed.KeepTaskWhenMarkedAsNoLongerNeeded = true;
                memberPed.BlockPermanentEvents = true;
            }
            // The turf war is stopped while Gang still refers to the losing gang.
            turfWar.StopTurfWar();

            Gang = gang;
            Gang.Turves.Add(this);

            // The new owner starts with a full turf: max members, full integrity, no dealers and no
            // kill history, so the next restock builds a new dealer set.
            Members = MaxMembers; // Reset members count.

            // Delete old dealers
            foreach (DrugDealer dealer in Dealers)
            {
                dealer.Delete();
            }
            Dealers = new List<DrugDealer>(); // Clear dealers
            Integrity = MaxIntegrity;
            killHistory.Clear();

            // Requires the Blip created in Load.
            Blip.Color = Gang.BlipColor;

            if (gang == Main.PlayerGang)
            {
                PlayerTerritory = true;

                string message = Main.GenerateDialogue("Takeover", Main.PlayerGang.Ethnicity, new object[] { Name });
                Main.IconNotification(string.Empty, "Boss", "~bold~TAKEOVER~bold~", message, false, false);

                BigMessage instance = new BigMessage("~y~TERRITORY CAPTURED~w~", $"{Name} is now under your gang's control.");

                UI.ShowBigMessage(instance);
            }
        }
        /// <summary>
        /// Returns the position of a randomly selected peds,
        /// which are not vehicle drivers or on foot because of triggering the situation
        /// </summary>
        /// Fixed by restricting the ped to be on the road, otherwise it'll give Vector3.Zero
        public Vector3 GetVulnerablePosition()
        {
            // Picks a position near one on-foot ped of this turf's gang inside the area, excluding
            // script entities; on the player's own turf the player is added when at least one such
            // ped exists. Peds nearer a road weigh more (2 m away gives 0.5, 10 m gives 0.1), and
            // the result is a road position near the chosen ped, or Vector3.Zero when no ped
            // qualifies.
            float totalWeight;
            var eligiblePeds = World.GetAllPeds(Gang.PedModels)
                .Where(p => !Main.ScriptEntities.Contains(p) && !p.IsInVehicle() && Area.Contains((Vector2)p.Position))
                .ToList();

            if (!IsRivalTurf && eligiblePeds.Any())
            {
                eligiblePeds.Add(Game.Player.Character);
            }

            if (eligiblePeds.Any())
            {
                var weightedPeds = eligiblePeds.Select(p =>
                {
                    Vector3 roadPos = World.GetNextPositionOnStreet(p.Position);
                    if (roadPos != Vector3.Zero)
                    {
                        float weight = 1f / p.Position.DistanceTo(roadPos);
                        return (p, weight);
                    }
                    else
                    {
                        // A ped with no street position found still gets a small weight, so it can
                        // be chosen, only rarely.
                        return (p, 0.01f); // Replacing values from Vector3.Zero
                    }
                });

                // Sum all weights to get the total weight
                totalWeight = weightedPeds.Sum(pair => pair.Item2);
                // Normalize weights
                var normalizedWeightedPeds = weightedPeds.Select(pair => (pair.Item1, pair.Item2 / totalWeight));

                // Generate a random number between 0 and 1
                var randomNumber = (float)Main.Random.NextDouble();

                // Initialize the cumulative probability
                var cumulativeProbability = 0.0f;

                // Loop through each player and their respective probability
                // If the random number falls within the range of the current cumulative probability,
                // select the corresponding player and break the loop
                foreach (var (ped, probability) in normalizedWeightedPeds)
                {
                    cumulativeProbability += probability;
                    if (randomNumber <= cumulativeProbability)
                    {
                        // Returns a road node near the chosen ped rather than the ped's own
                        // position.
                        return Main.GetNextPositionOnStreet(ped.Position, Main.Nodetype.Road, false);
                    }
                }
            }
            // Also reached if rounding leaves the cumulative sum below the roll.
            return Vector3.Zero;
        }
    }
}

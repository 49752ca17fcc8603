/*
 * Models one gang. Its name, respect, turfs and attitudes toward the player and other gangs are
 * the serialized state. Its models, colors, description and game relationship group are read from
 * the matching Gang element of gangs.xml when it is constructed. Members it spawns are tracked in
 * the static PedGangMapping, and the gang adds itself to Main.ObjectPool as an IProcessable. Once
 * a second, Process sweeps that set: it drops peds that are gone or dead, applies kill
 * consequences to relationships, respect and turfs, and offers idle player-gang members to
 * missions. It also hands the set to Dispatch when this is a non-player gang whose attitude toward
 * the player is zero or below. The spawning helpers create and configure peds and vehicles, arm
 * them with weighted random weapons and pick mission target gangs weighted by distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GTA;
using GTA.Math;
using GTA.Native;
using System.Drawing;
using RespectMoneyPower.Logic;
using BehavioursFramework;

namespace RespectMoneyPower.Models
{
    /// <summary>
    /// Fields marked NonSerialized are filled from gangs.xml through Initialize and LoadFromXmlNode
    /// rather than from stored data.
    /// </summary>
    [Serializable]
    public class Gang : IProcessable
    {
        [NonSerialized] public string AbbreviatedName;
        [NonSerialized] public string Description;
        [NonSerialized] public Ethnicity Ethnicity;
        [NonSerialized] public RelationshipGroup RelationshipGroup;
        [NonSerialized] public Model[] PedModels;
        [NonSerialized] public Model[] VehicleModels;
        [NonSerialized] public Color Color;
        [NonSerialized] public Color MarkerColor;
        [NonSerialized] public BlipColor BlipColor;
        [NonSerialized] public Dispatch Dispatch;
        /// <summary>
        /// Gates Process so its work runs at most once per 1000 ms window.
        /// </summary>
        [NonSerialized] private GameTimer timer;


        public string Name { get; private set; }
        public float Respect { get; set; }
        public List<Turf> Turves { get; set; } = new List<Turf>();

        /// <summary>
        /// Sums Members over all turfs, so a gang with no turfs reports 0.
        /// </summary>
        public int TotalMembers => Turves.Sum(t => t.Members);
        /// <summary>
        /// Mean members per turf, for example turfs with 4 and 8 members give 6.
        /// </summary>
        public float Power => (float)Turves.Average(t => t.Members);

        /// <summary>
        /// Membership is decided by model alone, so any ped using one of this gang's models counts,
        /// whether or not it was spawned through ConfigurePed.
        /// </summary>
        public bool IsMember(Ped ped) => PedModels.Contains(ped.Model);

        /// <summary>
        /// Static and shared by every gang. Each gang's set is created in Initialize, and
        /// HandleDeadPed walks the keys to reach every other gang.
        /// </summary>
        [NonSerialized] public static Dictionary<Gang, HashSet<Ped>> PedGangMapping = new Dictionary<Gang, HashSet<Ped>>();

        /// <summary>
        /// Attitude of this gang toward the player. Process uses it to decide whether Dispatch
        /// runs.
        /// </summary>
        public Relationship PlayerRelationship = new Relationship();
        /// <summary>
        /// Attitude of this gang toward each other gang. Entries are created on demand in
        /// HandleDeadPed.
        /// </summary>
        public Dictionary<Gang, Relationship> Relationship = new Dictionary<Gang, Relationship>();

        /// <summary>
        /// Subtracted from Main.PlayerRespect when the player kills a non-rival while having a
        /// gang. It is also used as the starting Respect.
        /// </summary>
        const float KILL_PENALTY = 0.005f;
        /// <summary>
        /// Added to Main.PlayerRespect when the player kills a rival gang member.
        /// </summary>
        const float KILL_AWARD = 0.01f;

        public Gang(string name) 
        {
            // Name must be set before Initialize, because Initialize selects the XML element whose
            // Name attribute matches it.
            Name = name;
            Respect = KILL_PENALTY;
            Initialize();
        }

        public Model RandomModel
        {
            get
            {
                // Only male models other than Car3Guy1 are eligible. Random.Next(n) returns an
                // index from 0 to n-1.
                Model[] maleModels = PedModels.Where(m => m.IsMalePed && m != (Model)PedHash.Car3Guy1).ToArray();
                return maleModels[Random.Next(maleModels.Length)];
            }
        }
        public Model RandomVehicle => VehicleModels[Random.Next(VehicleModels.Length)];

        /// <summary>
        /// Weights are relative: the total is 160, so a Pistol comes up 60 times in 160 on average.
        /// </summary>
        private static readonly (WeaponHash, int)[] WeaponWeights = new (WeaponHash, int)[]
        {
            (WeaponHash.Pistol, 60),
            (WeaponHash.MachinePistol, 35),
            (WeaponHash.MicroSMG, 40),
            (WeaponHash.APPistol, 25)
        };
        /// <summary>
        /// Weights for the heavy set total 190, so each SMG type has a 50 in 190 chance.
        /// </summary>
        private static readonly (WeaponHash, int)[] HeavyWeaponWeights = new (WeaponHash, int)[]
        {
            (WeaponHash.MicroSMG, 50),
            (WeaponHash.SMG, 50),
            (WeaponHash.AssaultRifle, 40),
            (WeaponHash.CompactRifle, 25),
            (WeaponHash.CarbineRifle, 25)
        };

        public void AssignTurf(Ped ped) => PedHandler.AssignTurfToPed(ped, this);
        public Model GetRandomPedModel() => PedModels[Random.Next(PedModels.Length)];
        public Model GetRandomVehicleModel() => VehicleModels[Random.Next(VehicleModels.Length)];

        /// <summary>
        /// Shares the single Random instance held by Main.
        /// </summary>
        private static Random Random => Main.Random;

        public void Initialize()
        {
            timer = new GameTimer(1000);
            // Replaces this gang's ped set, so calling Initialize again forgets peds tracked
            // before.
            PedGangMapping[this] = new HashSet<Ped>();

            Dispatch = new Dispatch(this);

            XmlDocument doc = new XmlDocument();
            // Every gang loads the whole file and keeps only the element with its own Name. If
            // none matches, LoadFromXmlNode never runs and the models and relationship group stay
            // unset.
            doc.Load("scripts/RespectMoneyPower/gangs.xml");
            var gangNodes = doc.SelectNodes("//Gang");
            foreach (XmlNode gangNode in gangNodes)
            {
                var name = gangNode.Attributes["Name"].Value;
                if (name == Name)
                {
                    LoadFromXmlNode(gangNode);
                }
            }
            // Registers the gang as an IProcessable in Main.ObjectPool.
            Main.ObjectPool.Add(this);
        }

        private void InitializeRelationships(XmlNode relationshipGroupNode)
        {
            // Creates the game group named MOD_GANG_ plus the upper-cased abbreviation, so
            // AbbreviatedName must already be loaded, as LoadFromXmlNode ensures. The gang then
            // respects its own group and is neutral toward the player's current group.
            RelationshipGroup = World.AddRelationshipGroup("MOD_GANG_" + AbbreviatedName.ToUpperInvariant());
            RelationshipGroup.SetRelationshipBetweenGroups(RelationshipGroup, GTA.Relationship.Respect, false);
            RelationshipGroup.SetRelationshipBetweenGroups(Game.Player.Character.RelationshipGroup, GTA.Relationship.Neutral, false);

            // The element text is a comma- or space-separated list. Each entry is either a numeric
            // group hash or a RelationshipGroupHash name, and Enum.Parse throws on an unknown
            // name.
            string[] hateRelations = relationshipGroupNode.InnerText.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string relation in hateRelations)
            {
                RelationshipGroup relationHash;

                if (int.TryParse(relation, out int groupHash))
                {
                    relationHash = (RelationshipGroup)groupHash;
                }
                else
                {
                    relationHash = (RelationshipGroup)(RelationshipGroupHash)Enum.Parse(typeof(RelationshipGroupHash), relation);
                }

                // The final true applies the relationship in both directions, so each listed group
                // and the gang set Respect toward each other.
                RelationshipGroup.SetRelationshipBetweenGroups(relationHash, GTA.Relationship.Respect, true);
            }

            // A further fixed group hash also gets mutual Respect with the gang.
            RelationshipGroup.SetRelationshipBetweenGroups((RelationshipGroup)1378588234, GTA.Relationship.Respect, true);

            // The remaining animal settings are one-way, passing false. The groups in petsGroup
            // and chickenGroup Like the gang, while collieGroup, deerGroup and cougarGroup Hate
            // it.
            RelationshipGroup petsGroup = (RelationshipGroup)"DOMESTIC_ANIMAL";
            petsGroup.SetRelationshipBetweenGroups(RelationshipGroup, GTA.Relationship.Like, false);

            RelationshipGroup collieGroup = (RelationshipGroup)2078959127;
            collieGroup.SetRelationshipBetweenGroups(RelationshipGroup, GTA.Relationship.Hate, false);

            RelationshipGroup deerGroup = (RelationshipGroup)"DEER";
            deerGroup.SetRelationshipBetweenGroups(RelationshipGroup, GTA.Relationship.Hate, false);

            RelationshipGroup cougarGroup = (RelationshipGroup)RelationshipGroupHash.Cougar;
            cougarGroup.SetRelationshipBetweenGroups(RelationshipGroup, GTA.Relationship.Hate, false);

            RelationshipGroup chickenGroup = (RelationshipGroup)1157867945;
            chickenGroup.SetRelationshipBetweenGroups(RelationshipGroup, GTA.Relationship.Like, false);
        }

        /// <summary>
        /// Abbreviation, Ethnicity, Description, RelationshipGroup, BlipColor and MarkerColor must
        /// all be present, since each is read through the element indexer without a null check.
        /// </summary>
        public void LoadFromXmlNode(XmlNode node)
        {
            AbbreviatedName = node["Abbreviation"].InnerText;
            Ethnicity = (Ethnicity)Enum.Parse(typeof(Ethnicity), node["Ethnicity"].InnerText);
            Description = node["Description"].InnerText;

            // Load relationship group
            var relationshipGroupNode = node["RelationshipGroup"];
            InitializeRelationships(relationshipGroupNode);

            // Color parsing
            var colorNode = node["Color"];
            // A named Color takes precedence over ColorRGB. With neither element, Color keeps its
            // default value.
            if (colorNode != null)
            {
                Color = Color.FromName(colorNode.InnerText);
            }
            else
            {
                var colorNodeRGB = node["ColorRGB"];
                if (colorNodeRGB != null)
                {
                    // ColorRGB reads R, G and B attributes, and FromArgb(r, g, b) makes the color
                    // fully opaque. For example, R=255 G=0 B=0 gives opaque red.
                    int r = int.Parse(colorNodeRGB.Attributes["R"].InnerText);
                    int g = int.Parse(colorNodeRGB.Attributes["G"].InnerText);
                    int b = int.Parse(colorNodeRGB.Attributes["B"].InnerText);
                    Color = Color.FromArgb(r, g, b);
                }
            }
            // BlipColor is given as a number and cast directly to the enum.
            BlipColor = (BlipColor)int.Parse(node["BlipColor"].InnerText);
            MarkerColor = Color.FromName(node["MarkerColor"].InnerText);

            // Peds
            var pedModels = new List<Model>();
            var pedModelNodes = node.SelectNodes("PedModels/PedHash");
            foreach (XmlNode modelNode in pedModelNodes)
            {
                // Each PedHash entry must be a PedHash enum name. Numbers are not accepted here,
                // unlike for vehicles.
                pedModels.Add((PedHash)Enum.Parse(typeof(PedHash), modelNode.InnerText));
            }
            PedModels = pedModels.ToArray();

            // Vehicles
            var vehicleModels = new List<Model>();
            var vehicleModelNodes = node.SelectNodes("VehicleModels/VehicleHash");
            foreach (XmlNode modelNode in vehicleModelNodes)
            {
                // Vehicle entries may be a raw numeric model hash or a VehicleHash name.
                if (int.TryParse(modelNode.InnerText, out int modelHash))
                {
                    vehicleModels.Add((Model)modelHash);
                }
                else
                {
                    vehicleModels.Add((VehicleHash)Enum.Parse(typeof(VehicleHash), modelNode.InnerText));
                }
            }
            VehicleModels = vehicleModels.ToArray();
        }

        public void Process()
        {

            // Process is called often, but the body only runs once the timer ends. Wait(1000) then
            // opens the next one-second window.
            if (timer.Ended)
            {
                ProcessPeds();

                if (this != Main.PlayerGang)
                {
                    // Dispatch only acts for non-player gangs that are neutral or hostile toward
                    // the player.
                    if (PlayerRelationship.Attitude <= 0f)
                    {
                        Dispatch.Update(PedGangMapping[this]);
                    }
                }
                timer.Wait(1000);
            }
        }

        private void ProcessPeds()
        {
            HashSet<Ped> gangPeds = PedGangMapping[this];
            // Removals are collected and applied after the loop, because removing from the HashSet
            // while enumerating it would throw InvalidOperationException.
            List<Ped> deadPeds = new List<Ped>();

            bool isPlayerGang = this == Main.PlayerGang;

            foreach (Ped ped in gangPeds)
            {
                if (!ped.Exists() || ped.IsDead)
                {
                    deadPeds.Add(ped);
                    // Peds that no longer exist are dropped silently. Only existing dead peds get
                    // kill handling, and removal right after ensures each death is handled once.
                    if (ped.Exists() && ped.IsDead)
                    {
                        HandleDeadPed(ped);
                    }

                    continue;
                }

                // Idle, on-foot player-gang members without config flag 68 set are offered to the
                // mission handler while missions may spawn.
                if (isPlayerGang && MissionHandler.CanSpawnMissions && !ped.GetConfigFlag((PedConfigFlagToggles)68) && !ped.IsInVehicle() && ped.IsIdle)
                {
                    Main.MissionHandler.TryMission(ped);
                }
            }

            foreach (var deadPed in deadPeds)
            {
                PedGangMapping[this].Remove(deadPed);
            }
        }

        private void HandleDeadPed(Ped deadPed)
        {
            Gang killerGang=null;
            Ped killerPed = null;
            // Deaths whose Killer is not a Ped skip all relationship, respect and turf effects.
            if (deadPed.Killer is Ped killerEntity)
            {
                killerPed = killerEntity;
                bool playerKill = false;
                if (killerPed == Game.Player.Character)
                {
                    playerKill = true;
                    // After a player kill, this gang records MemberKilled at full magnitude. Every
                    // other gang records an allied or rival event scaled by |attitude|/100; for
                    // example, attitude -40 gives RivalMemberKilled at 0.4. A gang with attitude
                    // exactly 0 records nothing.
                    PlayerRelationship.RecordEvent(AttitudeEventType.MemberKilled, 1f);

                    foreach (var otherGang in PedGangMapping.Keys)
                    {
                        if (otherGang == this) continue;

                        var relationship = otherGang.PlayerRelationship;
                        var magnitude = Math.Abs(relationship.Attitude) / 100f;
                        if (relationship.Attitude > 0)
                        {
                            relationship.RecordEvent(AttitudeEventType.AlliedMemberKilled, magnitude);
                        }
                        else if (relationship.Attitude < 0)
                        {
                            relationship.RecordEvent(AttitudeEventType.RivalMemberKilled, magnitude);
                        }
                    }

                    if (Main.IsRivalGangMember(deadPed))
                    {
                        Main.PlayerRespect += KILL_AWARD;
                    }
                    else if (Main.PlayerGang != null)
                    {
                        Main.PlayerRespect -= KILL_PENALTY;
                        
                    }
                }
                else if (Main.IsGangPed(killerPed) && (killerGang = Main.GetModelGang(killerPed.Model)) != null && killerGang != this )
                {
                    // This branch covers kills by another gang's ped, where the gang is found by
                    // model. If the killer belongs to the player's crew, that member gets the kill
                    // and playerKill is set, so the turf treats it as a player kill.
                    if (Main.PlayerCrew.Peds.Contains(killerPed))
                    {
                        var killer = Main.PlayerCrew.Peds.FirstOrDefault(p => p == killerPed);
                        if (killer != null)
                        {
                            var member = Main.PlayerCrew.Members.FirstOrDefault(m => m.Ped == killer);
                            member.AddKill();
                            playerKill = true;
                        }
                    }
                    // This gang's attitude toward the killer gang is created on first use and then
                    // takes a MemberKilled event.
                    if (!Relationship.TryGetValue(killerGang, out Relationship ourRelationship))
                    {
                        ourRelationship = new Relationship();
                        Relationship[killerGang] = ourRelationship;
                    }

                    ourRelationship.RecordEvent(AttitudeEventType.MemberKilled, 1f);

                    // Third-party gangs update their view of the victim's gang, scaled by their
                    // current attitude toward it, as in the player branch.
                    foreach (var otherGang in PedGangMapping.Keys)
                    {
                        if (otherGang != this && otherGang != killerGang)
                        {
                            if (!otherGang.Relationship.TryGetValue(this, out Relationship relationship))
                            {
                                relationship = new Relationship();
                                otherGang.Relationship[this] = relationship;
                            }

                            var magnitude = Math.Abs(relationship.Attitude) / 100f;
                            if (relationship.Attitude > 0f)
                            {
                                relationship.RecordEvent(AttitudeEventType.AlliedMemberKilled, magnitude);
                            }
                            else if (relationship.Attitude < 0f)
                            {
                                relationship.RecordEvent(AttitudeEventType.RivalMemberKilled, magnitude);
                            }
                        }
                    }
                }

                // Unarmed kills stop here, after the relationship effects but before any turf
                // changes.
                if (deadPed.CauseOfDeath == WeaponHash.Unarmed)
                {
                    return;
                }

                Turf deadPedTurf = Main.GetPedTurf(deadPed);
                Gang killerPedGang = null;
                killerPedGang = Main.GetModelGang(killerPed.Model);

                Turf killerPedTurf = Main.GetPedTurf(killerPed);

                if (killerPedTurf != null)
                {
                    // The killer's current turf gains 2 integrity whoever owns it.
                    killerPedTurf.Integrity += 2;
                }

                // The victim's turf only processes the kill when that turf belongs to this gang.
                if (deadPedTurf != null && deadPedTurf.Gang == this)
                {
                    deadPedTurf.ProcessKill(playerKill, killerPedGang);
                }
            }
        }

        #region Spawning
        public static bool GetPedGang(Ped ped, out Gang gang)
        {
            // The gang is found by model across Main.Gangs. If two gangs share a model, the first
            // in the list wins.
            gang = Main.Gangs.FirstOrDefault(g => g.PedModels.Contains(ped.Model));
            return gang != null;
        }

        /// <summary>
        /// Every spawned member passes through here. It gets the group, flag 132 on and flag 140
        /// off, a weapon from the light set and a turf. It is then added to PedGangMapping, which
        /// ProcessPeds sweeps, and to Main.ScriptEntities.
        /// </summary>
        public void ConfigurePed(Ped ped)
        {
            ped.RelationshipGroup = RelationshipGroup;
            ped.SetConfigFlag((PedConfigFlagToggles)132, true);
            ped.SetConfigFlag((PedConfigFlagToggles)140, false);

            // Give weapons
            GiveWeapon(ped);

            AssignTurf(ped);
            PedGangMapping[this].Add(ped);
            Main.ScriptEntities.Add(ped);
        }

        public bool CreateVehicle(Vector3 position, float heading, out Vehicle vehicle)
        {
            // Vector3.Zero means no position: nothing is created and false is returned.
            vehicle = position != Vector3.Zero ? World.CreateVehicle(GetRandomVehicleModel(), position, heading) : null;

            if (vehicle == null)
            {
                return false;
            }

            Main.ScriptEntities.Add(vehicle);
            return true;
        }

        public bool CreatePed(Vector3 position, out Ped ped)
        {
            ped = position != Vector3.Zero ? World.CreatePed(GetRandomPedModel(), position) : null;

            if (ped == null)
            {
                return false;
            }

            ConfigurePed(ped);
            return true;
        }

        public bool CreatePedOnSeat(Vehicle vehicle, VehicleSeat seat, out Ped ped)
        {
            ped = null;

            if (vehicle == null)
            {
                return false;
            }

            // The ped is spawned at the vehicle's position and then placed into the seat.
            ped = World.CreatePed(GetRandomPedModel(), vehicle.Position);

            if (ped == null)
            {
                return false;
            }

            ConfigurePed(ped);
            ped.SetIntoVehicle(vehicle, seat);
            return true;
        }

        // Method to create and configure passengers for a vehicle
        public bool CreatePassengers(Vehicle vehicle, out List<Ped> peds)
        {
            peds = new List<Ped>();

            if (vehicle == null)
            {
                return false;
            }

            // The driver is created first, then up to three passengers in any free seat. For
            // example, capacity 1 yields a driver plus one passenger. The call succeeds if at
            // least one ped was created.
            if (CreatePedOnSeat(vehicle, VehicleSeat.Driver, out var driver))
            {
                peds.Add(driver);
            }

            // Create up to 3 passengers
            int passengerCount = Math.Min(vehicle.PassengerCapacity, 3);
            if (passengerCount > 0)
            {                
                for (int i = 0; i < passengerCount; i++)
                {
                    if (CreatePedOnSeat(vehicle, VehicleSeat.Any, out var passenger))
                    {
                        peds.Add(passenger);                        
                    }

                }
            }

            return peds.Count > 0;
        }

        public void GiveWeapon(Ped ped, bool heavy = false)
        {
            // Picks a weapon by walking the cumulative weights. In the light set, a roll of 100
            // passes Pistol (100 >= 60, leaving 40) and MachinePistol (40 >= 35, leaving 5), then
            // lands on MicroSMG (5 < 40). The roll is always below the total, so some entry always
            // matches.
            var weaponSet = heavy ? HeavyWeaponWeights : WeaponWeights;

            // Calculate total weight
            var totalWeight = weaponSet.Sum(pair => pair.Item2);

            // Generate a random value within the total weight range
            var randomWeight = Random.Next(totalWeight);

            // Calculate the cumulative weight and find the weapon corresponding to the random weight
            var weapon = WeaponHash.Unarmed;
            foreach (var pair in weaponSet)
            {
                if (randomWeight < pair.Item2)
                {
                    weapon = pair.Item1;
                    break;
                }
                randomWeight -= pair.Item2;
            }

            if (weapon != WeaponHash.Unarmed)
            {
                // Gives the weapon with 60 rounds.
                ped.Weapons.Give(weapon, 60, false, true);
            }
            if (heavy)
            {
                // Heavy members get armor of 0 to 100 in steps of 20, since Next(0, 6) returns 0
                // to 5.
                ped.Armor = Random.Next(0, 6) * 20;
            }
        }

        /// <summary>
        /// Candidates exclude the player gang and gangs without turfs. Each is weighted by the
        /// inverse distance between a random point of the given turf and a random point of its
        /// first turf, so repeated calls vary. For example, distances 100 and 300 normalize to 0.75
        /// and 0.25.
        /// </summary>
        public Gang GetMissionTargetGang(Turf turf)
        {
            // Get the gangs excluding the player gang
            Gang[] availableGangs = Main.Gangs.Where(x => x != Main.PlayerGang && x.Turves.Any()).ToArray();

            if (!availableGangs.Any())
            {
                return null; // Return null if there are no available gangs
            }

            // Calculate weights for each gang
            var weightedGangs = new List<(Gang gang, double weight)>();
            foreach (var gang in availableGangs)
            {
                // Calculate distance between turf and gang's turf
                double distance = turf.Area.GetRandomPoint().DistanceTo(gang.Turves.First().Area.GetRandomPoint());

                // Calculate weight based on inverse of distance
                double weight = 1 / distance;

                weightedGangs.Add((gang, weight));
            }

            // Normalize weights so they sum up to 1
            double totalWeight = weightedGangs.Sum(x => x.weight);
            var normalizedGangs = weightedGangs.Select(x => (x.gang, weight: x.weight / totalWeight)).ToList();

            // Perform weighted random selection
            double randomValue = Random.NextDouble(); // Random value between 0 and 1
            double cumulativeWeight = 0.0;
            foreach (var gangWeight in normalizedGangs)
            {
                cumulativeWeight += gangWeight.weight;
                if (randomValue < cumulativeWeight)
                {
                    return gangWeight.gang;
                }
            }

            // If no gang selected (shouldn't happen due to floating point precision issues), return the last gang
            return weightedGangs.Last().gang;
        }

        #endregion

        #region Map
        /// <summary>
        /// Blips are gang-colored, 0.75 scale and short-range, and are tracked in Main.Blips.
        /// </summary>
        public Blip CreatePedBlip(Ped ped)
        {
            var blip = ped.AddBlip();
            blip.Color = BlipColor;
            blip.Scale = 0.75f;
            blip.IsShortRange = true;
            Main.Blips.Add(blip);
            return blip;
        }
        #endregion
        public void HandleSellingOnTurf()
        {
            // Each sale on this gang's turf records one full-magnitude event against its attitude
            // toward the player.
            PlayerRelationship.RecordEvent(AttitudeEventType.SellingOnTurf, 1f);
        }
    }
}

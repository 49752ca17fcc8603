/*
 * Runs a gang and drug-dealing mod as a ScriptHookVDotNet script, with one class holding both
 * shared state and the per-tick loop. Static fields load the ini settings, demographics XML,
 * police-call JSON and saved Data when the class is first used. The constructor then builds gang
 * model lookups and drug icons, and registers background processors in the shared ObjectPool.
 * Game-world setup waits until the first tick runs Initialize; after that, each tick updates
 * turfs, pickups, missions, deliveries, vendors and crew, handles input, and then processes the
 * pool, tutorials and UI. Static helpers serve other classes, and OnAborted removes what the mod
 * created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using RespectMoneyPower.Common;
using RespectMoneyPower.Common.Map;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Models;
using RespectMoneyPower.Events;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Triggers;
using Control = GTA.Control;
using Screen = GTA.UI.Screen;
using RespectMoneyPower.Helpers;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Text;
using Armor = RespectMoneyPower.Models.Armor;

namespace RespectMoneyPower
{
    public class Main : Script
    {
        /// <summary>
        /// CallCustomers adds every summoned buyer here, so IsPotentialBuyer rejects that ped on
        /// later calls and it cannot be summoned twice.
        /// </summary>
        public static HashSet<Ped> IgnorePlayer = new HashSet<Ped>(); // Peds to ignore (for deals)
        public static bool IsDelivering = false;
        public static bool CanDeal = true;
        public static readonly SizeF HeadshotSizeDefault = new SizeF(48.6f, 48.6f);
        /// <summary>
        /// Used by CheckForPoliceResponse to find officers near the player; unlike EmergencyModels
        /// it also includes the SWAT model.
        /// </summary>
        public static Model[] PoliceModels = {
            PedHash.Cop01SMY,
            PedHash.Cop01SFY,
            PedHash.Sheriff01SMY,
            PedHash.Sheriff01SFY,
            PedHash.Swat01SMY
        };
        public static Random Random = new Random();
        public static ProcessableObjectPool ObjectPool = new ProcessableObjectPool();
        public static HashSet<Entity> ScriptEntities = new HashSet<Entity>();
        public static List<Blip> Blips = new List<Blip>();
        public static Model[] GangPedModelArray;
        /// <summary>
        /// Checked by IsPotentialBuyer so that police peds are never offered drugs.
        /// </summary>
        public static Model[] EmergencyModels = new Model[]
        {
            PedHash.Cop01SMY,
            PedHash.Cop01SFY,
            PedHash.Sheriff01SMY,
            PedHash.Sheriff01SFY,
        };
        public static readonly Armor[] ArmorTypes = new Armor[]
        {
            new Armor("Super Light Armor", 500, 20),
            new Armor("Light Armor", 1000, 40),
            new Armor("Standard Armor", 1500, 60),
            new Armor("Heavy Armor", 2000, 80),
            new Armor("Very Heavy Armor", 2500, 100)
        };
        /// <summary>
        /// Filled in the constructor with one sprite for each DrugType value from 0 to 7.
        /// </summary>
        public static readonly Dictionary<DrugType, CustomSprite> DrugIcons = new Dictionary<DrugType, CustomSprite>();

        /// <summary>
        /// Keyed by the last three characters of a ped's PedHash name. Each value is (min, max +
        /// 1), so it can go straight into Random.Next as an exclusive upper bound.
        /// </summary>
        private static readonly Dictionary<string, (int, int)> Demographics = LoadDemographicsFromXml(@"scripts/RespectMoneyPower/demographics.xml");
        public static PositionCache PositionCache = PositionCache.Load();
        public static ScriptSettings Configuration = ScriptSettings.Load(@"scripts/RespectMoneyPower.ini");
        public static readonly Data Data = Data.Load();
        /// <summary>
        /// Copied from Data once at load, so AssignPlayerGang must update this field and
        /// Data.PlayerGang together.
        /// </summary>
        public static Gang PlayerGang = Data.PlayerGang;
        /// <summary>
        /// Filled in the constructor from the models of every gang. Gang peds are excluded as
        /// buyers and can be detected as rivals through this set.
        /// </summary>
        public static readonly HashSet<Model> GangPedModelSet = new HashSet<Model>();
        public static AudioPlayer AudioPlayer = new AudioPlayer();
        public static HeadshotHandler Headshots = new HeadshotHandler();
        public static readonly PoliceCallProbability PoliceCallProbability =
            PoliceCallProbability.LoadFromJson(@"scripts/RespectMoneyPower/police_call_chance.json");
        public static MissionHandler MissionHandler = new MissionHandler();
        public static PickupHandler PickupHandler = new PickupHandler();
        public static readonly EventSpawner EventSpawner = new EventSpawner();
        /// <summary>
        /// Computed once, when the class loads, as current game time plus Data.AutosaveInterval.
        /// </summary>
        public static int NextAutosaveTime = Game.GameTime + Data.AutosaveInterval;
        public static bool AutosaveEnabled = Configuration.GetValue<bool>("CONFIG", "AutosaveEnabled", true);

        private static int DrugDealBustChance = Configuration.GetValue<int>("DEALING", "DrugDealBustChance", 10);
        /// <summary>
        /// Parsed with the invariant culture so that "6.0" reads the same whatever the system's
        /// decimal separator is.
        /// </summary>
        private static float DrugPedOfferRadius = float.Parse(Configuration.GetValue<string>("DEALING", "DrugPedOfferRadius", "6.0"), System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// WillBuyDrugs multiplies this by the zone's reputation; with the default of 50 and a
        /// reputation of 1, it adds 50 percentage points.
        /// </summary>
        private static int ReputationChance = Configuration.GetValue<int>("DEALING", "ReputationChance", 50); // chances to buy drugs when you have the maximum amount of respect, minus 0 from no respect

        /// <summary>
        /// Called from OnTick when the context control is released while the inventory can sell. If
        /// any nearby ped qualifies, the player plays the come-here gesture once, and each
        /// qualifying ped is given a BuyerBehaviour in the pool.
        /// </summary>
        private void CallCustomers()
        {
            var customers = World.GetNearbyPeds(Player, DrugPedOfferRadius).Where(p => IsPotentialBuyer(p));
            if (customers.Any())
            {
                // SecondaryTask and UpperBodyOnly let the gesture play over the player's current
                // movement, and a duration of -1 lets the clip run its full length.
                Player.Task.PlayAnimation("gestures@m@standing@casual", "gesture_come_here_soft", 4.0f, -1, AnimationFlags.SecondaryTask | AnimationFlags.UpperBodyOnly);
                foreach (Ped customer in customers)
                {
                    var behaviour = new BuyerBehaviour(customer, null);
                    ObjectPool.Add(behaviour);
                    IgnorePlayer.Add(customer);
                }
            }
        }

        public static List<Ped> GetPotentialBuyers(Ped ped, float radius)
        {
            return World.GetNearbyPeds(ped, radius).Where(p => IsPotentialBuyer(p)).ToList();
        }

        /// <summary>
        /// A buyer must be a living human on foot and not in combat. It must also not be spawned by
        /// the script, not already summoned, and not use a gang or police model.
        /// </summary>
        public static bool IsPotentialBuyer(Ped ped)
        {
            return ped.Model.IsHumanPed && ped.IsAlive && !ped.IsInCombat && !ped.IsInVehicle() && !ScriptEntities.Contains(ped) && !IgnorePlayer.Contains(ped) && !GangPedModelSet.Contains(ped.Model) && !EmergencyModels.Contains(ped.Model);
        }

        /// <summary>
        /// Rolls DrugDealBustChance percent (10 by default). On a hit it plays a sound, shows a
        /// six-second help text, raises the wanted level to at least 3 and returns true.
        /// </summary>
        public static bool VendorBustChance()
        {
            if (Probability(DrugDealBustChance))
            {
                string message = "It's a ~r~bust~w~! The cops are on their way, evade them before it's too late!";
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CHECKPOINT_NORMAL", "HUD_MINI_GAME_SOUNDSET", true);
                Screen.ShowHelpText(message, 6000, false, false);
                // Only raises the wanted level; a level already at 3 or higher is left as it is.
                if (Game.Player.WantedLevel < 3)
                {
                    Game.Player.WantedLevel = 3;
                }
                return true;
            }
            return false;
        }

        public static bool IsDealing => PlayerInventory.CanSell;

        /// <summary>
        /// The base chance is drawn from the ped's demographic range, and for player deals the zone
        /// reputation bonus is added before the percent roll. Example: range (20, 41) draws 30,
        /// reputation is 0.5 and ReputationChance is 50, giving 30 + 25 = 55, which passes 55 out
        /// of 100 rolls.
        /// </summary>
        public static bool WillBuyDrugs(Ped ped, bool player)
        {
            Zone zone = GetZoneFromPosition(ped.Position);
            string pedHashName = ((PedHash)ped.Model.Hash).ToString();
            string demographicsKey = pedHashName.Substring(pedHashName.Length - 3);
            // A model suffix not found in the file yields (0, 0). Random.Next(0, 0) returns 0, so
            // such peds only buy through the reputation bonus.
            var (minNum, maxNum) = Demographics.ContainsKey(demographicsKey) ? Demographics[demographicsKey] : default;
            int buyChance = Random.Next(minNum, maxNum);
            if (player && zone != null)
            {
                // The cast truncates, so a bonus of 24.9 becomes 24.
                buyChance += (int)(zone.Reputation * ReputationChance);
            }
            return Probability(buyChance);
        }

        /// <summary>
        /// Random.Next(1, 101) gives 1 to 100. A value of 0 never passes, 100 or more always
        /// passes, and 30 passes on 30 of the 100 outcomes.
        /// </summary>
        public static bool Probability(int value) => value >= Random.Next(1, 101);

        private static bool Probability(float value)
        {
            return value >= Random.Next();
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min) return min;
            else if (value > max) return max;
            else return value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            else if (value > max) return max;
            else return value;
        }

        /// <summary>
        /// Uses only the player's X and Y. A turf is returned when the closest distance its Area
        /// reports to that point is within the given distance.
        /// </summary>
        public static List<Turf> GetNearbyTurves(float distance)
        {
            List<Turf> nearbyTurves = new List<Turf>();
            var player = Game.Player.Character;
            Vector2 playerPos = new Vector2(player.Position.X, player.Position.Y);
            foreach (var turf in Turves)
            {
                float distanceToBoundary = turf.Area.GetClosestDistanceToPoint(playerPos);
                if (distanceToBoundary <= distance)
                {
                    nearbyTurves.Add(turf);
                }
            }
            return nearbyTurves;
        }

        /// <summary>
        /// Treats any positive result from the native call, made with the player ped and its seeing
        /// range, as being in combat.
        /// </summary>
        public static bool PlayerIsInCombat => Function.Call<int>((Hash)0x5407B7288D0478B7, Player, Player.SeeingRange) > 0;

        public static bool IsFirstPersonView => Function.Call<int>(Hash.GET_FOLLOW_PED_CAM_VIEW_MODE) == 4;

        /// <summary>
        /// Converts Nodetype to the native node type, asks for the nth closest vehicle node, reads
        /// that node's position and optionally moves it onto a sidewalk. Only Offroad repeats the
        /// lookup with higher n until the extra native check on the node returns true.
        /// </summary>
        public static Vector3 GetNextPositionOnStreet(Vector3 desiredPos, Nodetype roadtype = Nodetype.Road, bool sidewalk = false)
        {
            Vector3 position = Vector3.Zero;
            bool offroad = false;
            OutputArgument positionArg = new OutputArgument();
            var sideNumber = 1;
            var nodetype = 0;
            // The enum's own numeric values differ from the native ones, so each member is mapped
            // explicitly: Road to 0, AnyRoad and Offroad to 1, Water to 3.
            if (roadtype == Nodetype.AnyRoad) nodetype = 1; // ANY ROAD
            if (roadtype == Nodetype.Road) nodetype = 0; // ONLY ROAD
            if (roadtype == Nodetype.Offroad)
            {
                nodetype = 1;
                offroad = true;
            } // ANY_ROAD
            if (roadtype == Nodetype.Water) nodetype = 3;
            int pathHandle = Function.Call<int>(Hash.GET_NTH_CLOSEST_VEHICLE_NODE_ID, desiredPos.X, desiredPos.Y, desiredPos.Z, sideNumber, nodetype, 200f, 200f);
            if (offroad)
            {
                while (!Function.Call<bool>((Hash)0x4F5070AA58F69279, pathHandle))
                {
                    pathHandle = Function.Call<int>(Hash.GET_NTH_CLOSEST_VEHICLE_NODE_ID, desiredPos.X, desiredPos.Y, desiredPos.Z, sideNumber, nodetype, 200f, 200f);
                    sideNumber += 1;
                }
            }
            Function.Call(Hash.GET_VEHICLE_NODE_POSITION, pathHandle, positionArg);
            position = positionArg.GetResult<Vector3>();
            // The sidewalk snap uses the node position found above as its starting point.
            if (sidewalk) position = World.GetNextPositionOnSidewalk(position);
            return position;
        }

        /// <summary>
        /// Same node search as GetNextPositionOnStreet, but the final read also returns the
        /// heading. If the heading native reports failure, the result is (Vector3.Zero, 0).
        /// </summary>
        public static (Vector3 position, float heading) GetNextPositionOnStreetWithHeading(Vector3 desiredPos, Nodetype roadtype, bool sidewalk = false)
        {
            Vector3 position = Vector3.Zero;
            float heading = 0f;
            bool offroad = false;
            OutputArgument positionArg = new OutputArgument();
            OutputArgument headingArg = new OutputArgument();
            OutputArgument laneCountArg = new OutputArgument();
            var sideNumber = 1;
            var nodetype = 0;
            if (roadtype == Nodetype.AnyRoad) nodetype = 1; // ANY ROAD
            if (roadtype == Nodetype.Road) nodetype = 0; // ONLY ROAD
            if (roadtype == Nodetype.Offroad)
            {
                nodetype = 1;
                offroad = true;
            } // ANY ROAD
            if (roadtype == Nodetype.Water) nodetype = 3;
            int pathHandle;
            bool offroadRoadPlaced = false;
            // The loop body always runs at least once. Without Offroad it exits after n = 1; with
            // Offroad it keeps going until the native check accepts the node.
            do
            {
                pathHandle = Function.Call<int>(Hash.GET_NTH_CLOSEST_VEHICLE_NODE_ID, desiredPos.X, desiredPos.Y, desiredPos.Z, sideNumber, nodetype, 200f, 200f);
                if (offroad)
                {
                    offroadRoadPlaced = Function.Call<bool>((Hash)0x4F5070AA58F69279, pathHandle);
                }
                else
                {
                    offroadRoadPlaced = true;
                }
                // The index is incremented after each check, so the chosen node index is
                // sideNumber - 1. For example, a node accepted at n = 3 leaves sideNumber at 4.
                sideNumber += 1;
            } while (!offroadRoadPlaced);
            // Asks again for the same nth node, this time with heading and lane count as outputs;
            // the lane count is read but not returned.
            bool success = Function.Call<bool>(Hash.GET_NTH_CLOSEST_VEHICLE_NODE_WITH_HEADING, desiredPos.X, desiredPos.Y, desiredPos.Z, sideNumber-1, 
                positionArg, headingArg, laneCountArg, nodetype, 200f, 200f);
            if (success)
            {
                position = positionArg.GetResult<Vector3>();
                heading = headingArg.GetResult<float>();
            }
            // When success is false, the sidewalk snap starts from Vector3.Zero.
            if (sidewalk)
            {
                position = World.GetNextPositionOnSidewalk(position);
            }
            return (position, heading);
        }

        /// <summary>
        /// Passes the position and -1 to a native that writes a Vector3 into the output argument,
        /// and returns that vector unchanged.
        /// </summary>
        public static Vector3 GetPointOnRoadSide(Vector3 desiredPos)
        {
            var positionArg = new OutputArgument();
            Function.Call((Hash)0x16F46FB18C8009E4, desiredPos.X, desiredPos.Y, desiredPos.Z, -1, positionArg);
            return positionArg.GetResult<Vector3>();
        }

        /// <summary>
        /// Selects the search mode for the two street lookup methods, which translate each member
        /// into a native node type.
        /// </summary>
        public enum Nodetype
        {
            AnyRoad, // Both of below
            Road,    // Just road (nodetype 0)
            Offroad, // Just non-road offroad terrain (nodetype 1)
            Water     // Water (nodetype 3)
        }

        /// <summary>
        /// Looks for police models within 50 units of the player. The first alive, non-ragdolled
        /// officer with a clear line of sight ahead to the player that passes a distance-based roll
        /// raises the wanted level and is returned. Returns null if none does.
        /// </summary>
        public static Ped CheckForPoliceResponse()
        {
            float range = 50f;
            var peds = World.GetNearbyPeds(Player.Position, range, PoliceModels);
            if (peds.Any())
            {
                foreach (Ped ped in peds)
                {
                    if (ped.IsAlive && !ped.IsRagdoll)
                    {
                        var hasSeenPlayer = Function.Call<bool>(Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY_IN_FRONT, ped, Player);
                        if (hasSeenPlayer)
                        {
                            float distance = Player.Position.DistanceTo(ped.Position);
                            // The chance falls linearly with distance: 10 units gives (1 - 10/50)
                            // × 100 = 80, 25 units gives 50, and 50 units or more gives 0.
                            // Math.Max stops it going negative.
                            float chance = Math.Max(0, 1 - distance / range) * 100;
                            // The int cast selects the percent overload and truncates, so 79.6
                            // becomes 79.
                            if (Probability((int) chance))
                            {
                                string message = "It's a ~r~bust~w~! You have been spotted dealing drugs, the cops are onto you!";
                                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CHECKPOINT_NORMAL", "HUD_MINI_GAME_SOUNDSET", true);
                                Screen.ShowHelpText(message, 6000, false, false);
                                // Adds one wanted star for each detection, whereas
                                // VendorBustChance sets a floor of three.
                                Game.Player.WantedLevel++;
                                return ped;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates one ped per tuple, using a random model from that tuple's gang at the given
        /// position and heading. The peds are returned in input order and are not added to
        /// ScriptEntities here.
        /// </summary>
        public static List<Ped> SpawnVendors((Vector3, float, Gang)[] locations)
        {
            List<Ped> peds = new List<Ped>();
            foreach (var (position, heading, gang) in locations)
            {
                Ped ped = World.CreatePed(gang.RandomModel, position, heading);
                peds.Add(ped);
            }
            return peds;
        }

        public static bool CanPedSpeak(Ped ped, string speech)
        {
            return Function.Call<bool>((Hash)0x49B99BF3FDA89A7A, ped, speech, false);
        }

        /// <summary>
        /// Reads and parses dialogues.json from disk on every call. It picks a random line for the
        /// ethnicity and scenario and fills its placeholders with formatArgs.
        /// </summary>
        public static string GenerateDialogue(string scenario, Ethnicity ethnicity, params object[] formatArgs)
        {
            var filePath = @"scripts/RespectMoneyPower/dialogues.json";
            string jsonContent = File.ReadAllText(filePath);
            JObject data = JObject.Parse(jsonContent);
            string ethnicityKey = ethnicity.ToString();
            // Chinese and Korean share the "Asian" section of the file; every other ethnicity uses
            // its enum name as the key.
            if (ethnicity == Ethnicity.Chinese || ethnicity == Ethnicity.Korean)
            {
                ethnicityKey = "Asian";
            }
            // Both the ethnicity key and the scenario key must exist in the file for this lookup
            // to produce an array.
            string[] scenarios = data[ethnicityKey][scenario].ToObject<string[]>();
            return GenerateMessage(scenarios, formatArgs);
        }

        /// <summary>
        /// Picks one entry uniformly at random, so the array must not be empty. The chosen entry is
        /// a composite format string such as "Hey {0}".
        /// </summary>
        public static string GenerateMessage(string[] scenarios, params object[] formatArgs)
        {
            string scenario = scenarios[Random.Next(scenarios.Length)];
            return string.Format(scenario, formatArgs);
        }

        /// <summary>
        /// Estimates a driving speed from the properties of the vehicle node at a position. It
        /// returns 5 when the native finds no node there.
        /// </summary>
        public static float GetRoadSpeed(Vector3 pos)
        {
            OutputArgument densityArg = new OutputArgument();
            OutputArgument flagsArg = new OutputArgument();
            if (Function.Call<bool>(Hash.GET_VEHICLE_NODE_PROPERTIES, pos.X, pos.Y, pos.Z, densityArg, flagsArg))
            {
                int density = densityArg.GetResult<int>();
                int flags = flagsArg.GetResult<int>();
                var speed = 8f; // roughly default speed
                // Enum.GetValues lists members in ascending numeric order, and each set flag
                // overwrites speed, so the highest matching member wins. Example: flags 2|64 gives
                // 16 and then 35, ending at 35; flags 64|128 ends at 11; flags 2|512 ends at 8
                // through the default case.
                foreach (PathnodeFlags flag in Enum.GetValues(typeof(PathnodeFlags)).Cast<PathnodeFlags>())
                {
                    int flagValue = (int)flag;
                    // SlowTraffic is 12, so this test passes when either bit 4 or bit 8 is set.
                    // Flags of 4 alone go through Intersection (11) and then SlowTraffic (14),
                    // ending at 14.
                    if ((flagValue & flags) != 0)
                    {
                        switch ((PathnodeFlags)flagValue)
                        {
                            case PathnodeFlags.Two: // highways / 2 lane road
                                speed = 16f;
                                break;
                            case PathnodeFlags.Freeway: // throughways?
                                speed = 35f;
                                break;
                            case PathnodeFlags.Slow: // comes to a stop at this node
                                speed = 9f;
                                break;
                            case PathnodeFlags.Eight:
                                speed = 16f;
                                break;
                            case PathnodeFlags.SlowTraffic:
                                speed = 14f;
                                break;
                            case PathnodeFlags.FourWayIntersection:
                                speed = 11f;
                                break;
                            case PathnodeFlags.Intersection:
                                speed = 11f;
                                break;
                            default:
                                speed = 8f;
                                break;
                        }
                    }
                }
                // Takes the nearest node of native type 1 at the same position. If the extra
                // native check on it returns true, any speed above 9 is scaled by 0.7, so 35
                // becomes 24.5 while 8 and 9 stay as they are.
                int pathHandle = Function.Call<int>(Hash.GET_NTH_CLOSEST_VEHICLE_NODE_ID, pos.X, pos.Y, pos.Z, 1, 1, 200f, 200f);
                bool onRoad = Function.Call<bool>((Hash)0x4F5070AA58F69279, pathHandle);
                if (onRoad)
                {
                    if (speed > 9f)
                    {
                        speed *= 0.7f; // go slower if on road near edge sides
                    }
                }
                return speed;
            }
            else return 5f; // very slow walking speed if not found
        }
        
        public enum ShockingEventType
        {
            EVENT_CRIME_REPORTED = 16,
            EVENT_SHOCKING_SEEN_WEAPON_THREAT = 118
        }
        
        /// <summary>
        /// Bit values that GetRoadSpeed tests against a node's flags. Their numeric order decides
        /// which speed wins when several bits are set.
        /// </summary>
        public enum PathnodeFlags
        {
            Slow = 1, // This node will come to a stop at this node
            Two = 2,
            Intersection = 4,
            Eight = 8,
            SlowTraffic = Intersection | Eight, //12
            ThirtyTwo = 32,
            Freeway = 64, // throughways?
            FourWayIntersection = 128,
            BigIntersectionLeft = 512
        }
        
        /// <summary>
        /// Builds a string such as "Flags: 10, A, B", listing every member of the enum for which
        /// HasFlag returns true on the given value.
        /// </summary>
        public string DebugVehicleNodeFlags(VehiclePathNodePropertyFlags flags)
        {
            StringBuilder flagsStringBuilder = new StringBuilder();
            flagsStringBuilder.Append(string.Format("Flags: {0}", (int) flags));
            foreach (var flag in Enum.GetValues(typeof(VehiclePathNodePropertyFlags)))
            {
                if (flags.HasFlag((Enum)flag))
                {
                    flagsStringBuilder.Append(string.Format(", {0}", (VehiclePathNodePropertyFlags)flag));
                }
            }
            return flagsStringBuilder.ToString();
        }

        /// <summary>
        /// The feed calls must run in order: begin the post, add the message text, set the sender
        /// and subject with an icon, then post the ticker. The int from the last call is returned.
        /// </summary>
        public static int IconNotification(string texture, string sender, string subject, string message, bool fadeIn = false, bool blinking = false)
        {
            Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, message);
            // Only an empty string falls back to CHAR_DEFAULT. Otherwise the texture name is used
            // as both the dictionary and the texture.
            if (texture == string.Empty)
            {
                Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, "CHAR_DEFAULT", "CHAR_DEFAULT", fadeIn, 1, sender, subject);
            }
            else
            {
                Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, texture, texture, fadeIn, 1, sender, subject);
            }
            return Function.Call<int>(Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER, blinking, true);
        }
        
        /// <summary>
        /// Reads each "group" child of the root element, which must carry code, min and max
        /// attributes. A repeated code overwrites the earlier entry.
        /// </summary>
        private static Dictionary<string, (int, int)> LoadDemographicsFromXml(string filePath)
        {
            var data = new Dictionary<string, (int, int)>();
            var ci = CultureInfo.InvariantCulture;
            var doc = new XmlDocument();
            doc.Load(filePath);

            foreach (XmlNode node in doc.DocumentElement.SelectNodes("group"))
            {
                string code = node.Attributes["code"].Value;
                int min = int.Parse(node.Attributes["min"].Value, ci);
                // Adding one makes max inclusive for Random.Next: min 10 and max 30 are stored as
                // (10, 31), which draws 10 to 30.
                int max = int.Parse(node.Attributes["max"].Value, ci) + 1;
                data[code] = (min, max);
            }
            return data;
        }
        
        public static bool IsUsable(Ped ped) => ped.IsAlive && ped.IsIdle && !ped.IsFleeing;
        
        /// <summary>
        /// Adds the day of the year as whole days to the time of day. For example, day 3 at 14:00
        /// becomes 3.14:00:00, which gives a value that increases through the year for comparisons.
        /// </summary>
        public static TimeSpan CurrentTime
        {
            get
            {
                DateTime currentDate = World.CurrentDate;
                TimeSpan currentTime = World.CurrentTimeOfDay;
                TimeSpan currentDateInDays = TimeSpan.FromDays(currentDate.DayOfYear);
                currentTime = currentTime.Add(currentDateInDays);
                return currentTime;
            }
        }

        public static Ped Player => Game.Player.Character;

        /// <summary>
        /// OnTick compares this with the current player ped to detect a character switch and
        /// reapply the companion relationship.
        /// </summary>
        private Ped LastPlayerPed = Game.Player.Character;

        public static Tutorial Tutorials => Data.Tutorial;

        public static Gang[] Gangs => Data.Gangs;

        public static Gang FindGangByName(string name) => Gangs.FirstOrDefault(gang => gang.Name == name);
        
        public static bool IsGangPed(Ped ped) => GangPedModelSet.Contains(ped.Model);
        
        /// <summary>
        /// Gangs that own at least one turf, built into a new array on every access.
        /// </summary>
        public static Gang[] PlayableGangs
        {
            get
            {
                return Gangs.Where(x => x.Turves.Any()).ToArray();
            }
        }

        public static Gang GetModelGang(Model model) => Gangs.FirstOrDefault(gang => gang.PedModels.Contains(model));

        public static Gang GetPedGang(Ped ped) => GetModelGang(ped.Model);
        
        public static Turf[] Turves => Data.Turves;

        /// <summary>
        /// Looks the ped up in PedHandler's ped-to-turf mapping and returns null when the ped is
        /// not mapped.
        /// </summary>
        public static Turf GetPedTurf(Ped ped)
        {
            if (Logic.PedHandler.PedTurfMapping.TryGetValue(ped, out Turf turf))
            {
                return turf;
            }

            return null;
        }

        public static List<Zone> Zones => Data.Zones;

        public static Zone[] PlayableZones => Zones.Where(x => x.Playable).ToArray();

        /// <summary>
        /// Matches on LocalizedName, which GetZoneFromPosition compares with the game's localized
        /// zone name.
        /// </summary>
        public static Zone FindZoneByName(string name) => Zones.FirstOrDefault(zone => zone.LocalizedName == name);

        public static Zone CurrentZone => GetZoneFromPosition(Player.Position);

        /// <summary>
        /// Never returns null. An unknown zone is created from the non-localized display name, with
        /// 0f and false as arguments, and appended to the shared Zones list.
        /// </summary>
        public static Zone GetZoneFromPosition(Vector3 position)
        {
            string displayName = World.GetZoneLocalizedName(position);
            Zone zone = FindZoneByName(displayName);
            if (zone != null)
            {
                return zone;
            }
            else
            {
                string notLocalized = World.GetZoneDisplayName(position);
                zone = new Zone(notLocalized, 0f, false);
                Zones.Add(zone);
                return zone;
            }
        }

        public static Crew PlayerCrew => Data.Crew;

        public static Inventory PlayerInventory => Data.Inventory;

        public static Stash PlayerStash => Data.Stash;

        /// <summary>
        /// Clamped to 0 to 1 on both read and write, so 0.999 + 0.002 is stored as 1. Without a
        /// player gang, reads return 0 and writes are ignored.
        /// </summary>
        public static float PlayerRespect
        {
            get => PlayerGang != null ? Math.Min(1, Math.Max(0, PlayerGang.Respect)) : 0;
            set
            {
                if (PlayerGang != null)
                {
                    PlayerGang.Respect = Math.Min(1, Math.Max(0, value));
                }
            }
        }

        public static bool DoesPlayerHaveDrugs => !PlayerInventory.IsEmpty;

        /// <summary>
        /// Returns false whenever the player has no gang, even for peds that use gang models.
        /// </summary>
        public static bool IsRivalGangMember(Ped ped) => GangPedModelSet.Contains(ped.Model) && PlayerGang != null && !PlayerGang.IsMember(ped);

        /// <summary>
        /// Assigned in the constructor.
        /// </summary>
        public static RecruitHandler RecruitmentPool { get; private set; }

        public static VendorHandler VendorHandler { get; set; }

        private DeliveryHandler DeliveryHandler = new DeliveryHandler();

        private bool IsInitialized = false;

        /// <summary>
        /// Limits the respect gain from speech to once every 2000 ms.
        /// </summary>
        private GameTimer speechTimer = new GameTimer();

        /// <summary>
        /// OnTick uses this to run the entity and headshot cleanup about once per second.
        /// </summary>
        private int LastCheckTime = Game.GameTime;

        /// <summary>
        /// The ini value must be a Keys member name, such as the default "I", because Enum.Parse
        /// throws on unknown names.
        /// </summary>
        private Keys toggleMenuKey = (Keys)Enum.Parse(typeof(Keys), Configuration.GetValue<string>(
                "CONTROLS", "ToggleMenuKey", "I")
            );
        private bool enableControllerInput = Configuration.GetValue<bool>("CONTROLS", "ControllerEnabled", true);
        
        /// <summary>
        /// Both controller keys default to the same control; the menu toggles while key 1 is held
        /// and key 2 has just been pressed.
        /// </summary>
        private Control controllerKey1 = (Control) Configuration.GetValue<int>(
                "Controller", "ControllerKey1", (int)Control.OpenReplayRecorderMenu);
        private Control controllerKey2 = (Control) Configuration.GetValue<int>(
                "Controller", "ControllerKey2", (int)Control.OpenReplayRecorderMenu);

        /// <summary>
        /// GangPedModelSet is filled first because the buyer and rival checks depend on it. The
        /// constructor then loads vendors from dealers.xml, creates the recruit pool, loads one
        /// icon per drug type, registers the always-running processors and subscribes to Tick,
        /// KeyUp and Aborted. Spawning and relationship setup wait for Initialize.
        /// </summary>
        public Main()
        {
            GangPedModelSet.UnionWith(Gangs.SelectMany(gang => gang.PedModels));
            GangPedModelArray = GangPedModelSet.ToArray();
            LastPlayerPed = Game.Player.Character;
            VendorHandler = new VendorHandler(@"scripts/RespectMoneyPower/dealers.xml");
            RecruitmentPool = new RecruitHandler();
            SizeF imageSize = new SizeF(48.285f,48.285f);
            // Assumes DrugType values 0 to 7. Each value's lowercase name selects the matching PNG
            // file in the sprites folder.
            for (int i = 0; i < 8; i++)
            {
                DrugType type = (DrugType)i;
                CustomSprite icon = new CustomSprite(@"scripts/RespectMoneyPower/sprites/" 
                                                     + type.ToString().ToLowerInvariant() + ".png", imageSize, PointF.Empty);
                DrugIcons.Add(type, icon);
            }
            ObjectPool.Add(new PlayerPunishment());
            ObjectPool.Add(new RobberyTrigger());
            ObjectPool.Add(EventSpawner);
            ObjectPool.Add(new GangSpawner());
            Tick += OnTick;
            KeyUp += OnKeyUp;
            Aborted += OnAborted;
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Initialize runs on the first tick rather than in the constructor, and the flag
            // ensures it runs only once.
            if (!IsInitialized)
            {
                Initialize();
                IsInitialized = true;
            }
            
            // Entities Pool
            int now = Game.GameTime;
            // More than 1000 ms must pass between cleanups. Each cleanup drops null or deleted
            // entities from ScriptEntities, so buyer checks and OnAborted do not keep stale
            // handles.
            if (now - LastCheckTime > 1000)
            {
                LastCheckTime = now;
                ScriptEntities.RemoveWhere(p => p == null || !p.Exists());
                Headshots.Clean();
            }

            foreach (Turf turf in Turves)
            {
                turf.Update();
            }

            PickupHandler.Update();

            // Missions are updated only once the player belongs to a gang.
            if (PlayerGang != null)
            {
                MissionHandler.Update();
            }
            DeliveryHandler.Update();
            VendorHandler.Update();
            PlayerCrew?.Update();
  
            // The same context release summons buyers when dealing and can also earn respect from
            // speech.
            if (Game.IsControlJustReleased(Control.Context))
            {
                if (IsDealing)
                {
                    CallCustomers();
                }

                if (speechTimer.Ended && PlayerGang != null)
                {
                    // Gains 0.002 respect only while the player's ambient speech is playing with a
                    // member of the player's gang within 5 units. The 2000 ms timer then blocks
                    // further gains, so reaching full respect from 0 takes 500 such gains.
                    if (Player.IsAmbientSpeechPlaying)
                    {
                        if (World.GetNearbyPeds(Player, 5f, PlayerGang.PedModels).Any())
                        {
                            PlayerRespect += 0.002f;
                            speechTimer.Wait(2000);
                        }
                    }
                }
            }
            
            if (enableControllerInput)
            {
                if (Game.IsControlPressed(controllerKey1) && Game.IsControlJustPressed(controllerKey2))
                {
                    UI.ToggleMenu();
                }
            }
            
            if (AutosaveEnabled && Game.GameTime > NextAutosaveTime)
            {
                Data.Save(false);
            }

            // After a character switch the new ped may be in a different relationship group, so
            // the companion relationship with the gang is set again.
            if (PlayerGang != null && Game.Player.Character != LastPlayerPed)
            {
                Player.RelationshipGroup.SetRelationshipBetweenGroups(PlayerGang.RelationshipGroup, GTA.Relationship.Companion, true);
                LastPlayerPed = Game.Player.Character;
            }


            ObjectPool.Process();
            if (Tutorials.Active)
            {
                Tutorials.Show();
            }
            UI.Process();
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == toggleMenuKey)
            {
                UI.ToggleMenu();
            }
        }

        /// <summary>
        /// Looks up The Families and picks a street point within 10 units of the player. It creates
        /// a wandering gang group with blips there and registers it with GangSpawner and the pool,
        /// returning early if the point or the group cannot be made.
        /// </summary>
        private void TestMethod()
        {
            Vector3 playerPos = Game.Player.Character.Position;
            Gang gang = FindGangByName("The Families");
            if (!SpawnPoint.GetRandomStreetPoint(playerPos, 10f, NodeType.AnyRoad, true, out SpawnPoint spawnPoint)) return;
            if (!GangGroup.Create(gang, spawnPoint.Position, out GangGroup gangGroup)) return;
            gangGroup.SetWanderingState();
            gangGroup.AddBlips();
            GangSpawner.ActiveGangGroups.Add(gangGroup);
            ObjectPool.Add(gangGroup);
        }

        /// <summary>
        /// Undoes the mod's effects on the world. It resets the script camera and timecycle, clears
        /// the player's tasks, deletes tracked blips, entities and the stash prop, removes the gang
        /// relationship groups, releases headshots, aborts vendors and stops screen effects and
        /// camera hints.
        /// </summary>
        private void OnAborted(object sender, EventArgs e)
        {
            Function.Call(Hash.RENDER_SCRIPT_CAMS, false, true, 2000, 1, 0);
            Function.Call(Hash.SET_TRANSITION_TIMECYCLE_MODIFIER, "default", 1f);
            Player.Task.ClearAll();
            foreach (Blip blip in Blips)
            {
                blip?.Delete();
            }
            foreach (Entity entity in ScriptEntities)
            {
                entity?.Delete();
            }
            PlayerStash.Prop?.Delete();
            foreach (Gang gang in Gangs)
            {
                gang.RelationshipGroup.Remove();
            }
            Headshots.UnregisterAll();
            VendorHandler.Abort();
            Screen.StopEffects();
            if (GameplayCamera.IsHintActive)
            {
                GameplayCamera.StopGameplayHint();
            }
        }

        /// <summary>
        /// Restores saved data and vendors, spawns dealers and saves right away when the loaded
        /// crew has members. It then posts the load message, applies gang relations and menu
        /// colour, and adds the PedHandler that fills the ped-to-turf mapping.
        /// </summary>
        private void Initialize()
        {
            Debug.ClearLog();
            Data.Initialize();
            if (Data.Vendors != null)
            {
                // Saved vendors, when present, replace those loaded from dealers.xml before
                // dealers are spawned.
                VendorHandler.Vendors = Data.Vendors;
            }
            VendorHandler.SpawnDealers(false);
            if (PlayerCrew != null && PlayerCrew.Members.Any())
            {
                Data.Save(false);
            }
            string message = $"~y~Respect Money Power~w~ 1.3.0\n{Data.LoadMessage}\nMade by ~r~Privero~w~";
            Notification.PostTickerForced(message, false, true);
            if (PlayerGang != null)
            {
                Player.RelationshipGroup.SetRelationshipBetweenGroups(PlayerGang.RelationshipGroup, GTA.Relationship.Companion, true);
                UI.SetMenuColor(PlayerGang);
            }
            ObjectPool.Add(new PedHandler());
        }

        /// <summary>
        /// Sets both PlayerGang and Data.PlayerGang, because the static field is only copied from
        /// Data at load. It replaces the crew with a new one for the gang, loads it, and makes the
        /// gang a companion of the player's group.
        /// </summary>
        public static void AssignPlayerGang(Gang gang)
        {
            PlayerGang = gang;
            Data.PlayerGang = gang;
            Data.Crew = new Crew(gang);
            Data.Crew.Load();
            Player.RelationshipGroup.SetRelationshipBetweenGroups(gang.RelationshipGroup, GTA.Relationship.Companion, true);
        }
    }
}

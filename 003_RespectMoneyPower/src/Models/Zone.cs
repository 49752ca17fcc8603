/*
 * Models a named map zone and its drug market. Only the name, reputation and playable flag are
 * serialized. The display name, polygon, position cache, icon and demand are runtime data set by
 * the constructor and by Load, which reads zones.xml. Supply adds the hustle of the player's zone
 * dealers to that of rival dealers found across all turves. Coverage, Opposition and saturation
 * derive market shares from those sums and Demand. The position searches pick random points in the
 * polygon and snap them to streets. They yield the script between tries, and the dealing search
 * falls back to the cached positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using RespectMoneyPower.Logic;
using GTA;
using GTA.Math;
using GTA.UI;

namespace RespectMoneyPower.Models
{
    [Serializable]
    public class Zone
    {
        public string Name { get; private set; }
        [NonSerialized]
        public string LocalizedName;
        [NonSerialized]
        public PolygonArea Area;
        public float Reputation { get; set; }
        [NonSerialized]
        public Vector3[] PositionCache;
        public bool Playable { get; private set; }
        /// <summary>
        /// A new dealing spot must be at least this far from every occupied position across all
        /// turves.
        /// </summary>
        private const float MinDealerDistance = 75f;

        [NonSerialized]
        public CustomSprite Sprite;
        /// <summary>
        /// The constructor sets this value, and Load replaces it with the value read from XML.
        /// </summary>
        [NonSerialized]
        public float Demand;

        private static readonly SizeF IconSize = new SizeF(47.95200f, 64.73521f);

        /// <summary>
        /// When there is no player crew, only rival hustle counts.
        /// </summary>
        private float Supply
        {
            get
            {
                if (Main.PlayerCrew != null)
                {
                    CrewMember[] playerCrewDealers = Main.PlayerCrew.GetZoneDealers(this);

                    float playerCrewSupply = playerCrewDealers.Sum(val => val.Stats.Hustle);

                    float rivalSupply = RivalDealers.Sum(val => val.Hustle);

                    return playerCrewSupply + rivalSupply;
                }
                else
                {
                    float rivalSupply = RivalDealers.Sum(val => val.Hustle);
                    return rivalSupply;
                }
            }
        }

        /// <summary>
        /// This is recomputed on every access by scanning the dealers of every turf for rival
        /// members assigned to this zone.
        /// </summary>
        private DrugDealer[] RivalDealers => Main.Turves
                .SelectMany(t => t.Dealers)
                .Where(d => d.IsRivalMember && d.Zone == this)
                .ToArray();

        /// <summary>
        /// This is the demand left after rivals, clamped at 0. For example, a demand of 100 against
        /// 130 rival hustle gives 0.
        /// </summary>
        public float PlayerDemand => Math.Max(0, Demand - RivalDealers.Sum(val => val.Hustle));
        /// <summary>
        /// This goes negative when supply exceeds demand.
        /// </summary>
        public float UnmetDemand => Demand - Supply;

        /// <summary>
        /// For example, a supply of 150 against a demand of 100 gives 150.
        /// </summary>
        public float SupplyPercentage => (Supply / Demand) * 100;

        public float Coverage
        {
            get
            {
                // Coverage is 0 with no crew or no dealers here, and 1 when rivals leave no
                // demand. Example: demand 100 and rival hustle 20 give a PlayerDemand of 80. Crew
                // hustle of 40 makes total supply 60, which is 60 percent, so no saturation
                // applies and coverage is 40/80 = 0.5.
                if (Main.PlayerCrew != null && Main.PlayerCrew.GetZoneDealers(this).Any())
                {
                    float playerCrewSupply = Main.PlayerCrew.GetZoneDealers(this).Sum(val => AdjustHustleForSaturation(val.Stats.Hustle));

                    if (PlayerDemand > 0)
                    {
                        return playerCrewSupply / PlayerDemand;
                    }
                    else
                    {
                        return 1.0f;
                    }
                }
                else
                {
                    return 0.0f;
                }
            }
        }

        /// <summary>
        /// Returns 0 when the member already deals here. Otherwise it adds the member's hustle,
        /// without the saturation adjustment, to the current coverage. For example, hustle 20
        /// against a PlayerDemand of 80 adds 0.25.
        /// </summary>
        public float CoverageWithMember(CrewMember member)
        {
            if (Main.PlayerCrew.GetZoneDealers(this).Contains(member) == false)
            {
                if (PlayerDemand > 0)
                {
                    float memberCoverage = member.Stats.Hustle / PlayerDemand;

                    return memberCoverage + Coverage;
                }
                else
                {
                    return 1.0f;
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// Rival hustle divided by demand, capped at 1. For example, 30 against 100 gives 0.3. With
        /// no rivals, a floor of 0.005 is returned.
        /// </summary>
        public float Opposition
        {
            get
            {
                if (RivalDealers.Any())
                {
                    float rivalShare = RivalDealers.Sum(val => val.Hustle) / Demand;
                    return Math.Min(1.0f, rivalShare);
                }
                else
                {
                    return 0.005f;
                }
            }
        }

        /// <summary>
        /// Above full supply, hustle is scaled down by the excess. At 150 percent the level is 0.5
        /// and hustle is halved. At 200 percent or more the result is clamped to 0.
        /// </summary>
        public float AdjustHustleForSaturation(float hustle)
        {
            if (SupplyPercentage > 100)
            {
                float saturationLevel = (SupplyPercentage - 100) / 100;

                hustle *= 1 - saturationLevel;

                return Math.Max(hustle, 0);
            }
            else
            {
                return hustle;
            }
        }

        public Zone(string name, float demand, bool playable)
        {
            Name = name;
            Demand = demand;
            // Reputation starts at the same 0.005 floor that Opposition uses.
            Reputation = 0.005f;
            Playable = playable;
        }

        public void Load(Gang[] gangs)
        {
            LocalizedName = Game.GetLocalizedString(Name);

            // Only playable zones get an icon. Its file name is the lower-cased zone name.
            if (Playable)
            {
                string icon = @"scripts/RespectMoneyPower/sprites/" + Name.ToLowerInvariant() + ".png";
                Sprite = new CustomSprite(icon, IconSize, PointF.Empty);
            }

            // Load polygons
            CultureInfo culture = CultureInfo.InvariantCulture;
            var doc = new XmlDocument();
            doc.Load(@"scripts/RespectMoneyPower/zones.xml");
            // Every Zone node is scanned. Only the node whose Name attribute equals this zone's
            // name sets Demand and the polygon.
            foreach (XmlNode node in doc.SelectNodes("//Zone"))
            {
                string name = node.Attributes["Name"].Value;
                if (name == Name)
                {
                    Demand = float.Parse(node["Demand"].InnerText, culture);
                    XmlNode poly = node.SelectSingleNode("Polygon");
                    Area = new PolygonArea(poly);
                    foreach (XmlNode gangNode in node.SelectNodes("Gangs/Gang"))
                    {
                        var gangName = gangNode.Attributes["Name"].Value;
                        Gang gang = gangs.FirstOrDefault(val => val.Name == gangName);
                    }
                }
            }

            // The cache filled here is the one the dealing-position fallback and
            // GetNextClosestDealingPosition draw from.
            PositionCache = Main.PositionCache.GetZonePositions(this);

        }

        public void Initialize()
        {
            
        }

        /// <summary>
        /// The caller's list is read but never changed here.
        /// </summary>
        public Vector3 GetSpawnPosition(List<Vector3> occupiedPositions = null)
        {
            if (occupiedPositions == null)
                occupiedPositions = new List<Vector3>();

            Vector3 spawnPos = Vector3.Zero;

            bool inZone = false;
            bool distFromOthers = false;

            int timeOut = Game.GameTime + 1000;

            var timedOut = false;
            // A candidate must be non-zero, map to this zone, lie inside the polygon and be at
            // least 10 units from every occupied position.
            while ((spawnPos == Vector3.Zero || !inZone || !distFromOthers) && !timedOut)
            {
                Vector2 randPos = Area.GetRandomPoint();
                spawnPos = Main.GetNextPositionOnStreet(randPos);
                inZone = Main.GetZoneFromPosition(spawnPos) == this && Area.Contains(spawnPos);
                distFromOthers = IsFarEnough(spawnPos, occupiedPositions);

                timedOut = Game.GameTime > timeOut;
                // Yielding lets the game advance between tries, which is also what moves GameTime
                // toward the 1000 ms deadline.
                Script.Yield();
            }

            // A timeout yields Vector3.Zero, so callers must treat zero as failure.
            return timedOut ? Vector3.Zero : spawnPos;
        }

        /// <summary>
        /// Points are placed along the player's forward vector at offsets of i times spacing from
        /// the start, so spacing 3 and count 4 give 0, 3, 6 and 9. Each point is snapped to a
        /// sidewalk. The line stops at the first point that fails. Accepted points are also
        /// appended to the caller's occupiedPositions.
        /// </summary>
        public List<Vector3> GenerateLineOfPositions(Vector3 startPosition, float heading, int count, float spacing, List<Vector3> occupiedPositions)
        {
            var positions = new List<Vector3>();

            // Use the player's forward vector as the direction of the line
            var direction = Game.Player.Character.ForwardVector; // Only take the forward direction

            for (int i = 0; i < count; i++)
            {
                // Calculate the position along the direction only (no sideways movement)
                var calculatedPosition = startPosition + direction * (i * spacing); // Offset along the forward vector

                // Use the GetNextPositionOnSidewalk native function to snap to the sidewalk
                var sidewalkPosition = World.GetNextPositionOnSidewalk(calculatedPosition);

                if (sidewalkPosition != Vector3.Zero && Area.Contains(sidewalkPosition) && IsFarEnough(sidewalkPosition, occupiedPositions))
                {
                    occupiedPositions.Add(sidewalkPosition);
                    positions.Add(sidewalkPosition);
                }
                else
                {
                    Notification.Show($"Unable to find sidewalk position for {calculatedPosition}"); //debug
                    break;
                }
            }

            return positions;
        }

        /// <summary>
        /// Distances under 10 are rejected. An empty list always passes.
        /// </summary>
        private bool IsFarEnough(Vector3 position, List<Vector3> occupiedPositions)
        {
            // Use a minimum distance of 10 meters
            float minDistance = 10.0f;
            foreach(var pos in occupiedPositions)
            {
                if (Vector3.Distance(position, pos) < minDistance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tries up to maxAttempts candidates. A spot is accepted when it is non-zero, outside
        /// every other gang's turf, in this zone and at least 75 units from all occupied positions.
        /// If the attempts run out, the last candidate is returned as it stands, whether or not it
        /// passed.
        /// </summary>
        public Vector3 GetRandomDealingPosition(Gang gang, int maxAttempts = 30)
        {
            var enemyTurves = Main.Turves.Where(val => val.Gang != gang);

            bool inEnemyTurf = true;
            bool farEnough = false;
            bool inZone = false;
            bool usePositionCache = false;
            var finalPos = Vector3.Zero;

            int attempts = 0;
            while ((finalPos == Vector3.Zero || inEnemyTurf || !farEnough || !inZone) && attempts < maxAttempts)
            {
                // The flags are reset on each pass so that values from the previous candidate do
                // not carry over.
                inEnemyTurf = true;
                inZone = false;

                if (!usePositionCache)
                {
                    Vector2 randPos = Area.GetRandomPoint();

                    // A random point more than 500 units from the player switches to the cache.
                    // The cache block below then runs in the same pass.
                    if(Vector3.Distance(Game.Player.Character.Position, randPos) > 500f)
                    {
                        usePositionCache = true;
                    }
                    else
                    {
                        finalPos = Main.GetNextPositionOnStreet(randPos);
                        inEnemyTurf = enemyTurves.Any(enemyTurf => enemyTurf.Area.Contains(finalPos));
                        inZone = Main.GetZoneFromPosition(finalPos) == this && Area.Contains(finalPos);
                    }
                }

                if (usePositionCache)
                {
                    finalPos = PositionCache[Main.Random.Next(PositionCache.Length)];
                    inEnemyTurf = enemyTurves.Any(enemyTurf => enemyTurf.Area.Contains(finalPos));
                    // Cached positions are taken to be inside the zone without any check.
                    inZone = true;
                }

                var existingPositions = Main.Turves.SelectMany(x => x.OccupiedPositions);
                farEnough = existingPositions.Any(occupiedPos => Vector3.Distance(finalPos, occupiedPos) < MinDealerDistance) == false;

                if(finalPos == Vector3.Zero || inEnemyTurf || !farEnough || !inZone)
                {
                    attempts++;
                    // After half the attempts fail (15 of 30), the cache is used from then on.
                    // This assignment also clears a switch made by the 500-unit test, so before
                    // that point the fallback applies only to the attempt that triggered it.
                    usePositionCache = attempts >= maxAttempts / 2;

                    Script.Yield();
                }
            }

            return finalPos;
        }

        /// <summary>
        /// Picks randomly among the five cached positions nearest to currentPosition, or among all
        /// of them if there are fewer. The cache must hold at least one position for the index to
        /// exist.
        /// </summary>
        public Vector3 GetNextClosestDealingPosition(Vector3 currentPosition)
        {
            var closestPositions = PositionCache
                .Select(pos => new { Position = pos, Distance = Vector3.Distance(currentPosition, pos) })
                .OrderBy(x => x.Distance)
                .Take(5) // Take the 5 closest positions initially
                .ToArray();

            // Pick a random one from the closest positions
            int randomIndex = Main.Random.Next(0, Math.Min(5, closestPositions.Length));
            return closestPositions[randomIndex].Position;
        }
    }
}

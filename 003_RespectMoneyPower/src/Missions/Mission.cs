/*
 * Base class for missions. Subclasses fill Title, Description and Objective in Start and implement
 * Accept, Decline, Update and Finish, setting Started and Completed as they go. Deadlines are kept
 * on the in-game clock from Main.CurrentTime, while Wait and IsWaiting form a separate millisecond
 * timer based on Game.GameTime. Shared helpers pick a random dialogue line, show pass and fail
 * banners, and search for a roadside point near the player inside listed zones.
 */
using GTA;
using GTA.Math;
using LemonUI.Scaleform;
using Newtonsoft.Json;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Models;
using System;
using System.IO;
using System.Linq;
using Math = System.Math;


namespace RespectMoneyPower.Missions
{
    public abstract class Mission
    {
        public static readonly Random Random = new();
        public static Ped Player => Game.Player.Character;
        public DrugType MissionDrug { get; set; }
        public readonly MissionType Type;
        public string Title;
        public string Description;
        public string Objective;
        public bool HasTimeLimit;

        public abstract Ped MissionPed { get; }

        public int LimitHours { get; set; }
        public TimeSpan TimeLimit { get; set; }
        /// <summary>
        /// Becomes negative once the deadline has passed.
        /// </summary>
        public TimeSpan TimeLeft => TimeLimit - Main.CurrentTime;
        /// <summary>
        /// Stays false until AssignTimeLimit has run, whatever TimeLimit holds.
        /// </summary>
        public bool IsTimeLimitExceeded => HasTimeLimit && Main.CurrentTime > TimeLimit;

        public abstract void Start();
        public abstract void Accept();
        public abstract void Decline();
        public abstract void Update();
        public abstract void Finish();

        public void AssignTimeLimit(int hours)
        {
            // The hours are added to the current in-game time; for example, 3 hours at 14:00 gives
            // a limit of 17:00.
            TimeLimit = Main.CurrentTime.Add(TimeSpan.FromHours(hours));
            HasTimeLimit = true;
        }

        private int Interval;
        private int Timer;
        public int Phase = 0;
        internal bool Started = false;
        internal bool Playing = false;

        public bool Completed = false;

        protected Mission(MissionType type)
        {
            Type = type;
        }

        /// <summary>
        /// Timer holds a GameTime deadline in milliseconds: Wait(1000) at GameTime 50000 keeps
        /// IsWaiting true until 51000, and CancelWait ends the wait at once.
        /// </summary>
        public bool IsWaiting => Game.GameTime < Timer;

        public void Wait(int ms)
        {
            Timer = Game.GameTime + ms;
        }

        public void CancelWait()
        {
            Timer = Game.GameTime;
        }

        protected string GenerateDescription(string[] scenarios, params object[] formatArgs)
        {
            // Templates must not have placeholders beyond the supplied args, or string.Format
            // throws; lines without braces are returned as written.
            var template = scenarios[Random.Next(scenarios.Length)];
            return string.Format(template, formatArgs);
        }

        public void ShowMissionPassed()
        {
            var passed = new BigMessage("~y~MISSION PASSED~w~", "Respect Gained");
            Audio.PlaySoundFrontendAndForget("BASE_JUMP_PASSED", "HUD_AWARDS");
            UI.ShowBigMessage(passed);
            // Of the two banners, only this one saves game data.
            Main.Data.Save(false);
        }

        public void ShowMissionFailed()
        {
            var failed = new BigMessage("~r~MISSION FAILED~w~", "Respect Lost");
            Audio.PlaySoundFrontendAndForget("LOSER", "HUD_AWARDS");
            UI.ShowBigMessage(failed);
        }

        public static Vector3 GetRandomStreetLocation()
        {
            // The zone list is read from disk on every call.
            string resourcePath = @"scripts/RespectMoneyPower/data/delivery_zones.json";
            string jsonData = File.ReadAllText(resourcePath);
            var driveZones = JsonConvert.DeserializeObject<string[]>(jsonData).ToHashSet();

            double alpha = 2.0;
            // Squaring a uniform value skews the radius toward 400 within the range 400 to 1000;
            // for example, 0.5 becomes 0.25, which gives 400 + 0.25 times 600 = 550.
            double scaledRandom = Math.Pow(Main.Random.NextDouble(), alpha);
            int distance = (int)(scaledRandom * (1000 - 400) + 400);

            int attemptLimit = 100;

            Vector3 roadInZone = Vector3.Zero;

            do
            {
                // The radius is fixed for the whole call; each attempt draws a new point from
                // Around at that same radius.
                Vector3 randomPos = Player.Position.Around(distance);
                randomPos = new(randomPos.X, randomPos.Y, 0);
                randomPos = Main.GetNextPositionOnStreet(randomPos, Main.Nodetype.Road, false);

                Building building = World.GetClosestBuilding(randomPos, 100);

                bool nearbyBuilding = building != null;
                bool inDriveZone = driveZones.Contains(World.GetZoneDisplayName(randomPos));
                string locationName = World.GetStreetName(randomPos);
                bool isBlackListedLocation = locationName.Contains("Fwy") || locationName.Contains("Freeway");

                // A candidate needs a zone listed in the file, a street name without a freeway
                // marker, and a building within 100 units.
                if (inDriveZone && !isBlackListedLocation && nearbyBuilding)
                {
                    randomPos = Main.GetPointOnRoadSide(randomPos);
                    roadInZone = randomPos;
                }

                attemptLimit--;
                // Yielding on each attempt lets the game keep running during up to 100 tries; if
                // every try fails, Vector3.Zero is returned.
                Script.Yield();
            }
            while (roadInZone == Vector3.Zero && attemptLimit > 0);

            return roadInZone;
        }

        public static Vector3 GetRandomMissionLocation(Models.Gang gang)
        {
            string resourcePath = @"scripts/RespectMoneyPower/data/delivery_zones.json";
            string jsonData = File.ReadAllText(resourcePath);
            var driveZones = JsonConvert.DeserializeObject<string[]>(jsonData).ToHashSet();

            double alpha = 2.0;
            double scaledRandom = Math.Pow(Main.Random.NextDouble(), alpha);
            int distance = (int)(scaledRandom * (1000 - 400) + 400);

            int attemptLimit = 100;
            var rivalTurves = Main.Turves.Where(turf => turf.Gang != gang);
            // Starts as true so the loop keeps going until it finds a candidate outside every
            // other gang's turf.
            bool isInGangTurf = true;

            Vector3 roadInZone = Vector3.Zero;

            do
            {
                Vector3 randomPos = Player.Position.Around(distance);
                randomPos = new(randomPos.X, randomPos.Y, 0);
                randomPos = Main.GetNextPositionOnStreet(randomPos, Main.Nodetype.Road, false);

                Building building = World.GetClosestBuilding(randomPos, 100);


                bool nearbyBuilding = building != null;
                bool inDriveZone = driveZones.Contains(World.GetZoneDisplayName(randomPos));
                string locationName = World.GetStreetName(randomPos);
                bool isBlackListedLocation = locationName.Contains("Fwy") || locationName.Contains("Freeway");

                if (inDriveZone && !isBlackListedLocation && nearbyBuilding)
                {
                    // The turf test uses the street point before it is moved to the roadside; when
                    // the attempts run out, the last accepted point is returned even if it lies in
                    // another gang's turf.
                    isInGangTurf = rivalTurves.Any(enemyTurf => enemyTurf.Area.Contains((Vector2)randomPos));
                    randomPos = Main.GetPointOnRoadSide(randomPos);
                    roadInZone = randomPos;
                }

                attemptLimit--;
                Script.Yield();

            }
            while ((roadInZone == Vector3.Zero || isInGangTurf) && attemptLimit > 0);

            return roadInZone;
        }
    }
}

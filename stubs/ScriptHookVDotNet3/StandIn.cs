// Plain stand-in for the game and its script hook: the stand-in's own controls (host program, tests).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public static class StandIn
    {
        public const int FrameMs = 50;
        // One game minute passes every two seconds of game time.
        private const int ClockFactor = 30;

        private static readonly List<Script> scripts = new List<Script>();
        private static readonly HashSet<Script> stopped = new HashSet<Script>();
        private static readonly HashSet<Control> pending = new HashSet<Control>();
        private static readonly HashSet<Control> held = new HashSet<Control>();
        private static readonly HashSet<Control> released = new HashSet<Control>();
        private static readonly Dictionary<string, (float minX, float minY, float maxX, float maxY)> zones = new Dictionary<string, (float, float, float, float)>();
        internal static readonly List<Entity> World = new List<Entity>();
        internal static readonly List<Blip> Blips = new List<Blip>();
        internal static readonly HashSet<Control> JustPressed = new HashSet<Control>();
        internal static readonly HashSet<Control> JustReleased = new HashSet<Control>();
        internal static readonly HashSet<Control> Disabled = new HashSet<Control>();
        internal static int NextHandle;
        internal static int Time;
        internal static DateTime Clock;
        internal static Player Player;
        internal static Entity AimTarget;

        public static List<string> Lines { get; } = new List<string>();
        public static IReadOnlyList<Script> Scripts => scripts;
        public static IEnumerable<Entity> Entities => World.ToList();

        static StandIn()
        {
            Reset();
        }

        public static void Print(string line)
        {
            Lines.Add(line);
            Console.WriteLine(line);
        }

        public static void Reset()
        {
            World.Clear();
            Blips.Clear();
            scripts.Clear();
            stopped.Clear();
            pending.Clear();
            held.Clear();
            released.Clear();
            JustPressed.Clear();
            JustReleased.Clear();
            Disabled.Clear();
            zones.Clear();
            Lines.Clear();
            NextHandle = 1;
            Time = 0;
            Clock = new DateTime(2000, 1, 1, 12, 0, 0);
            AimTarget = null;
            PedGroup.Groups.Clear();
            PedGroup.Leaders.Clear();
            RelationshipGroup.Relations.Clear();
            Player = new Player(new Ped(new Model(PedHash.Franklin), Vector3.Zero) { IsPersistent = true, RelationshipGroup = "PLAYER" }); // the player's own group
            UI.Screen.LastHelp = null;
        }

        internal static void Register(Script script)
        {
            scripts.Add(script);
        }

        // Time passes by one frame without running the scripts (also a script's own Yield).
        internal static void Step()
        {
            Time += FrameMs;
            Clock = Clock.AddMilliseconds(FrameMs * ClockFactor);
        }

        public static void Frames(int n = 1)
        {
            for (int i = 0; i < n; i++)
            {
                Step();
                // A control pressed for one frame is released on the next.
                JustReleased.Clear();
                JustReleased.UnionWith(released);
                JustReleased.UnionWith(JustPressed.Where(c => !held.Contains(c)));
                released.Clear();
                JustPressed.Clear();
                JustPressed.UnionWith(pending);
                pending.Clear();
                Disabled.Clear();
                CollectPickups();
                Raise(s => s.RaiseTick());
            }
        }

        // The player alive and on foot collects the ambient pickups within 1.5 m, with their cash.
        private static void CollectPickups()
        {
            Ped player = Player.Character;
            foreach (Prop pickup in World.OfType<Prop>().Where(p => p.IsPickup && player.IsAlive && !player.IsInVehicle() && p.Position.DistanceTo(player.Position) < 1.5f).ToList())
            {
                Player.Money += pickup.Cash;
                pickup.Delete();
            }
        }

        public static void Wait(int ms)
        {
            int end = Time + ms;
            while (Time < end)
            {
                Frames();
            }
        }

        public static void Key(Keys key)
        {
            var args = new KeyEventArgs(key);
            Raise(s => s.RaiseKeyUp(args));
        }

        public static void Press(Control c)
        {
            pending.Add(c);
        }

        // Held from the next frame on, which is the frame it is just pressed.
        public static void Hold(Control c)
        {
            if (held.Add(c))
            {
                pending.Add(c);
            }
        }

        public static void Release(Control c)
        {
            if (held.Remove(c))
            {
                released.Add(c);
            }
        }

        internal static bool IsPressed(Control c) => held.Contains(c) || JustPressed.Contains(c);

        public static void MovePlayer(Vector3 p)
        {
            Move(Player.Character, p);
        }

        // Who sits in a vehicle moves with it.
        public static void Move(Entity e, Vector3 p)
        {
            foreach (Entity moved in World.Where(x => x == e || (x as Ped)?.CurrentVehicle == e))
            {
                moved.Position = p;
                moved.MovedAt = Time;
            }
            // A ped moved onto the vehicle its task sends it into gets in (any seat: the driver's first).
            if (e is Ped ped && ped.CurrentStep is TaskStep step && step.Name == "EnterVehicle" && step.Target is Vehicle v && p.DistanceTo(v.Position) < 2f)
            {
                ped.SetIntoVehicle(v, step.Seat == VehicleSeat.Any && v.IsSeatFree(VehicleSeat.Driver) ? VehicleSeat.Driver : step.Seat);
            }
        }

        // What the player aims at, the player kills with its current weapon.
        public static void Kill(Entity e)
        {
            e.Health = 0;
            if (AimTarget == e)
            {
                e.Killer = Player.Character;
                e.CauseOfDeath = Player.Character.Weapons.Current.Hash;
            }
        }

        public static Ped Spawn(PedHash model, Vector3 p)
        {
            return GTA.World.CreatePed(model, p);
        }

        public static void Give(WeaponHash w)
        {
            Player.Character.Weapons.Give(w, 100, true, true);
        }

        public static void Aim(Entity e)
        {
            AimTarget = e;
        }

        public static void Zone(string code, float minX, float minY, float maxX, float maxY)
        {
            zones[code] = (minX, minY, maxX, maxY);
        }

        // The last zone named that holds the point; "" where none does.
        internal static string ZoneAt(Vector3 p)
        {
            return zones.LastOrDefault(z => p.X >= z.Value.minX && p.X <= z.Value.maxX && p.Y >= z.Value.minY && p.Y <= z.Value.maxY).Key ?? "";
        }

        public static string Describe(Entity e)
        {
            string kind = e is Ped ? "ped" : e is Vehicle ? "vehicle" : "prop";
            string task = ((e as Ped)?.TaskName ?? "-") + ((e as Ped)?.CurrentStep?.To is Vector3 to ? ">" + F(to.X) + "," + F(to.Y) + "," + F(to.Z) : "");
            string blip = e.AttachedBlip is Blip b ? "blip:" + b.Sprite + "/" + b.Color : "-";
            return string.Join(" ", e.Handle, kind, e.Model, F(e.Position.X), F(e.Position.Y), F(e.Position.Z), e.Health, task, blip);
        }

        private static string F(float v) => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

        // How one relationship group stands to another (Neutral where nothing was set).
        public static Relationship Relation(RelationshipGroup from, RelationshipGroup to)
        {
            return RelationshipGroup.Relations.TryGetValue((from.Hash, to.Hash), out Relationship relationship) ? relationship : Relationship.Neutral;
        }

        public static void Abort()
        {
            Raise(s => s.RaiseAborted());
        }

        public static Entity Find(int handle)
        {
            return World.FirstOrDefault(e => e.Handle == handle);
        }

        private static void Raise(Action<Script> action)
        {
            foreach (Script script in scripts.ToList())
            {
                if (stopped.Contains(script))
                {
                    continue;
                }
                try
                {
                    action(script);
                }
                catch (Exception ex)
                {
                    Print("error: " + ex);
                    stopped.Add(script);
                }
            }
        }
    }
}

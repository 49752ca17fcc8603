// The host program: does the game's part for the script (loads scripts/, runs frames, reads commands).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA;
using GTA.Math;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            StandIn.Reset();
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string path = Path.Combine("scripts", new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            foreach (string file in Directory.GetFiles("scripts", "*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
                {
                    try
                    {
                        Activator.CreateInstance(type);
                        Console.WriteLine("script: " + type.FullName);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Console.WriteLine("error: " + ex.InnerException);
                    }
                }
            }
            Console.WriteLine("scripts created: " + StandIn.Scripts.Count);

            string line;
            // Commands come from standard input, not from the game, and the loop ends at end of
            // input or on "quit".
            while ((line = Console.ReadLine()) != null)
            {
                string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (a.Length == 0)
                {
                    continue;
                }
                try
                {
                    if (!Run(a))
                    {
                        return;
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException)
                {
                    Console.WriteLine("? " + line);
                }
            }
        }

        private static bool Run(string[] a)
        {
            switch (a[0])
            {
                case "tick": StandIn.Frames(a.Length > 1 ? int.Parse(a[1]) : 1); break;
                case "wait": StandIn.Wait(int.Parse(a[1])); break;
                case "key": StandIn.Key(Parse<Keys>(a[1])); break;
                case "press": StandIn.Press(Parse<GTA.Control>(a[1])); break;
                case "hold": StandIn.Hold(Parse<GTA.Control>(a[1])); break;
                case "release": StandIn.Release(Parse<GTA.Control>(a[1])); break;
                case "player": StandIn.MovePlayer(Position(a, 1)); break;
                case "peds":
                    foreach (Entity entity in StandIn.Entities)
                    {
                        Console.WriteLine(StandIn.Describe(entity));
                    }
                    break;
                case "move": StandIn.Move(Find(a[1]), Position(a, 2)); break;
                case "kill": StandIn.Kill(Find(a[1])); break;
                case "spawn": Console.WriteLine(StandIn.Describe(StandIn.Spawn(Parse<PedHash>(a[1]), Position(a, 2)))); break;
                case "give": StandIn.Give(Parse<WeaponHash>(a[1])); break;
                case "aim": StandIn.Aim(Find(a[1])); break;
                case "zone": StandIn.Zone(a[1], Number(a[2]), Number(a[3]), Number(a[4]), Number(a[5])); break;
                case "quit": StandIn.Abort(); return false;
                default: Console.WriteLine("? " + string.Join(" ", a)); break;
            }
            return true;
        }

        private static T Parse<T>(string name) => (T)Enum.Parse(typeof(T), name, true);

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static Vector3 Position(string[] a, int i) => new Vector3(Number(a[i]), Number(a[i + 1]), Number(a[i + 2]));

        private static Entity Find(string handle) => StandIn.Find(int.Parse(handle)) ?? throw new ArgumentException(handle);
    }
}

// Plain stand-in for the game and its script hook: scripts and their INI settings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        private int nextTick;

        protected Script()
        {
            StandIn.Register(this);
        }

        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event EventHandler Aborted;

        // Milliseconds of game time between two ticks; 0 ticks every frame.
        public int Interval { get; set; }

        // The script waits for the next frame: a frame's time passes while it waits.
        public static void Yield()
        {
            StandIn.Step();
        }

        internal void RaiseTick()
        {
            if (StandIn.Time < nextTick)
            {
                return;
            }
            nextTick = StandIn.Time + Interval;
            Tick?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);

        internal void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);

        internal void RaiseAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    public sealed class ScriptSettings
    {
        private readonly string path;
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private ScriptSettings(string path)
        {
            this.path = path;
        }

        public static ScriptSettings Load(string filename)
        {
            var settings = new ScriptSettings(filename);
            if (!File.Exists(filename))
            {
                return settings;
            }
            Dictionary<string, string> section = settings.Section("");
            foreach (string raw in File.ReadAllLines(filename))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("//"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = settings.Section(line.Substring(1, line.Length - 2).Trim());
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return settings;
        }

        private Dictionary<string, string> Section(string name)
        {
            if (!sections.TryGetValue(name, out var section))
            {
                section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                sections[name] = section;
            }
            return section;
        }

        public T GetValue<T>(string section, string name, T defaultvalue)
        {
            if (!sections.TryGetValue(section, out var keys) || !keys.TryGetValue(name, out string text))
            {
                return defaultvalue;
            }
            try
            {
                Type type = typeof(T);
                if (type.IsEnum)
                {
                    return (T)Enum.Parse(type, text, true);
                }
                return (T)TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }
            catch (Exception)
            {
                return defaultvalue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            Section(section)[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool Save()
        {
            using (var writer = new StreamWriter(path))
            {
                foreach (var section in sections.Where(s => s.Value.Count > 0))
                {
                    if (section.Key.Length > 0)
                    {
                        writer.WriteLine("[" + section.Key + "]");
                    }
                    foreach (var pair in section.Value)
                    {
                        writer.WriteLine(pair.Key + "=" + pair.Value);
                    }
                    writer.WriteLine();
                }
            }
            return true;
        }
    }
}

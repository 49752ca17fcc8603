// Plain stand-in for the game and its script hook: scripts and their INI settings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace GTA
{
    /// <summary>
    /// Scripts register with StandIn when constructed and are driven by its Tick, KeyUp and Aborted
    /// raises. ScriptSettings reads an INI file once and, unlike the script hook's, offers only
    /// loading and GetValue, with no setting or saving; a missing file gives empty settings.
    /// </summary>
    public abstract class Script
    {
        protected Script()
        {
            StandIn.Register(this);
        }

        public event EventHandler Tick;
        public event KeyEventHandler KeyUp;
        public event EventHandler Aborted;

        // The script waits for the next frame: a frame's time passes while it waits.
        public static void Yield()
        {
            StandIn.Step();
        }

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);

        internal void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);

        internal void RaiseAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    public sealed class ScriptSettings
    {
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private ScriptSettings()
        {
        }

        public static ScriptSettings Load(string filename)
        {
            var settings = new ScriptSettings();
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
    }
}

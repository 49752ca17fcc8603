/*
 * Holds the mod's whole persistent state and reads and writes it as one binary-serialized object.
 * Load either deserializes the save file and runs Preload to rebuild runtime state, or builds
 * fresh state through the constructor from gangs.xml, zones.xml and turves.xml. Initialize is a
 * separate public step that the shown methods never call; it loads the crew and initializes turfs
 * and the stash. Save first pulls live state (spawned crew peds, the stash, VendorHandler's vendor
 * list) into the object, then writes the file and restarts the autosave timer shared with Main.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using GTA;
using GTA.Math;
using RespectMoneyPower.Models;
using RespectMoneyPower.Logic;

namespace RespectMoneyPower
{
    [Serializable]
    public class Data
    {
        /// <summary>
        /// Added to Game.GameTime in Save to schedule the next autosave, so it is in the same
        /// milliseconds as game time: 300000 is five minutes.
        /// </summary>
        public const int AutosaveInterval = 300000;

        public Gang PlayerGang { get; set; }
        public Inventory Inventory { get; set; }
        public Crew Crew { get; set; }
        public Stash Stash { get; set; }
        public Gang[] Gangs { get; set; }
        public List<Zone> Zones { get; set; }
        public Turf[] Turves { get; set; }
        public List<DrugVendor> Vendors { get; set; }
        public Tutorial Tutorial { get; set; }

        /// <summary>
        /// The initializer runs only in the constructor; BinaryFormatter does not run initializers
        /// on deserialization, so a loaded save keeps its stored value rather than rereading the
        /// config.
        /// </summary>
        public bool ShowBlipsOnMinimap = Main.Configuration.GetValue("CONFIG", "ShowBlipsOnMinimap", false);

        /// <summary>
        /// Static, so it is never part of the saved object; Load sets it to say whether a save was
        /// read or fresh data was created.
        /// </summary>
        [NonSerialized]
        public static string LoadMessage = string.Empty;

        public void Save(bool notify = false)
        {
            if (Crew != null)
            {
                foreach (CrewMember crewMember in Crew.Members)
                {
                    if (crewMember.IsSpawned)
                    {
                        // Refreshes each spawned member's PedData from its live Ped so the
                        // serialized copy matches the world; unspawned members keep their stored
                        // data.
                        crewMember.PedData.Update(crewMember.Ped, true);
                    }
                }
            }

            // Stash is used without a null check here and in Preload and Initialize; the
            // constructor always assigns it.
            Stash.Save();

            // Copies VendorHandler's static list onto this object, since only this object gets
            // serialized.
            Vendors = VendorHandler.Vendors;

            // save to file
            const string saveDir = @"scripts/RespectMoneyPower/saves";
            var saveFilePath = Path.Combine(saveDir, "savegame.dat");
            // A no-op when the folder exists, but needed on the first save before the file can be
            // created.
            Directory.CreateDirectory(saveDir);
            var binaryFormatter = new BinaryFormatter();
            // FileMode.Create truncates any existing save, so the whole object graph is rewritten
            // each time; every type reachable from this object must be serializable or Serialize
            // throws.
            using (var fileStream = new FileStream(saveFilePath, FileMode.Create))
            {
                binaryFormatter.Serialize(fileStream, this);
            }

            if (notify)
            {
                GTA.UI.Notification.PostTicker("Mod data successfully saved.", true, true);
            }

            // Runs after manual saves too, so any save pushes the next autosave a full interval
            // away.
            Main.NextAutosaveTime = Game.GameTime + AutosaveInterval;
        }

        public static Data Load()
        {
            // Must match the path Save builds from saveDir and the file name.
            const string saveFilePath = @"scripts/RespectMoneyPower/saves/savegame.dat";
            if (File.Exists(saveFilePath))
            {
                var binaryFormatter = new BinaryFormatter();

                using (var fileStream = new FileStream(saveFilePath, FileMode.Open))
                {
                    LoadMessage = "Save data successfully loaded.";
                    // Deserialization skips the constructor, so no XML is read here; Preload
                    // restores the state that lives outside the saved fields.
                    var data = (Data)binaryFormatter.Deserialize(fileStream);
                    data.Preload();
                    return data;
                }
            }
            else
            {
                LoadMessage = "Initialized new save data.";
                // No save file yet: the constructor builds everything from the XML files.
                return new Data();
            }
        }

        /// <summary>
        /// Order matters: gangs are initialized before zones load against the Gangs array, and only
        /// Playable zones are loaded. The blip setting is copied to TurfBlip before turfs load.
        /// Crew is not touched here; Initialize handles it.
        /// </summary>
        private void Preload()
        {
            // Load gangs
            foreach (Gang gang in Gangs)
            {
                gang.Initialize();
            }

            foreach (Zone zone in Zones)
            {
                if (zone.Playable)
                {
                    zone.Load(Gangs);
                }
            }

            TurfBlip.ShowBlipsOnMinimap = ShowBlipsOnMinimap;

            foreach (Turf turf in Turves)
            {
                turf.Load();
            }

            // Load player's inventory
            Inventory.Load();

            // Reset the player's inventory character
            Inventory.Owner= Game.Player.Character;
            // Set again as in the constructor, alongside the reassigned owner.
            Inventory.IsPlayerInventory = true;

            Stash.Load();

            Tutorial.Load();
        }

        /// <summary>
        /// Crew may be null, as in fresh data where the constructor never assigns it, but Turves
        /// and Stash must exist.
        /// </summary>
        public void Initialize()
        {
            Debug.Log("[DEBUG] Initializing crew ...");
            Crew?.Load();

            foreach (var turf in Turves)
            {
                Debug.Log($"[DEBUG] Initializing turf {turf.Name} ...");
                turf.Initialize();
                Debug.Log($"[INFO] Initialized turf {turf.Name} ...");
            }

            Debug.Log("[INFO] Initializing stash ...");
            Stash.Initialize();
        }

        /// <summary>
        /// Needs all three XML files; a missing file or a Gang element without a Name attribute
        /// throws. Gang order follows document order. Crew stays null, and Vendors stays null until
        /// the first Save.
        /// </summary>
        public Data()
        {
            // Loads a list of gangs, one per string "Name" in gangs.xml
            List<string> gangNames = new List<string>();

            XmlDocument gangsXml = new XmlDocument();
            gangsXml.Load(@"scripts/RespectMoneyPower/gangs.xml");

            // "//Gang" matches Gang elements at any depth of the document.
            var gangNodes = gangsXml.SelectNodes("//Gang");

            foreach (XmlNode gangNode in gangNodes)
            {
                string gangName = gangNode.Attributes["Name"].Value;

                gangNames.Add(gangName);
            }

            // Names are collected first so the array can be sized exactly.
            Gangs = new Gang[gangNames.Count];

            for (int i = 0; i < gangNames.Count; i++)
            {
                Gangs[i] = new Gang(gangNames[i]);
            }

            // Zones and turfs receive the same Gang instances, so state changed through one is
            // seen by the other.
            Zones = LoadZonesFromXml(@"scripts/RespectMoneyPower/zones.xml", Gangs);
            Turves = LoadTurvesFromXml(@"scripts/RespectMoneyPower/turves.xml", Gangs);

            // Initializing the player's stuff
            Inventory = new Inventory(Game.Player.Character);
            Inventory.IsPlayerInventory = true;
            Stash = new Stash();
            Tutorial = new Tutorial();
        }

        /// <summary>
        /// Each Zone element needs a Name attribute and a Demand child; invariant culture makes
        /// "0.5" parse the same under any locale. Unlike Preload, every zone here is initialized
        /// and loaded, whatever its Playable flag.
        /// </summary>
        private List<Zone> LoadZonesFromXml(string filePath, Gang[] gangs)
        {
            var invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
            List<Zone> zones = new List<Zone>();
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);

            XmlNodeList zoneNodes = doc.SelectNodes("//Zone");
            foreach (XmlNode zoneNode in zoneNodes)
            {
                // Read basic zone data (name and demand) from the XML
                string zoneName = zoneNode.Attributes["Name"].Value;
                float demand = float.Parse(zoneNode["Demand"].InnerText, invariantCulture);

                // Create a new zone instance
                Zone zone = new Zone(zoneName, demand, true);

                // Initialize the zone and load it for the gangs
                zone.Initialize();
                zone.Load(gangs);

                // Add the initialized zone to the list
                zones.Add(zone);
            }

            return zones;
        }

        /// <summary>
        /// Each Turf is built from its raw XML node and loaded right after creation; the array
        /// keeps document order.
        /// </summary>
        public Turf[] LoadTurvesFromXml(string filePath, Gang[] gangs)
        {
            List<Turf> turves = new List<Turf>();
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);

            XmlNodeList turfNodes = doc.SelectNodes("//Turf");
            foreach (XmlNode turfNode in turfNodes)
            {
                // Initialize a new Turf with the given gangs
                Turf turf = new Turf(turfNode, gangs);

                // Add the turf to the list
                turves.Add(turf);

                // Load the turf
                turf.Load();
            }

            return turves.ToArray();
        }
    }
}

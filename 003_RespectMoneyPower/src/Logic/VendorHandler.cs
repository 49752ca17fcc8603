/*
 * Places drug vendors at positions read from an XML file, keeps map blips for them and respawns
 * them when the in-game day changes. SpawnDealers either builds a fresh vendor per location or
 * reloads the existing ones, clearing blips before and rebuilding them after. Update, throttled to
 * once per second, drops dead or fleeing vendors and restocks on a new day. Vendors is static and
 * shared, and SpawnDealers must run before Update, whose loop dereferences it.
 */
using GTA;
using GTA.Math;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RespectMoneyPower.Logic
{
    public class VendorHandler : IUpdatable
    {
        /// <summary>
        /// Taken when the handler is built, so the first Update does not restock unless the day has
        /// already changed.
        /// </summary>
        private int LastRestockDay = World.CurrentDate.DayOfYear;
        private int Timer;
        public static List<DrugVendor> Vendors { get; set; }
        private List<Blip> Blips = new List<Blip>();
        /// <summary>
        /// ToggleBlips builds blips only when none exist, so setting true twice adds no duplicates.
        /// </summary>
        public bool ShowBlips
        {
            get => BlipsEnabled;
            set
            {
                ToggleBlips(value);
                BlipsEnabled = value;
            }
        }

        private bool BlipsEnabled = true;

        private readonly (Vector3 Position, float Heading, Gang gang)[] Locations;

        public VendorHandler(string filePath)
        {
            Locations = LoadLocationsFromXml(filePath);
        }

        public void SpawnDealers(bool restock = false)
        {
            ToggleBlips(false);
            // Short-circuiting keeps Any from being called on a null list. A forced restock, a
            // null list or an empty one rebuilds all vendors; otherwise each existing vendor is
            // reloaded.
            if ((restock || Vendors == null) || !Vendors.Any())
            {
                if (Vendors != null && Vendors.Any())
                {
                    // Old vendors are deleted before the list is replaced, so a restock does not
                    // leave the previous ones in the world.
                    foreach (DrugVendor v in Vendors)
                    {
                        v.Delete();
                    }
                }

                Vendors = new List<DrugVendor>();
                // One vendor per parsed location, in file order.
                foreach (var loc in Locations)
                {
                    var gang = loc.gang;
                    var pos = new PositionData(loc.Position, loc.Heading);
                    DrugVendor dealer = new DrugVendor(gang, pos);

                    Vendors.Add(dealer);
                }
            }
            else
            {
                foreach (DrugVendor d in Vendors)
                {
                    d.Load();
                }

            }

            // Blips were cleared at the start, so this rebuilds them from the current vendors when
            // enabled.
            ToggleBlips(BlipsEnabled);
            LastRestockDay = World.CurrentDate.DayOfYear;
        }


        public void Update()
        {
            if (!IsWaiting)
            {
                foreach (var d in Vendors)
                {
                    if (d.IsDead || d.IsFleeing)
                    {
                        // Deletes the blip the vendor itself holds, if any, before the vendor
                        // leaves the list.
                        d.Blip?.Delete();
                    }
                }
                Vendors.RemoveAll(d => d.IsDead || d.IsFleeing);

                // Restocks when the in-game day of year differs from the stored one, so the turn of
                // the year restocks too.
                if (World.CurrentDate.DayOfYear != LastRestockDay)
                {
                    SpawnDealers(true);
                    GTA.UI.Notification.Show("All drug dealers have been restocked.", false);
                }
                Wait(1000);
            }

        }

        public void Abort()
        {
            foreach (var blip in Blips)
            {
                blip.Delete();
            }
        }

        public bool IsWaiting { get => Game.GameTime < Timer; }
        public void Wait(int ms)
        {
            Timer = Game.GameTime + ms;
        }

        private void AddDealerBlip(DrugVendor vendor)
        {
            var blip = World.CreateBlip(vendor.Position);
            blip.Sprite = BlipSprite.SpecialForceMission;
            blip.Scale = 0.8f;
            blip.IsShortRange = true;
            blip.Color = BlipColor.YellowMission;
            blip.Name = "Drug Dealer";

            Blips.Add(blip);
        }

        /// <summary>
        /// True builds one blip per vendor only when the list is empty; false deletes every blip
        /// and empties the list so the next true rebuilds.
        /// </summary>
        private void ToggleBlips(bool toggle)
        {
            if (toggle)
            {
                if (!Blips.Any())
                {
                    foreach (var d in Vendors)
                    {
                        AddDealerBlip(d);
                    }
                }
            }
            else
            {
                foreach (var blip in Blips)
                {
                    blip.Delete();
                }
                Blips.Clear();
            }
        }

        /// <summary>
        /// Expects a Gangs root with Gang elements carrying a Name attribute and Dealer children
        /// whose text is x,y,z,heading; 12.5,-300,29.1,90 gives position (12.5, -300, 29.1) facing
        /// 90. A Dealer with other than four parts or an unparsable value is skipped, as is every
        /// Dealer of a gang that Main.FindGangByName does not find; a Gang without Name throws when
        /// Value is read.
        /// </summary>
        private (Vector3 Position, float Heading, Gang gang)[] LoadLocationsFromXml(string filePath)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(filePath);


            var gangNodes = xmlDoc.SelectNodes("/Gangs/Gang");

            if (gangNodes != null)
            {

                List<(Vector3 Position, float Heading, Gang gang)> locations = new List<(Vector3 Position, float Heading, Gang gang)>();

                foreach (XmlNode gangNode in gangNodes)
                {
                    string gangName = gangNode.Attributes["Name"].Value;
                    Gang gang = Main.FindGangByName(gangName);
                    if (gang != null)
                    {
                        var dealerNodes = gangNode.SelectNodes("Dealer");
                        if (dealerNodes != null)
                        {
                            // Invariant culture makes the decimal separator a dot whatever the
                            // system locale.
                            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

                            foreach (XmlNode dealerNode in dealerNodes)
                            {
                                string[] values = dealerNode.InnerText.Split(',');
                                if (values.Length == 4 &&
                                    float.TryParse(values[0], System.Globalization.NumberStyles.Float, provider, out float x) &&
                                    float.TryParse(values[1], System.Globalization.NumberStyles.Float, provider, out float y) &&
                                    float.TryParse(values[2], System.Globalization.NumberStyles.Float, provider, out float z) &&
                                    float.TryParse(values[3], System.Globalization.NumberStyles.Float, provider, out float heading))
                                {
                                    Vector3 position = new Vector3(x, y, z);
                                    locations.Add((position, heading, gang));
                                }
                            }
                        }
                    }
                }

                return locations.ToArray();
            }
            return null;
        }
    }
}

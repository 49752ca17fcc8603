/*
 * Holds an owner's drug stock, money and armor counts, plus a per-drug flag that decides which
 * drugs are offered for sale. The base constructor creates a zero-quantity Drug for each of the
 * first eight DrugType values, matching Selling flags, and then calls Load. The typed constructor
 * then randomizes stock and money. Sell removes the sold units and pays either the game player,
 * also updating zone reputation and hustle earnings, or this inventory's own Money, depending on
 * IsPlayerInventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using BehavioursFramework;
using RespectMoneyPower.Missions;

namespace RespectMoneyPower.Models
{
    /// <summary>
    /// Owner, IsPlayerInventory and Loaded are not serialized and have to be set again after
    /// loading.
    /// </summary>
    [Serializable]
    public class Inventory
    {
        [NonSerialized]
        public Ped Owner;

        [NonSerialized]
        public bool IsPlayerInventory;

        [NonSerialized] public bool Loaded;

        public Dictionary<DrugType,Drug> Drugs { get; private set; }
        public Dictionary<string, int> Armors = new Dictionary<string, int>();
        public int Money { get; set; }


        /// <summary>
        /// Seeding DrugType 0 to 7 guarantees that Selling lookups and the eight-slot shuffle in
        /// the typed constructor find an entry for each type.
        /// </summary>
        public Inventory(Ped ped = null)
        {
            Owner = ped;
            Drugs = new Dictionary<DrugType, Drug>();


            // Add drugs to dictionary
            for (int i = 0; i < 8; i++)
            {
                var type = (DrugType)i;
                AddDrug(type, 0, 0);
            }

            // Selling is keyed by the Drug instances themselves. AddDrug keeps an existing
            // instance, so these keys stay valid.
            Selling = new Dictionary<Drug, bool>();

            
            for (int i = 0; i < 8; i++)
            {
                var type = (DrugType)i;
                Selling.Add(Drugs[type], false);
            }
            
            Load();
        }

        public Inventory(InventoryType type, Ped ped = null) : this(ped)
        {
            // Orders the drugs by a random key to shuffle them.
            List<Drug> shuffledDrugs = Drugs.Values.OrderBy(x => Random.Next()).ToList();

            if (type == InventoryType.StreetDealer)
            {
                // A street dealer gets 50 to 999 money. It considers one to three drug types,
                // always the first ones in enum order, with a 50% chance each. A chosen type gets
                // 1 to 27 grams, plus 1 or 2 ounces one time in three, and its Selling flags stay
                // false.
                Money = Random.Next(50, 1000);
                int drugCount = Random.Next(1, 4);
                for (int i = 0; i < drugCount; i++)
                {
                    var drugType = (DrugType)i;
                    if (Random.Next(0, 2) == 1)
                    {
                        int grams = Random.Next(1, 28);
                        int ounces = Random.Next(0, 3) == 1 ? Random.Next(1, 3) : 0;
                        AddDrug(drugType, grams, ounces);
                    }
                }
            }
            else
            {
                // Other inventory types get 100 to 1999 money. Four random drugs get 1 to 17
                // ounces and are marked for sale, and the other four are marked not for sale.
                Money = Random.Next(100, 2000);
                for (int i = 0; i < 4; i++)
                {
                    Drug drug = shuffledDrugs[i];
                    int ounces = Random.Next(1, 18);
                    drug.Add(0, ounces);
                    Selling[drug] = true;
                }
                for (int i = 4; i < 8; i++)
                {
                    Drug drug = shuffledDrugs[i];
                    Selling[drug] = false;
                }
            }
        }

        private static Random Random => Main.Random;

        public Dictionary<Drug, bool> Selling { get; set; }

        public bool IsEmpty => Drugs.Values.All(val => val.Empty);

        public bool CanSell => DrugsForSale.Any();
        /// <summary>
        /// A drug is for sale only when it is both non-empty and flagged in Selling.
        /// </summary>
        public List<Drug> DrugsForSale => NonEmptyDrugs.Where(x => Selling[x]).ToList();

        public Drug GetDrug(string name)
        {
            // The name must match a DrugType member exactly, or Enum.Parse throws.
            var type = (DrugType)Enum.Parse(typeof(DrugType), name);
            return Drugs[type];            
        }

        public List<Drug> NonEmptyDrugs => Drugs.Values.Where(val => !val.Empty).ToList();
        public List<Drug> GetDrugsInUnit(int unitIndex) => Drugs.Values.Where(val => val.Units[unitIndex] > 0).ToList();

        /// <summary>
        /// Merges only the non-empty drugs of the other inventory, not its money, and leaves the
        /// source unchanged. For the player, it posts one notification line per drug.
        /// </summary>
        public void Add(Inventory inventory)
        {
            string notificationText = IsPlayerInventory ? "~bold~Inventory Pickup~bold~\n" : string.Empty;
            if (!inventory.IsEmpty)
            {
                foreach (var drug in inventory.Drugs.Values)
                {
                    if (drug.Empty) continue;

                    AddDrug(drug.Type,drug.Units);
                    notificationText += drug.AmountName(drug.Units) + "\n";
                }

                if (IsPlayerInventory)
                {
                   Notification.PostTicker(notificationText, false, true);
                }
            }
        }
        /// <summary>
        /// Zeroes money and drug quantities but keeps the Selling flags and Armors.
        /// </summary>
        public void Clear()
        {
            Money = 0;
            foreach (var drug in Drugs.Values)
            {
                drug.TotalGrams = 0;
            }
        }
        public void AddDrug(DrugType type, int grams = 0, int ounces = 0)
        {
            if (!Drugs.ContainsKey(type))
            {
                Drug drug = new Drug(type);
                Drugs.Add(type, drug);
            }

            Drugs[type].Add(grams, ounces);
        }

        /// <summary>
        /// units[0] is passed as grams and units[1] as ounces, matching the other overload.
        /// </summary>
        public void AddDrug(DrugType type, int[] units)
        {
            if (!Drugs.ContainsKey(type))
            {
                Drug drug = new Drug(type);
                Drugs.Add(type, drug);
            }

            Drugs[type].Add(units[0], units[1]);
        }
        public void TakeDrug(DrugType type, int grams, int ounces = 0)
        {
            Drugs[type].Take(grams, ounces);
        }

        public void TakeDrug(DrugType type, int[] units)
        {
            Drugs[type].Take(units[0], units[1]);
        }

        public (int money,float rep) Sell(DrugSale sale)
        {
            // Units are removed before any payment is made.
            TakeDrug(sale.Drug, sale.Units);
            

            if (IsPlayerInventory)
            {
                Game.Player.Money += sale.Price;
                // Zone reputation is capped at 1; for example, 0.95 plus a 0.1 sale gives 1.
                Main.CurrentZone.Reputation = Math.Min(1f, Main.CurrentZone.Reputation + sale.Reputation);
                var hustle = Drugs[sale.Drug].SaleMission;
                if (hustle != null)
                {
                    hustle.Earnings += sale.Price;
                }
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PICK_UP", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
            }
            else
            {
                Money += sale.Price;
            }
            
            return (sale.Price, sale.Reputation);
        }

        /// <summary>
        /// Builds a street sale on this inventory and runs it through Sell exactly like a real
        /// sale.
        /// </summary>
        public (int money, float rep) SimulateSale()
        {
            DrugSale sale = new DrugSale(SaleType.StreetSale, this, 0f);
            return Sell(sale);
        }
        /// <summary>
        /// Spawns a drug package pickup at Owner's position, with one of two models chosen 50/50,
        /// and a cash pickup worth Money. Only the drug prop is returned, and the inventory itself
        /// is not cleared.
        /// </summary>
        public Prop Drop()
        {
            var dropModel = (Model)(Random.Next(0, 2) == 1 ? "prop_drug_package_02" : "hei_prop_hei_drug_pack_02");
            var prop = World.CreateAmbientPickup((PickupType)738282662, Owner.Position, dropModel, 1);
            World.CreateAmbientPickup(PickupType.MoneyVariable, Owner.Position, (Model)"prop_cash_pile_02", Money);

            return prop;
        }

        /// <summary>
        /// Calls Load on each drug and rebuilds Selling with every flag false when it is null, then
        /// marks the inventory as loaded.
        /// </summary>
        public void Load()
        {
            foreach (var drug in Drugs.Values)
            {
                drug.Load();
            }

            if(Selling == null)
            {
                Selling = new Dictionary<Drug, bool>();
                for (int i = 0; i < 8; i++)
                {
                    var type = (DrugType)i;
                    Selling.Add(Drugs[type], false);
                }
            }
            Loaded = true;
        }
    }
}

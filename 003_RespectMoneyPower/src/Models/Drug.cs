/*
 * Models one drug type held in an inventory. Only Type, Price and TotalGrams are serialized. Load
 * rebuilds the name, unit names, value range, package list and purchase ranges from Type, so it
 * must run on a restored drug before those fields are used. Stock is a single count of small
 * units, and Grams and Ounces split it using the small-per-large ratio in Unit. The constructor
 * calls Load before pricing because the price is drawn from the Value range that Load sets.
 */
using RespectMoneyPower.Missions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Models
{
    [Serializable]
    public class Drug
    {
        /// <summary>
        /// Layout: small unit name, large unit name, small units per large unit.
        /// </summary>
        private static readonly (string, string,int) DefaultUnit = ("Gram", "Ounce", 28);
        private static readonly (string, int)[] DefaultQuantities = { ("Gram", 1), ("Ounce", 28) };

        [NonSerialized] public string Name;
        [NonSerialized] public (string, string, int) Unit;
        [NonSerialized] public (int, int) Value;
        /// <summary>
        /// Each entry is a package name, the small units in that package, and the price of that
        /// package; DrugSale picks among these.
        /// </summary>
        [NonSerialized] public (string, int, int)[] Quantities;
        /// <summary>
        /// Minimum and maximum amounts, in small units, for each sale type.
        /// </summary>
        [NonSerialized] public Dictionary<SaleType, (int,int)> PurchaseRanges;
        [NonSerialized] public Hustle SaleMission;

        public DrugType Type { get; private set; }
        public int Price { get; private set; }
        public int TotalGrams { get; set; }
        /// <summary>
        /// With 60 weed in stock and 28 per ounce, Ounces is 2 and Grams is 4; crack splits on 35
        /// instead.
        /// </summary>
        public int Grams { get { return TotalGrams % Unit.Item3; } }
        public int Ounces { get { return TotalGrams / Unit.Item3; } }
        public int[] Units { get { return new int[] { Grams, Ounces }; } }
        public bool Empty { get { return TotalGrams <= 0; } }

        private static Random Random { get { return Main.Random; } }

        /// <summary>
        /// units[0] is the small count and units[1] the large one, as in Units. {4, 2} on weed
        /// gives "4 grams, 2 ounces of weed"; zero parts are left out.
        /// </summary>
        public string AmountName(int[] units)
        {
            string gramsPlural = units[0] > 1 ? "s" : string.Empty;
            string grams = units[0] > 0 ? $"{units[0]} {Unit.Item1.ToLower()}{gramsPlural}" : string.Empty;

            string ouncesPlural = units[1] > 1 ? "s" : string.Empty;
            string ounces = units[1] > 0 ? $", {units[1]} {Unit.Item2.ToLower()}{ouncesPlural}" : string.Empty;

            return grams + ounces + " of " + Name.ToLower();
        }

        public Drug(DrugType drugType)
        {
            Type = drugType;
            Load();


            // Weed, with Value (85, 250), draws Random.Next(17, 50) * 5, giving 85 to 245 in steps
            // of 5. Cocaine draws Next(50, 200) * 10, giving 500 to 1990.
            int priceStep = this.Type == DrugType.Weed || this.Type == DrugType.Crack ? 5 : 10;
            // Choose a random price within the range for the drug's value
            Price = Random.Next(Value.Item1 / priceStep, Value.Item2 / priceStep) * priceStep;
        }

        public void Add(int grams, int ounces = 0)
        {
            // Large units are converted to small: Add(3, 1) on weed adds 31.
            TotalGrams += grams + ounces * Unit.Item3;
        }

        public void Take(int grams,int ounces = 0)
        {
            TotalGrams -= grams + ounces * Unit.Item3;
            // Stock is clamped at zero rather than going negative.
            if(TotalGrams < 0) TotalGrams = 0;
        }

        public void Load()
        {
            // Name starts as the enum name; some cases below set it again.
            Name = Enum.GetName(typeof(DrugType), Type);

            switch (Type)
            {
                case DrugType.Weed:
                    Unit = DefaultUnit;
                    Value = (85, 250);
                    Quantities = new (string, int, int)[] { ("Gram",1, 10), ("Ounce", 28, 250) };
                    PurchaseRanges = new Dictionary<SaleType, (int, int)>()
                    {
                        { SaleType.StreetSale, (1, 20) },
                        { SaleType.Order, (5, 28) }
                    };
                    break;
                case DrugType.Crack:
                    // Crack is counted in rocks, 35 to a quarter, and sold singly or as a 5-rock
                    // "Gram" package for 80.
                    Unit = ("Rock", "Quarter", 35);
                    Value = (140, 500);
                    Quantities = new (string, int, int)[] { ("Rock", 1, 20), ("Gram", 5, 80) };
                    PurchaseRanges = new Dictionary<SaleType, (int, int)>()
                    {
                        { SaleType.StreetSale, (1, 25) },
                        { SaleType.Order, (15, 35) }
                    };
                    break;
                case DrugType.Cocaine:
                    Unit = DefaultUnit;
                    Value = (500, 2000);
                    Quantities = new (string, int, int)[] { ("Gram", 1, 120), ("Ounce", 28, 2000) };
                    PurchaseRanges = new Dictionary<SaleType, (int, int)>()
                    {
                        { SaleType.StreetSale, (1, 4) },
                        { SaleType.Order, (4, 28) }
                    };
                    break;
                case DrugType.Meth:
                    Name = "Meth";
                    Unit = DefaultUnit;
                    Value = (60, 300);
                    Quantities = new (string, int, int)[] { ("Gram", 1, 20), ("Ounce", 28, 300) };
                    PurchaseRanges = new Dictionary<SaleType, (int, int)>()
                    {
                        { SaleType.StreetSale, (1, 5) },
                        { SaleType.Order, (4, 28) }
                    };
                    break;
                case DrugType.Heroin:
                    Name = "Heroin";
                    Unit = DefaultUnit;
                    Value = (350, 1000);
                    Quantities = new (string, int, int)[] { ("Gram", 1, 50), ("Ounce", 28, 1000) };
                    PurchaseRanges = new Dictionary<SaleType, (int, int)>()
                    {
                        { SaleType.StreetSale, (1, 2) },
                        { SaleType.Order, (1, 14) }
                    };
                    break;
                case DrugType.Downers:
                    Name = "Downers";
                    Unit = ("Pill", "Bottle", 100);
                    Value = (100, 500);
                    Quantities = new (string, int, int)[] { ("Pill", 1, 10), ("Pack", 10, 80) };
                    PurchaseRanges = new Dictionary<SaleType, (int, int)>()
                    {
                        { SaleType.StreetSale, (1, 10) },
                        { SaleType.Order, (5, 50) }
                    };
                    break;
                case DrugType.Ecstasy:
                    Name = "Ecstasy";
                    Unit = ("Pill", "Stack", 100);
                    Value = (150, 1000);
                    // This package has an empty name. DrugSale then uses the first package's name
                    // and reports the count in pills.
                    Quantities = new (string, int, int)[] { ("Pill", 1, 20), (string.Empty, 10, 150) };
                    PurchaseRanges = new Dictionary<SaleType, (int, int)>()
                    {
                        { SaleType.StreetSale, (1, 10) },
                        { SaleType.Order, (4, 40) }
                    };
                    break;
                case DrugType.Acid:
                    Name = "Acid";
                    Unit = ("Tab", "Sheet", 100);
                    Value = (200, 800);
                    Quantities = new (string, int, int)[] { ("Tab", 1, 15), ("Strip", 10, 100) };
                    PurchaseRanges = new Dictionary<SaleType, (int, int)>()
                    {
                        { SaleType.StreetSale, (1, 20) },
                        { SaleType.Order, (10, 60) }
                    };
                    break;
            }
        }
    }
}

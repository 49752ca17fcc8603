/*
 * Builds one randomized sale offer from an inventory. It picks a drug, draws an amount within that
 * drug's range for the sale type, and fits the amount to one of the drug's packages. It then sets
 * the price and reputation and builds the prompt and order text. Street sales favour small amounts
 * by squaring the random draw, while orders scale the draw up with distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Models
{
    public class DrugSale
    {
        /// <summary>
        /// Read once from the CONFIG section and parsed with the invariant culture so the decimal
        /// point is read the same in any locale; Reputation is Price times this value.
        /// </summary>
        private static float ReputationGainMultiplier = float.Parse(Main.Configuration.GetValue<string>("CONFIG", "ReputationGainMultiplier", "0.0005"), System.Globalization.CultureInfo.InvariantCulture); // Adjust as needed for balance
        private static readonly float DistanceMultiplier = 0.001f;

        private static Random Random { get { return Main.Random; } }

        public bool Completed = false;
        public readonly DrugType Drug;
        public readonly int Units;
        public readonly int Price;
        public readonly float Reputation;
        public readonly string HelpText;
        public readonly string OrderText;
        public DrugSale(SaleType saleType, Inventory inventory, float distance = 0f)
        {
            // The list must hold at least one drug, because indexing an empty list throws.
            List<Drug> drugs = inventory == Main.PlayerInventory ? Main.PlayerInventory.DrugsForSale : inventory.Drugs.Values.Where(val => !val.Empty).ToList();

            
            Drug drug = drugs[Random.Next(drugs.Count)];
            var ranges = drug.PurchaseRanges[saleType];

            // Both bounds are capped at the stock held.
            int minAmount = Math.Min(drug.TotalGrams, ranges.Item1);
            int maxAmount = Math.Min(drug.TotalGrams, ranges.Item2);

            double weightSell = saleType == SaleType.Order ? 1 : 2;
            double distanceWeight = Math.Pow(Main.Random.NextDouble(), weightSell);

            if(saleType == SaleType.Order)
            {
               
                float mult = DistanceMultiplier * distance;
                // The net effect multiplies the weight by 1 + 0.001 × distance, so 500 units gives
                // ×1.5.
                distanceWeight += distanceWeight = distanceWeight* mult;
            }
            // Weed street sale with 100 in stock, range (1, 20) and a draw of 0.5: the weight is
            // 0.25, giving 0.25 × 19 + 1 = 5.75, truncated to 5.
            int amount = (int)(distanceWeight * (maxAmount - minAmount) + minAmount);
            var currentQuantity = drug.Quantities[0];
            string unitName = currentQuantity.Item1; 
            int unitCount = currentQuantity.Item2;
            int unitPrice = currentQuantity.Item3;
            int totalQuantityValue = amount * unitPrice;

 
           

            // Find the largest available unit that fits the amount
            foreach (var quantity in drug.Quantities.OrderByDescending(q => q.Item2))
            {
                // Packages are tried largest first. Here the amount is split into whole packages
                // and any remainder dropped: 60 weed becomes 2 ounces, amount 56. Otherwise, if
                // the amount's small-unit value reaches the package price, one package is sold: 4
                // crack rocks (worth 80) become one 5-rock package for 80.
                if (amount >= quantity.Item2)
                {
                    unitName = quantity.Item1;
                    unitCount = amount / quantity.Item2;
                    amount = unitCount * quantity.Item2;
                    unitPrice = quantity.Item3;
                    break;
                }
                else if(totalQuantityValue >= quantity.Item3)
                {
                    unitName = quantity.Item1;
                    unitCount = 1;
                    amount = quantity.Item2;
                    unitPrice = quantity.Item3;
                    break;
                }
            }


            // Assign the values to the object's properties
            Units = amount;
            Price = unitCount * unitPrice;

            // Calculate reputation based on price and a multiplier
            Drug = drug.Type;
            Reputation = Price * ReputationGainMultiplier;

            // Set key to default value if it's an empty string
            if (unitName == string.Empty)
            {
                // Ecstasy with amount 20 matches the unnamed 10-pill package twice, priced at 300.
                // The text then reads "20 pills" for $300.
                unitName = drug.Quantities[0].Item1;
                unitCount = amount;
            }
            // Add an "s" if the value is greater than 1
            string plural = unitCount > 1 ? "s" : "";
            HelpText = $"Press ~INPUT_CONTEXT~ to sell {unitCount} {unitName.ToLower()}{plural} of {drug.Name.ToLower()} to this person for ${Price}.";
            OrderText = $"{unitCount} {unitName.ToLower()}{plural} of {drug.Name.ToLower()} for ${Price}";
        }
    }
}

/*
 * Serializable, read-only record of one armor item: its name, its price, and the armor value given
 * to a crew member's ped when it spawns.
 */
using System;

namespace RespectMoneyPower.Models
{
    /// <summary>
    /// Instance of armor type
    /// </summary>
    [Serializable]
    public class Armor
    {
        public readonly string Name;
        public readonly int Price;
        public readonly int Value;

        public Armor(string name, int price, int value)
        {
            Name = name;
            Price = price;
            Value = value;
        }
    }
}

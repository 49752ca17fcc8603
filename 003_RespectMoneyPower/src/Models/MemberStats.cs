using System;
using System.Linq;
using GTA;
using GTA.Math;

namespace RespectMoneyPower.Models
{
    [System.Serializable]
    public class MemberStats
    {
        Random random => Main.Random;


        // Determines interval between sales, and how much each sale makes.
        private float hustle;
        /// <summary>
        /// (0-1) Determines interval between sales, and how much each sale makes.
        /// </summary>
        public float Hustle
        {
            get => hustle;
            set => hustle = Clamp(value, 0, 1);
        }

        // Most importantly determines accuracy against foes.
        private float combat;
        /// <summary>
        /// (0-1) Most importantly determines accuracy against foes.
        /// </summary>
        public float Combat
        {
            get => combat;
            set => combat = Clamp(value, 0, 1);
        }

        // Efficiency determines member rank-up rate, and having 0 efficiency causes the member to leave the crew.
        private float respect;
        /// <summary>
        /// (0-1) Efficiency determines member rank-up rate, and having 0 efficiency causes the member to leave the crew.
        /// </summary>
        public float Respect
        {
            get => respect;
            set => respect = Clamp(value, 0, 1);
        }

        // Could do something with this later, but I don't see much use.
        public int Kills { get; set; }


        public MemberStats()
        {
            // 5% min
            const float min = .05f;

            // The skill budget is 0.15 to 0.74, since the upper bound of Next is exclusive. It is
            // split between hustle and combat.
            float total = random.Next(15, 75) * .01f;

            // Hustle
            float hustlePercentage = random.Next(00, 100) * .01f;
            float hustleVariation = random.Next(90, 110) * .01f;
            // Hustle takes a roughly ±10% varied share of the budget, and combat takes the rest.
            // Both are clamped to 0..1.
            Hustle = min + hustlePercentage * hustleVariation * total;

            // Combat
            hustleVariation = random.Next(90, 110) * .01f;
            Combat = min + (1 - hustlePercentage * hustleVariation) * total;


            // Respect
            float respectPercentage = random.Next(10, 100 - (int)(total * 100)) * .01f;
            Respect = Math.Max(min, respectPercentage);
        }

        private float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}

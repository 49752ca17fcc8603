/*
 * Holds a candidate ped's random stats and hiring cost, and leaves the ped non-persistent.
 */
using System;
using System.Globalization;

namespace RespectMoneyPower.Models
{

    public class Recruit : Member
    {
        static readonly float costFactor = float.Parse(Main.Configuration.GetValue<string>("MEMBERS", "RecruitmentCostFactor", "1500"), NumberFormatInfo.InvariantInfo);

        public readonly int Cost;
        public readonly MemberStats Stats;

        public Recruit(GTA.Ped ped) : base(ped)
        {
            Stats = new MemberStats();
            float total = Stats.Hustle + Stats.Combat;
            // Rounds (Hustle + Combat) × factor to the nearest 10. A total of 0.7 at the default
            // 1500 gives 1050.
            Cost = (int)Math.Round(total * costFactor / 10f) * 10;
            TogglePedPersistence(false);
        }
    }
}

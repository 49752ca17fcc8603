/*
 * Runs a street hustle. The constructor draws a weighted-random drug and a quantity of 1 or 2, and
 * sets an in-game time limit scaled by that quantity. Accept adds the mission quantity to the
 * player inventory and links that drug entry to this mission. Update then polls until the drug
 * total falls back to what the player held before, at which point the contact takes 75 percent of
 * Earnings and grants respect. If the time limit passes first, the mission fails and costs
 * respect.
 */
using GTA;
using GTA.Native;
using GTA.UI;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Missions
{
    public class Hustle : Mission
    {
        /// <summary>
        /// Only read here, when the sale completes; nothing in this class adds to it.
        /// </summary>
        public int Earnings = 0;


        private MissionBehaviour initiator;
        private Inventory Inventory => Main.PlayerInventory;

        /// <summary>
        /// Grams of this drug held before Accept; reaching this amount again marks the mission
        /// stock as sold.
        /// </summary>
        private int OriginalAmount;

        private readonly (DrugType, int) Sale;

        /// <summary>
        /// A higher weight gives a wider roll range in the constructor, so that drug is more likely
        /// to be picked, though not in direct proportion to its weight.
        /// </summary>
        private static readonly Dictionary<DrugType, int> DrugWeights = new()
        {
            { DrugType.Weed, 55 },
            { DrugType.Crack, 50 },
            { DrugType.Cocaine, 35 },
            { DrugType.Meth, 30 },
            { DrugType.Heroin, 20 },
            { DrugType.Downers, 25 },
            { DrugType.Ecstasy, 30 },
            { DrugType.Acid, 30 }
        };

        /// <summary>
        /// Hours per unit, used for both the time limit and the respect reward.
        /// </summary>
        private static readonly Dictionary<DrugType, int> DrugSaleHours = new()
        {
            { DrugType.Weed, 2 },
            { DrugType.Crack, 2 },
            { DrugType.Cocaine, 3 },
            { DrugType.Meth, 3 },
            { DrugType.Heroin, 3 },
            { DrugType.Downers, 3 },
            { DrugType.Ecstasy, 3 },
            { DrugType.Acid, 3 }
        };


        private bool Sold = false;


        public override Ped MissionPed => initiator.Ped;

        public Hustle(Ped ped) : base(MissionType.Hustle)
        {
            Member member = new(ped, "");
            member.TogglePedPersistence(false);


            List<int> rolls = [];
            // Precondition: DrugType values run from 0 to Count - 1, since each index is cast back
            // to a key; a missing value would throw here.
            for (int i = 0; i < DrugWeights.Count; i++)
            {
                rolls.Add(Random.Next(DrugWeights[(DrugType)i]));
            }

            // The drug with the highest roll wins, with ties going to the lowest index; for
            // example, rolls of 40 for Weed and 48 for Crack, with all others lower, pick Crack.
            var drugType = DrugWeights.Keys.FirstOrDefault(type => (int)type == rolls.IndexOf(rolls.Max()));
            var amount = Random.Next(1, 3);
            MissionDrug = drugType;
            Sale = (drugType, amount);

            var hoursPerUnit = DrugSaleHours[drugType];
            // Random.Next excludes its upper bound; for 2 units of Cocaine at 3 hours each, the
            // limit is 6 to 23 hours.
            LimitHours = Random.Next(amount * hoursPerUnit, amount * hoursPerUnit * 4);

            initiator = new(member, this);
            Main.ObjectPool.Add(initiator);
        }

        public override void Start()
        {
            // Makes the drug's unit name plural when more than one unit is sold.
            string unit = new Drug(Sale.Item1).Unit.Item2.ToLower() + (Sale.Item2 > 1 ? "s" : "");
            Title = "Street Hustle";
            Objective = "Sell";

            Description = Main.GenerateDialogue("Hustle", Main.PlayerGang.Ethnicity,
                Sale.Item2,
                unit,
                Sale.Item1.ToString().ToLower(),
                LimitHours.ToString());
        }

        public override void Accept()
        {
            // This is read before AddDrug so that Update compares against the player's own stock
            // rather than the mission stock.
            OriginalAmount = Inventory.Drugs.ContainsKey(Sale.Item1) ? Inventory.Drugs[Sale.Item1].TotalGrams : 0;
            Inventory.AddDrug(Sale.Item1, 0, Sale.Item2);
            // Links the inventory entry to this mission; Update clears the link once the stock is
            // sold.
            Inventory.Drugs[Sale.Item1].SaleMission = this;
            Screen.ShowSubtitle($"Sell the ~b~{Sale.Item1}.~w~", 10000);
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET", true);
            Started = true;
            AssignTimeLimit(LimitHours);
            initiator.Ped.IsPersistent = true;
            initiator.ReturnToPreviousTask();

            if (!Main.Tutorials.IsTutorialCompleted(TutorialType.Hustle))
            {
                string[] instructions = {
                    $"Your mission is to sell all the drugs given to you before the time runs out.",
                    $"After selling, return to ~b~{initiator.Member.Name}~w~ to share the earnings, as they will take a cut of the profits.",
                    $"To start selling, open the dealing menu and enable street dealing for the drug specified in your mission."
                };
                Main.Tutorials.Add(2000, (instructions[0], 5000), (instructions[1], 6000), (instructions[2], 6000));
                Main.Tutorials.MarkTutorialCompleted(TutorialType.Hustle);
            }

        }

        public override void Update()
        {

            if (Started)
            {
                Drug drug = Inventory.Drugs[Sale.Item1];

                // Sold ensures the payout runs only once, even though Update keeps being called.
                if (!Sold && drug.TotalGrams <= OriginalAmount)
                {
                    Screen.ShowSubtitle($"Go back to ~b~{initiator.Member.Name}~w~.", 10000);
                    // The contact's cut is 75 percent, passed as a negative reward: Earnings of
                    // 400 give a payment of 300, and 2 units of Cocaine give 0.025 times 6, which
                    // is 0.15 respect.
                    var payment = ((int)(Earnings * 0.75f));
                    var respect = 0.025f * (Sale.Item2 * DrugSaleHours[Sale.Item1]);
                    initiator.GiveReward(-payment, respect);
                    drug.SaleMission = null;
                    Sold = true;
                }
                else if (!Sold && IsTimeLimitExceeded)
                {
                    Fail();
                }

                Wait(1000);
            }

        }

        private void Fail()
        {
            string[] failMaleDialogues = [
                                "You fucked up, plain and simple. Those drugs were supposed to be gone by now.",
                "What the hell, man? I trusted you to move that shit, and you dropped the ball.",
                "This ain't working, homie. You're unreliable, and that's a problem I don't need.",
                "All that crap's still with you? Time's up, and you're sitting on your ass.",
                "Damn, you still got all that shit? Time ran out, and you're out here playing. I gave you a simple gig.",
                "Shit, you couldn't sell water in the desert. Time's up, and you're just fucking around, huh?",
                "You're fucking useless, you know that? I trusted you to handle this, and you let me down.",
                "You're fucking up big time, player. You think this is a joke? Get your shit together.",
                "What happened, player? I gave you a deadline, and you missed it.",
                "What the fuck, man? You had plenty of time to move that stash.",
                "We can't afford mistakes, and you're a liability. Don't bother coming back."
                ];

            string failedDialogue = GenerateDescription(failMaleDialogues);
            Main.IconNotification(initiator.Member.Texture, "~bold~Mission Failed~bold~", initiator.Member.Name, failedDialogue, false);

            ShowMissionFailed();
            // Failure costs 0.075 respect.
            Main.PlayerRespect -= 0.075f;
            Finish();
        }

        public override void Decline()
        {
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CANCEL", "HUD_MINI_GAME_SOUNDSET", true);
            Finish();
        }

        public override void Finish()
        {
            Completed = true;
        }
    }
}

/*
 * Models a recruited crew member as a serializable record of stats, inventory, pay and task, plus
 * a non-serialized behaviour object that drives the ped. A Recruit becomes a CrewMember through
 * the constructor, and a saved member returns through Load. Both paths end in Initialize, which
 * hooks Spawned, rebuilds the behaviour from CurrentTask and registers with Main.ObjectPool.
 * Update is the periodic tick: it decays respect, accrues pay, catches up on timed drug sales,
 * regenerates health, and handles death or leaving once respect hits zero. OnSpawned reapplies the
 * ped-level settings each time a new ped instance appears.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using LemonUI;
using LemonUI.Menus;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Triggers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace RespectMoneyPower.Models
{
    [Serializable]
    public class CrewMember : Member
    {
        /// <summary>
        /// The behaviour is not serialized, so after loading it stays null until LoadTask or
        /// OnSpawned rebuilds it.
        /// </summary>
        [NonSerialized]
        private PedBehaviour behaviour;
        public Crew Crew { get; private set; }
        public Inventory Inventory { get; private set; }

        public Zone AssignedZone { get; private set; }

        public MemberStats Stats { get; private set; }
        public MemberTask CurrentTask { get; private set; }

        /// <summary>
        /// Pay owed to the member. AccumulatePay raises it while following, and Pay lowers it but
        /// never below 0.
        /// </summary>
        public float Earnings { get; set; }
        /// <summary>
        /// While dealing, this value is used as a percentage cut: OnDrugSale multiplies it by 0.01.
        /// </summary>
        public int HourlyPay { get; set; }
        /// <summary>
        /// Running total of the cash handed to this member from drug sales.
        /// </summary>
        public int Share { get; set; }

        /// <summary>
        /// Sale timing settings, in minutes, are read once from the MEMBERS section when the type
        /// is first used. SaleInterval combines them.
        /// </summary>
        static int MinSaleInterval = Main.Configuration.GetValue<int>("MEMBERS", "MinSaleInterval", 10);
        static int BaseSaleInterval = Main.Configuration.GetValue<int>("MEMBERS", "SkillSaleInterval", 30);
        /// <summary>
        /// Lose 1.5% per hour.
        /// </summary>
        static float RespectDecay = float.Parse(Main.Configuration.GetValue<string>("MEMBERS", "RespectDecay", "0.015"), NumberFormatInfo.InvariantInfo);
        /// <summary>
        /// Float settings are stored as strings and parsed with the invariant culture, so a value
        /// such as 0.015 reads the same under any system locale.
        /// </summary>
        public static float PaymentRespect = float.Parse(Main.Configuration.GetValue<string>("MEMBERS", "PaymentRespect", "0.001"), NumberFormatInfo.InvariantInfo);
        static float InteractDistance = float.Parse(Main.Configuration.GetValue<string>("MEMBERS", "InteractDistance", "5.0"), NumberFormatInfo.InvariantInfo);
        /// <summary>
        /// Health restored per unit of deltaTime while out of combat. Update truncates the product
        /// to an int.
        /// </summary>
        static float HealthRegeneration = float.Parse(Main.Configuration.GetValue<string>("MEMBERS", "HealthRegeneration", "50"), NumberFormatInfo.InvariantInfo);
        static float KillCombatBoost = float.Parse(Main.Configuration.GetValue<string>("MEMBERS", "KillCombatBoost", "0.05"), NumberFormatInfo.InvariantInfo);
        static float SaleBoostMultiplier = float.Parse(Main.Configuration.GetValue<string>("MEMBERS", "SaleBoostMultiplier", "0.05"), NumberFormatInfo.InvariantInfo);

        /// <summary>
        /// Remove is not serialized. Initialize clears it and LeaveCrew sets it.
        /// </summary>
        [NonSerialized]
        public bool Remove = false;

        public int Money
        {
            get => Inventory.Money;
            set => Inventory.Money = value;
        }

        /// <summary>
        /// Current or max armor, or 0 if poor
        /// </summary>
        public int Armor => Ped != null
            ? Ped.Armor
            : (Inventory.Armors.Any() ? Inventory.Armors.Values.Max() : 0);
        /// <summary>
        /// Dead starts true and only Initialize clears it, so Update does nothing before
        /// initialization. Once death sets it again, Update returns early, so the death is handled
        /// once.
        /// </summary>
        [NonSerialized]
        private bool Dead = true;
        public Armor ArmorType { get; set; }


        private static Ped Player => Game.Player.Character;
        /// <summary>
        /// Falls back to 100 when there is no ped.
        /// </summary>
        private float DistanceToPlayer => Ped != null ? Ped.Position.DistanceTo(Player.Position) : 100;
        public bool CanInteract => Ped != null && DistanceToPlayer < InteractDistance;

        public Zone CurrentZone => Main.GetZoneFromPosition(Ped.Position);
        public bool IsInTaskZone => CurrentZone == AssignedZone;

        /// <summary>
        /// Minutes between sales are max(0, (1 - adjusted hustle) × BaseSaleInterval) +
        /// MinSaleInterval. With the defaults 30 and 10, a hustle of 0.5 gives 15 + 10 = 25
        /// minutes, and a hustle of 1 gives 10. Math.Max floors the first term at 0, so the
        /// interval is never shorter than MinSaleInterval.
        /// </summary>
        private TimeSpan SaleInterval
        {
            get
            {
                float adjustedHustle = AssignedZone.AdjustHustleForSaturation(Stats.Hustle);
                // A NaN from the saturation adjustment is treated as zero hustle.
                if (float.IsNaN(adjustedHustle))
                {
                    adjustedHustle = 0f;
                }

                double minutes = Math.Max(0f, (1f - adjustedHustle) * BaseSaleInterval) + MinSaleInterval;
                if (double.IsNaN(minutes))
                {
                    minutes = MinSaleInterval;
                }

                return TimeSpan.FromMinutes(minutes);
            }
        }



        /// <summary>
        /// Create a new crew member from a recruit, copying the recruit's stats, health, and armor.
        /// </summary>
        /// <param name="recruit"></param>
        public CrewMember(Recruit recruit) : base(recruit.Ped, recruit.Name)
        {
            // Stats is assigned the recruit's own MemberStats instance, so later changes apply to
            // that same object.
            Crew = Main.PlayerCrew;
            Inventory = new Inventory(Ped);
            CurrentTask = MemberTask.Idle;
            Stats = recruit.Stats;
            // Records the ped's current state in PedData.
            PedData.Update(Ped);

            string message = Main.GenerateDialogue("Recruited", Gang.Ethnicity);
            Main.IconNotification(Texture, "~bold~Message~bold~", Name, message);

            // Idle runs before Initialize. Initialize then calls LoadTask, which calls Idle again
            // for the Idle task. Idle does nothing while the ped is not spawned.
            Idle();
            Initialize();
        }

        /// <summary>
        /// Shared setup for new and loaded members: it clears the non-serialized flags, hooks
        /// Spawned, rebuilds the behaviour, adds the blip and registers the member for processing.
        /// </summary>
        private void Initialize()
        {
            Remove = false;
            Dead = false;

            Spawned += OnSpawned;

            LoadTask();
            AddBlip(Name, BlipSprite.Standard);
            Main.ObjectPool.Add(this);
        }

        /// <summary>
        /// Runs the base logic first, then the current behaviour if one exists.
        /// </summary>
        public override void Process()
        {
            base.Process();
            behaviour?.Process();
        }

        public void Update(float deltaTime)
        {
            if (Dead)
            {
                return;
            }

            if (CurrentTask != MemberTask.Idle)
            {
                // Respect only decays while the member has a task. MemberStats clamps it to 0..1,
                // so decay lands exactly on 0, which triggers LeaveCrew below.
                Stats.Respect -= RespectDecay * deltaTime;
                AccumulatePay(deltaTime);
                // Sales are caught up in whole intervals. For example, 55 minutes since the last
                // sale with a 25-minute interval gives a saleCount of 2. The count is taken before
                // the loop because each sale resets lastSaleTime. Once the inventory is empty, the
                // remaining calls return at once.
                if (CurrentTask == MemberTask.Deal && (Main.CurrentTime - lastSaleTime) > SaleInterval)
                {
                    int saleCount = (int)((Main.CurrentTime - lastSaleTime).TotalSeconds / SaleInterval.TotalSeconds);
                    for (int i = 0; i < saleCount; i++)
                    {
                        OnDrugSale(this, new EventArgs());
                    }
                }
            }

            if (Stats.Respect == 0)
            {
                LeaveCrew();
            }

            if (!IsDead)
            {
                if (Ped.Health < Ped.MaxHealth && !Ped.IsInCombat)
                {
                    // Regeneration pauses during combat and is capped at MaxHealth.
                    int health = (int)(HealthRegeneration * deltaTime);
                    Ped.Health = Math.Min(Ped.MaxHealth, Ped.Health + health);
                }
            }
            else
            {
                // The dead member is still counted, so an announcement needs at least one other
                // member.
                if (Crew.Members.Count > 1)
                {
                    AnnounceDeath();
                }
                Blip.Sprite = BlipSprite.Dead;
                // Setting Dead makes every later Update return early, so this branch runs once per
                // death.
                Dead = true;
            }

            UI.CustomMemberMenu.Update(this);
        }

        /// <summary>
        /// Pays out from Earnings, floored at 0, and raises respect by PaymentRespect per unit
        /// paid. At the default 0.001, paying 500 adds 0.5, clamped to 1.
        /// </summary>
        public void Pay(int amount)
        {
            Earnings = Math.Max(0, Earnings - amount);
            Stats.Respect += PaymentRespect * amount;
            Ped.PlayAmbientSpeech("GENERIC_THANKS");
        }

        /// <summary>
        /// Only followers accrue pay over time. Dealers are paid per sale in OnDrugSale.
        /// </summary>
        private void AccumulatePay(float deltaTime)
        {
            if (CurrentTask == MemberTask.Follow)
            {
                Earnings += HourlyPay * deltaTime;
            }
        }

        /// <summary>
        /// Make a drug sale, earning money and possibly respect.
        /// </summary>
        private void OnDrugSale(object sender, EventArgs e)
        {
            // Reached from the dealer behaviour's SoldDrugs event and from Update's catch-up loop.
            // An empty inventory makes it a no-op.
            if (Inventory.IsEmpty)
            {
                return;
            }
            (int cashEarned, float profit) = Inventory.SimulateSale();
            // Here HourlyPay acts as a percentage. A cut of 20 on a 500 sale gives 0.2 × 500 =
            // 100, which is paid through Pay and added to Share. The int cast drops fractions.
            float cut = (HourlyPay * 0.01f);
            int earnings = (int)(cashEarned * cut);
            Pay(earnings);
            Share += earnings;
            // Hustle grows with the sale's profit and is clamped to 1 by MemberStats.
            Stats.Hustle += profit * SaleBoostMultiplier;

            UI.CustomMemberMenu.Update(this);
            // Resetting lastSaleTime restarts the timed interval after any sale, including sales
            // raised by the behaviour.
            lastSaleTime = Main.CurrentTime;
            // Selling the last stock notifies the player and drops the member back to idle.
            if (Inventory.IsEmpty)
            {
                OutOfStock();
                Idle();
            }
        }

        /// <summary>
        /// Tell the player that this crew member died.
        /// </summary>
        public void AnnounceDeath()
        {
            bool sayAnything = true;
            if (!sayAnything)
                return;

            string message;
            // The notification is sent in the name of whichever crew member GetClosestCrewMember
            // returns for this one.
            CrewMember sender = Crew.GetClosestCrewMember(this);

            string[] genericMessages = new string[]
            {
                "{0}'s fucking dead. Someone's gonna pay for this shit.",
                "Who the fuck took out {0}? Gonna tear the streets up 'til we find the motherfucker.",
                "Fuck, {0}’s dead. We’re finding and fucking up whoever did this.",
                "Damn, we lost {0}. Don’t know who did it, but blood will answer.",
                "Shit, {0}’s gone. No fucking clue who did it, but whoever’s behind this is dead.",
            };


            // The killer's model picks the message set. A gang model uses the rival lines with
            // that gang's abbreviated name, an emergency model uses the police lines, and any
            // other killer, or none, uses the generic lines.
            Entity killer = Ped.Killer;
            if (killer != null)
            {
                if (Main.GangPedModelSet.Contains(killer.Model))
                {
                    Gang killerGang = Main.GetModelGang(killer.Model);

                    string[] rivalMessages = new string[]
                    {
                        "Goddamn, {0} got iced by the {1}. This means war, no fucking around.",
                        "Yo, {0} just got smoked by the {1}. Time to fuck them motherfuckers up.",
                        "Fuck, man, {0}'s dead. Those {1} bitches are gonna pay for this.",
                        "Shit, {0} just got popped by the {1}. Ain't gonna slide, we hitting back hard.",
                        "Bad news. {0}'s gone, fucking {1} got him. Eye for an eye, fam.",
                        "Goddamn, the {1} just offed {0}. Time to ride out and spray those fools.",
                        "Shit, {0} got capped by the {1}. We're gonna light those niggas up.",
                        "{0}’s dead, man. Those {1} fucks made a big mistake. They’re gonna pay.",
                        "Fucking {1} just took out {0}. This means war. Get ready to bring the heat on these niggas.",
                        "{0} ain't with us no more, fam, got taken out by {1}. This means war.",
                    };

                    // {0} is filled with this member's name and {1} with the killer gang's
                    // abbreviation.
                    message = Main.GenerateMessage(rivalMessages, Name, killerGang.AbbreviatedName);


                }
                else if (Main.EmergencyModels.Contains(killer.Model))
                {
                    string[] policeMessages = new string[]
                    {
                        "Shit! {0}’s gone, man. Got smoked by the fucking cops, fuck.",
                        "Damn, badge boys just iced {0}. Fuck them all.",
                        "Man, popo just blasted {0}. Those fucking pigs!",
                        "{0} got fucking wasted by the 5-0. Fuck the police, they’ll get what’s coming.",
                        "Bad news. {0} got taken out by the cops. Time to lay low.",
                        "Damn, {0} got taken out by the 5-0. Fuck them all.",
                        "Shit! Police got {0}. Those pigs gonna regret this.",
                        "Cops offed {0}. Fuck the police, we'll make them pay.",
                    };

                    message = Main.GenerateMessage(policeMessages, Name);
                }
                else
                {
                    message = Main.GenerateMessage(genericMessages, Name);
                }

                Main.IconNotification(sender.Texture, "~r~~bold~Member Loss~bold~~w~", sender.Name, message);
            }

            // Generic message
            else
            {
                message = Main.GenerateMessage(genericMessages, Name);
                Main.IconNotification(sender.Texture, "~r~~bold~Member Loss~bold~~w~", sender.Name, message);
            }
        }

        /// <summary>
        /// Notifies the player in this member's voice and switches to idle.
        /// </summary>
        public void OutOfStock()
        {
            string message = Main.GenerateDialogue("OutOfStock", Gang.Ethnicity);
            Main.IconNotification(Texture, "~bold~Out of Stock~bold~", Name, message);
            Idle();
        }

        /// <summary>
        /// Remove the member from the crew.
        /// </summary>
        public void LeaveCrew()
        {
            string message = Main.GenerateDialogue("Leave", Gang.Ethnicity);
            Main.IconNotification(Texture, "~bold~Quitting~bold~", Name, message);
            // The behaviour is finished before the ped is handed back to the world, so it stops
            // issuing tasks.
            if (behaviour != null)
            {
                behaviour.Finish();
            }

            // The ped becomes a random ambient ped and is told to wander with a 40000 radius.
            Ped.PopulationType = EntityPopulationType.RandomAmbient;
            Ped.Task.Wander(40000f, false);

            // After the flag is set, the blip is removed from Main.Blips and deleted, persistence
            // is dropped, and the member leaves the object pool.
            Remove = true;
            Main.Blips.Remove(Blip);
            Blip.Delete();
            TogglePedPersistence(false);
            Main.ObjectPool.Remove(this);
        }

        #region Modes/Actions
        public void Idle()
        {
            // Without a spawned ped there is nothing to command. OnSpawned calls LoadTask later if
            // no behaviour exists.
            if (!IsSpawned)
            {
                return;
            }
            // Leaving the player's group stops the ped from following before the idle behaviour
            // takes over.
            if (Main.PlayerCrew.Group.Contains(Ped))
            {
                Main.PlayerCrew.RemoveFromGroup(Ped);
            }

            behaviour?.Finish();
            behaviour = new Behaviours.Idle(Ped, this);
            CurrentTask = MemberTask.Idle;
            // Only Follow sets IsPermanent to true; Idle and Deal clear it.
            IsPermanent = false;
        }

        /// <summary>
        /// Not serialized, so Deal resets it whenever the task is assigned or loaded.
        /// </summary>
        [NonSerialized]
        TimeSpan lastSaleTime;
        /// <summary>
        /// Assigns a dealing zone and a percentage cut. The load flag is passed to DealerBehaviour
        /// when a saved task is restored.
        /// </summary>
        public void Deal(Zone zone, int cut, bool load = false)
        {
            AssignedZone = zone;
            HourlyPay = cut;
            behaviour?.Finish();
            DealerBehaviour dealerBehaviour = new DealerBehaviour(this, load);
            // Both behaviour-reported sales and Update's timed sales go through OnDrugSale.
            dealerBehaviour.SoldDrugs += OnDrugSale;
            // Starting the timer now means the first timed sale comes one full SaleInterval after
            // assignment.
            lastSaleTime = Main.CurrentTime;
            behaviour = dealerBehaviour;
            CurrentTask = MemberTask.Deal;
            IsPermanent = false;
        }

        /// <summary>
        /// Not sure if Follow will end up being any useful since player crews don't even use groups (their groups may be infinitely stacked, though).
        /// </summary>
        public void Follow(int pay)
        {
            HourlyPay = pay;
            behaviour?.Finish();
            IsPermanent = true;
            behaviour = new BodyguardBehaviour(Ped);
            CurrentTask = MemberTask.Follow;
        }
        #endregion

        #region Combat
        /// <summary>
        /// Applied on each spawn because these settings live on the ped instance: accuracy and
        /// health come from Combat, plus fixed config flags, infinite ammo for the best weapon and
        /// full-auto fire.
        /// </summary>
        private void SetCombatProperties()
        {
            SetAccuracy();
            SetExtraHealth();
            Ped.SetConfigFlag(281, true);
            Ped.SetConfigFlag(107, true);
            Ped.Weapons.BestWeapon.InfiniteAmmo = true;

            Ped.FiringPattern = FiringPattern.FullAuto;
            Ped.ShootRate = 100;
        }

        /// <summary>
        /// Apply extra health, up to doubling.
        /// </summary>
        private void SetExtraHealth()
        {

            // Scale extra health depending on combat stat
            float bonusHealth = Stats.Combat * 200;
            // Combat (0 to 1) × 200 is rounded to a multiple of 5 and capped at 200, so max health
            // ranges from 200 to 400. Combat 0.37 gives 74, rounded to 75, for 275. Math.Round
            // rounds halves to even, so 12.5 fives becomes 12.
            int bonusBuffered = (int)(Math.Round(bonusHealth / 5) * 5); // make it divisible by 5 to match max health and keep pulsing animation
            bonusBuffered = Math.Min(bonusBuffered, 200);

            int maxHealth = bonusBuffered + 200;
            Ped.MaxHealth = maxHealth;
            // Health is refilled to the new maximum.
            Ped.Health = maxHealth;
        }

        /// <summary>
        /// Apply extra accuracy, up to doubling.
        /// </summary>
        private void SetAccuracy()
        {
            // Scale extra accuracy depending on combat stat
            float bonusAccuracy = Stats.Combat * 60;

            // Combat × 60 is rounded to a multiple of 5 and capped at 60, then added to a base of
            // 60. Combat 0.5 gives 30, for an accuracy of 90.
            int bonusBuffered = (int)(Math.Round(bonusAccuracy / 5) * 5); // buffer to make it more noticeable
            bonusBuffered = Math.Min(bonusBuffered, 60);

            int accuracy = bonusBuffered + 60;
            Ped.Accuracy = accuracy;
        }

        /// <summary>
        /// Makes the member friendly towards the player.
        /// </summary>
        public void SetFriendly()
        {
            // This doesn't stop them from shooting the player, it just won't prompt a wanted level.
            Ped.RelationshipGroup = Player.RelationshipGroup;
        }

        /// <summary>
        /// A kill raises Combat by KillCombatBoost, clamped to 1, and reapplies accuracy at once.
        /// Extra health only changes on the next spawn.
        /// </summary>
        public void AddKill()
        {
            Stats.Combat += KillCombatBoost;
            Stats.Kills += 1;
            SetAccuracy();
            SetFriendly();
        }
        #endregion

        /// <summary>
        /// Restores a deserialized member: the inventory reloads, then Initialize rebuilds the
        /// non-serialized state.
        /// </summary>
        public override void Load()
        {
            base.Load();
            Inventory.Load();
            Main.ObjectPool.Add(this);
            Initialize();
        }

        /// <summary>
        /// Rebuilds the behaviour for the saved CurrentTask using the saved zone and pay. Deal is
        /// told it is loading.
        /// </summary>
        private void LoadTask()
        {
            switch (CurrentTask)
            {
                case MemberTask.Idle:
                    Idle();
                    break;
                case MemberTask.Deal:
                    Deal(AssignedZone, HourlyPay, true);
                    break;
                case MemberTask.Follow:
                    Follow(HourlyPay);
                    break;
            }
        }

        /// <summary>
        /// We need to reset values after the ped object is reinitialized.
        /// </summary>
        private void OnSpawned(object sender, EventArgs e)
        {
            // Each spawn creates a new ped instance, so inventory ownership, combat settings and
            // the relationship group are reapplied here.
            Ped ped = Ped;
            if (ped != null)
            {
                Inventory.Owner = ped;
                SetCombatProperties();
                SetFriendly();

                if (behaviour != null && (CurrentTask == MemberTask.Deal || CurrentTask == MemberTask.Idle))
                {
                    // Reset behaviour phase
                    behaviour.Phase = 0;
                }
                else if (behaviour == null)
                {
                    // An idle member loaded before its ped existed gets its behaviour now.
                    LoadTask();
                }

                // Disable collection ("can't reach" prompt)
                ped.SetConfigFlag(117, false);
                ped.SetConfigFlag(128, false);
                ped.SetConfigFlag(140, false);

                // Armor comes from ArmorType on every spawn. Without one, the ped's armor is left
                // unchanged.
                if (ArmorType != null)
                {
                    ped.Armor = ArmorType.Value;
                }

                // prevents it from being able to get robbed again
                RobberyTrigger.RobbedPeds.Add(Ped);
            }
        }
    }
}

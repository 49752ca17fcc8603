/*
 * Exercises turfs, turf wars and turf income. EnterAmong starts a game in the first gang, arms the
 * player at a spot and spawns rivals 3 m apart in a row 10 m ahead. It then runs 25 frames before
 * any test acts. Shoot aims, kills and runs 25 more frames, so each death is handled before the
 * next check. Tests read TurfWar's static state, including its private Objectives bars by
 * reflection, and the turfs in Main.Turves. Long StandIn.Wait calls jump game time ahead, and two
 * tests reload the save in a second Fresh run with keepSave.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GTA;
using GTA.Math;
using RespectMoneyPower;
using RespectMoneyPower.Models;
using Xunit;

namespace RespectMoneyPower.Tests
{
    public class TurfTests
    {
        /// <summary>Joins The Families, arms the player at a spot and lets the script take in that many rivals spawned 10 m ahead.</summary>
        private static Ped[] EnterAmong(PedHash rival, Vector3 spot, int count)
        {
            Harness.Start();
            Harness.ChooseGang(0);
            StandIn.Give(WeaponHash.Pistol);
            StandIn.MovePlayer(spot);
            // Rival i stands at spot + (3i, 10, 0); for a count of 5 the x offsets run 3, 6, 9,
            // 12, 15.
            var peds = Enumerable.Range(1, count).Select(i => StandIn.Spawn(rival, spot + new Vector3(i * 3, 10, 0))).ToArray();
            StandIn.Frames(25);
            return peds;
        }

        /// <summary>Enters Davis (Ballas) among that many Ballas.</summary>
        private static Ped[] EnterDavis(int ballas) => EnterAmong(PedHash.BallaOrig01GMY, new Vector3(0, -200, 0), ballas);

        /// <summary>Whether the turf war shows its objective bars (kills and integrity).</summary>
        private static bool BarsVisible => ((LemonUI.TimerBars.TimerBarCollection)typeof(TurfWar).GetField("Objectives", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Visible;

        /// <summary>
        /// Aims, kills, then runs 25 frames, so the death has been handled before the caller checks
        /// the war's state.
        /// </summary>
        private static void Shoot(Ped ped)
        {
            StandIn.Aim(ped);
            StandIn.Kill(ped);
            StandIn.Frames(25);
        }

        [Fact]
        public void TurfWar_KillsStartTheWarWithItsBarsAndWinningTakesTheTurfOver()
        {
            Harness.Fresh(() =>
            {
                var ballas = EnterDavis(5);
                var davis = Main.Turves.First(t => t.Name == "Davis");
                // Three kills start the war and show its bars. The fourth and fifth win it, giving
                // Davis to the player's gang, marking it as player territory and recolouring its
                // blip.
                foreach (var ped in ballas.Take(3)) Shoot(ped);
                Assert.True(TurfWar.Active);
                Assert.True(BarsVisible);
                Shoot(ballas[3]);
                Shoot(ballas[4]);
                Assert.Same(Main.PlayerGang, davis.Gang);
                Assert.True(davis.PlayerTerritory);
                Assert.Equal(Main.PlayerGang.BlipColor, davis.Blip.Color);
                Assert.False(TurfWar.Active);
                Assert.Contains("message: ~y~TERRITORY CAPTURED~w~ / Davis is now under your gang's control.", Harness.Since(0));
            });
        }

        [Fact]
        public void TurfWar_CountsOnlyKillsNearTheTurfLastsWhileThePlayerFightsThenEnds()
        {
            Harness.Fresh(() =>
            {
                var ballas = EnterDavis(5);
                // From (0, 200, 0), 400 m from where the Ballas stand, the first kill is not
                // counted and CurrentKills stays 0.
                StandIn.MovePlayer(new Vector3(0, 200, 0));
                Shoot(ballas[0]);
                Assert.Equal(0, TurfWar.CurrentKills);
                StandIn.MovePlayer(new Vector3(0, -200, 0));
                // Three kills made back inside Davis do start the war.
                foreach (var ped in ballas.Skip(1).Take(3)) Shoot(ped);
                Assert.True(TurfWar.Active);
                // While the last Balla fights the player, the war stays active through 100 s of
                // game time. Once the Balla stops, two frames end the war and hide the bars, and
                // Davis stays with the Ballas.
                ballas[4].Task.FightAgainst(Game.Player.Character);
                StandIn.Wait(100000);
                Assert.True(TurfWar.Active);
                ballas[4].Task.ClearAll();
                StandIn.Frames(2);
                Assert.False(TurfWar.Active);
                Assert.False(BarsVisible);
                Assert.Equal("Ballas", Main.Turves.First(t => t.Name == "Davis").Gang.Name);
            });
        }

        [Fact]
        public void TurfEconomy_AnOwnedTurfEarnsPaysOutInTerritoriesOnlyInsideAndItsRestockedDealerSells()
        {
            Harness.Fresh(() =>
            {
                // Killing all five takes Davis over, and the turf then has no dealers.
                foreach (var ped in EnterDavis(5)) Shoot(ped);
                var davis = Main.Turves.First(t => t.Name == "Davis");
                Assert.Empty(davis.Dealers);
                // After 620 s of game time Davis has at least one dealer again.
                StandIn.Wait(620000);
                Assert.NotEmpty(davis.Dealers);
                // At the origin, outside Davis, the main menu's sixth row down leads to turf
                // income, and taking it there pays nothing.
                StandIn.MovePlayer(Vector3.Zero);
                StandIn.Key(System.Windows.Forms.Keys.I);
                StandIn.Frames(1);
                for (int i = 0; i < 6; i++) Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(0, Game.Player.Money);
                Harness.Press(Control.FrontendCancel);
                // Back inside Davis, the same path lists Davis with its income. Accepting pays all
                // of it and sets GeneratedIncome to 0.
                StandIn.MovePlayer(new Vector3(0, -200, 0));
                // Income is read as an int just before the row is drawn, so it can be matched
                // against the row's text.
                int income = (int)davis.GeneratedIncome, seen = StandIn.Lines.Count;
                Harness.Press(Control.FrontendAccept);
                Assert.Contains($"menu: > Davis  ${income}", Harness.Since(seen));
                Assert.True(income > 0);
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(income, Game.Player.Money);
                Assert.Equal(0, davis.GeneratedIncome);
                // The restocked dealer, stocked, sells to one of the passers-by around it.
                var dealer = davis.Dealers[0];
                // Twenty grams of weed give the dealer stock, and the player waits 40 frames 20 m
                // away.
                dealer.Inventory.AddDrug(DrugType.Weed, 20);
                StandIn.MovePlayer(dealer.Position + new Vector3(20, 0, 0));
                StandIn.Frames(40);
                // Twelve passers-by stand on a 1.2 m circle round the dealer, one every 0.5 rad;
                // for example, i = 1 sits at 1.2 × (cos 0.5, sin 0.5), about (1.05, 0.58).
                var around = Enumerable.Range(0, 12).Select(i => StandIn.Spawn(PedHash.Hipster01AMY, dealer.Ped.Position + new Vector3((float)System.Math.Cos(i * 0.5) * 1.2f, (float)System.Math.Sin(i * 0.5) * 1.2f, 0))).ToArray();
                StandIn.Wait(60000);
                // After 60 s at least one of them must show a WanderAround task in Describe.
                Assert.Contains(around, p => StandIn.Describe(p).Contains("WanderAround"));
            });
        }

        [Fact]
        public void TurfTakeover_AGangKillingOffTheMembersTakesTheTurfFromWhoeverHoldsIt()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang(0);
                var davis = Main.Turves.First(t => t.Name == "Davis");
                // Five Ballas shot in Davis by a Vagos ped standing at the origin hand Davis to
                // the Vagos.
                KillOff(PedHash.BallaOrig01GMY, PedHash.MexGoon01GMY);
                Assert.Equal("Vagos", davis.Gang.Name);
                // The Ballas win it back from the Vagos with as many kills.
                KillOff(PedHash.MexGoon01GMY, PedHash.BallaOrig01GMY);
                Assert.Equal("Ballas", davis.Gang.Name);
            });
        }

        /// <summary>Five members of Davis's gang are shot there by a rival standing outside any turf.</summary>
        private static void KillOff(PedHash members, PedHash rival)
        {
            var killer = StandIn.Spawn(rival, new Vector3(0, 0, 0));
            var peds = Enumerable.Range(1, 5).Select(i => StandIn.Spawn(members, new Vector3(i * 3, -200, 0))).ToArray();
            StandIn.Frames(25);
            foreach (var ped in peds)
            {
                StandIn.Kill(ped);
                // Killer and CauseOfDeath are set after Kill, so the script reads each death as a
                // pistol kill by the rival ped.
                ped.Killer = killer;
                ped.CauseOfDeath = WeaponHash.Pistol;
                // The 25 frames after each death let the script count it before the next one.
                StandIn.Frames(25);
            }
        }

        [Fact]
        public void TurfMembers_RivalsKilledOffTheirTurfPastItsMembersLeaveTheGameRunningAndItsSaveLoading()
        {
            Harness.Fresh(() =>
            {
                // Fifteen, so that the turf stays below zero however its members regrow at full integrity.
                foreach (var ped in EnterAmong(PedHash.MexGoon01GMY, new Vector3(-1000, 0, 0), 15)) Shoot(ped);
                // A member count below zero is the state the rest of the test has to get through.
                Assert.True(Main.Turves.First(t => t.Name == "Rancho").Members < 0);
                // Past the next restock and an autosave, on a task so that an endless restock fails the test.
                Assert.True(Task.Run(() => StandIn.Wait(1200000)).Wait(60000), "the game froze");
            });
            Harness.Fresh(() =>
            {
                // Start also runs on a task with a 60 s limit, so a load that never returns fails
                // the test instead of hanging it.
                Assert.True(Task.Run(() => Harness.Start()).Wait(60000), "the save froze the start");
                Assert.Contains("Save data successfully loaded.", Harness.Since(0));
                // The negative member count of Rancho must survive the save and load.
                Assert.True(Main.Turves.First(t => t.Name == "Rancho").Members < 0);
            }, keepSave: true);
        }

        [Fact]
        public void Trespass_ARivalTurfSendsItsMembersAtThePlayerButNotOwnTurf()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang(0);
                // The test spends 15 s on its first spot, (-200, 0, 0), with a ped of the player's
                // own gang 8 m off. It then spends 15 s in Davis with a Balla 8 m off. Only the
                // Balla may get an aiming go-to task.
                StandIn.MovePlayer(new Vector3(-200, 0, 0));
                var own = StandIn.Spawn(PedHash.Famca01GMY, new Vector3(-200, -8, 0));
                StandIn.Wait(15000);
                StandIn.MovePlayer(new Vector3(0, -200, 0));
                var rival = StandIn.Spawn(PedHash.BallaOrig01GMY, new Vector3(0, -208, 0));
                StandIn.Wait(15000);
                Assert.Contains("TASK_GOTO_ENTITY_AIMING", StandIn.Describe(rival));
                // own is checked after both waits, so it has had 30 s and still has no aiming
                // task.
                Assert.DoesNotContain("AIMING", StandIn.Describe(own));
            });
        }

        [Fact]
        public void Tutorials_TheFirstTurfWarShowsItsHelpLinesOnce()
        {
            Harness.Fresh(() =>
            {
                // The first war, against three Ballas in Davis, must no longer be active after 100
                // s. A second war then starts against three Vagos at (200, 0, 0).
                var ballas = EnterDavis(3);
                foreach (var ped in ballas) Shoot(ped);
                StandIn.Wait(100000);
                Assert.False(TurfWar.Active);
                StandIn.MovePlayer(new Vector3(200, 0, 0));
                var vagos = Enumerable.Range(1, 3).Select(i => StandIn.Spawn(PedHash.MexGoon01GMY, new Vector3(200 + i * 3, 10, 0))).ToArray();
                StandIn.Frames(25);
                foreach (var ped in vagos) Shoot(ped);
                Assert.True(TurfWar.Active);
                StandIn.Wait(20000);
                // Lines covers the whole run, so finding exactly two help lines, in this order,
                // means the second war repeated neither of them.
                var help = StandIn.Lines.Where(l => l.StartsWith("help:")).ToList();
                Assert.Equal(2, help.Count);
                Assert.StartsWith("help: You're in a ~r~Turf War~w~!", help[0]);
                Assert.StartsWith("help: Each enemy you take down", help[1]);
            });
        }
    }
}

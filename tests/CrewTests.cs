using System.Linq;
using System.Threading.Tasks;
using GTA;
using GTA.Math;
using RespectMoneyPower;
using RespectMoneyPower.Models;
using Xunit;

namespace RespectMoneyPower.Tests
{
    public class CrewTests
    {
        /// <summary>
        /// Joins The Families with respect for a crew, spawns three of its peds beside the player
        /// and opens Recruit (fifth row of the main menu) with the given money.
        /// </summary>
        private static void OpenRecruit(int money, float respect = 0.5f)
        {
            Harness.Start();
            Harness.ChooseGang(0);
            Main.PlayerRespect = respect;
            Game.Player.Money = money;
            // Three Families ped models stand 2 m from the origin on three sides, for the Recruit
            // menu to offer.
            StandIn.Spawn(PedHash.Famca01GMY, new Vector3(2, 0, 0));
            StandIn.Spawn(PedHash.Famdnf01GMY, new Vector3(0, 2, 0));
            StandIn.Spawn(PedHash.Famfor01GMY, new Vector3(-2, 0, 0));
            StandIn.Key(System.Windows.Forms.Keys.I);
            StandIn.Frames(1);
            // Four Downs move from the first row to the fifth, Recruit, which Accept then opens.
            for (int i = 0; i < 4; i++)
            {
                Harness.Press(Control.FrontendDown);
            }
            Harness.Press(Control.FrontendAccept);
        }

        /// <summary>Hires the first recruit with $10000 and opens its menu from Crew.</summary>
        private static CrewMember OpenMember()
        {
            OpenRecruit(10000);
            // Accept hires the first recruit. Cancel returns to the main menu with Recruit, the
            // fifth row, still selected. Two Ups then reach Crew on the third row, and two Accepts
            // open the crew list and then the member's menu.
            Harness.Press(Control.FrontendAccept);
            Harness.Press(Control.FrontendCancel);
            Harness.Press(Control.FrontendUp);
            Harness.Press(Control.FrontendUp);
            Harness.Press(Control.FrontendAccept);
            Harness.Press(Control.FrontendAccept);
            // Single fails the test unless the hire left exactly one member.
            return Main.PlayerCrew.Members.Single();
        }

        private static void Press(params Control[] controls)
        {
            foreach (Control control in controls)
            {
                Harness.Press(control);
            }
        }

        [Fact]
        public void RecruitListsNearbyPedsWithCostAndHiresOne()
        {
            Harness.Fresh(() =>
            {
                OpenRecruit(10000);
                // The first recruit's row is the selected one, marked with "> " and showing its
                // name and cost.
                var recruit = Main.RecruitmentPool.Recruits.First();
                Assert.Contains($"menu: > {recruit.Name}  ${recruit.Cost}", Harness.Since(0));
                Harness.Press(Control.FrontendAccept);
                // Money drops by exactly the recruit's cost, and the crew gains that very ped.
                Assert.Equal(10000 - recruit.Cost, Game.Player.Money);
                Assert.Equal(recruit.Ped, Main.PlayerCrew.Members.Single().Ped);
            });
        }

        [Fact]
        public void RecruitLocksRowsWithoutRespectAndDisablesUnaffordableOnes()
        {
            Harness.Fresh(() =>
            {
                // At 0.05 respect the rows carry the lock mark, and Accept hires no one.
                OpenRecruit(10000, 0.05f);
                Assert.Contains("{shop_lock}", Harness.Since(0));
                Harness.Press(Control.FrontendAccept);
                Assert.Empty(Main.PlayerCrew.Members);
                // With respect, exactly the cost is not enough: the row is disabled.
                Main.PlayerRespect = 0.5f;
                var recruit = Main.RecruitmentPool.Recruits.First();
                Game.Player.Money = recruit.Cost;
                // Cancel and Accept leave Recruit and open it again, now under the new respect and
                // money.
                Press(Control.FrontendCancel, Control.FrontendAccept);
                Assert.Contains($"menu: > {recruit.Name}  ${recruit.Cost}  (disabled)", Harness.Since(0));
                Harness.Press(Control.FrontendAccept);
                Assert.Empty(Main.PlayerCrew.Members);
                // The disabled row takes no money, so the player still holds exactly the cost.
                Assert.Equal(recruit.Cost, Game.Player.Money);
            });
        }

        [Fact]
        public void CrewListsTheMemberWhoseMenuOpensFromTheListAndByContext()
        {
            Harness.Fresh(() =>
            {
                CrewMember member = OpenMember();
                string shown = Harness.Since(0);
                // The member menu lists Task with its current value Idle, then Drugs, Weapons and
                // Armor, and opens with Armor selected.
                Assert.Contains("menu: CREW\nmenu: > " + member.Name, shown);
                Assert.Contains("menu: MEMBER\nmenu:   Task  Idle\nmenu:   Drugs\nmenu:   Weapons\nmenu: > Armor", shown);
                StandIn.Key(System.Windows.Forms.Keys.I);
                // The player goes to (30, 30, 0), far from the member, then comes back to 2 m
                // beside it, with twenty frames at each spot, so the member sees the player arrive
                // and prints the talk prompt.
                StandIn.MovePlayer(new Vector3(30, 30, 0));
                StandIn.Frames(20);
                StandIn.MovePlayer(member.Ped.Position + new Vector3(2, 0, 0));
                StandIn.Frames(20);
                Assert.Contains("help: Press ~INPUT_CONTEXT~ to talk to " + member.Name + ".", Harness.Since(0));
                Assert.False(UI.CustomMemberMenu.Visible);
                // After Context and one frame, the member's custom menu is shown, though it was
                // hidden before.
                Harness.Press(Control.Context);
                StandIn.Frames(1);
                Assert.True(UI.CustomMemberMenu.Visible);
            });
        }

        [Fact]
        public void AnIdleMemberSavedAndLoadedAnswersContextWithItsMenu()
        {
            Harness.Fresh(() =>
            {
                OpenMember();
                StandIn.Key(System.Windows.Forms.Keys.I);
                // Waiting one autosave interval lets the crew be saved before this run ends.
                StandIn.Wait(Data.AutosaveInterval);
            });
            // The second run keeps the save, so Start brings back the hired member as the crew's
            // only member.
            Harness.Fresh(() =>
            {
                Harness.Start();
                CrewMember member = Main.PlayerCrew.Members.Single();
                // The member greets a player who comes from over 7.5 m away.
                StandIn.MovePlayer(new Vector3(30, 30, 0));
                StandIn.Frames(20);
                StandIn.MovePlayer(member.Ped.Position + new Vector3(2, 0, 0));
                StandIn.Frames(20);
                Assert.Contains("help: Press ~INPUT_CONTEXT~ to talk to " + member.Name + ".", Harness.Since(0));
                Harness.Press(Control.Context);
                StandIn.Frames(1);
                Assert.True(UI.CustomMemberMenu.Visible);
            }, keepSave: true);
        }

        [Fact]
        public void TasksFollowClearAndDealChangeTheMembersTaskAndBehaviour()
        {
            Harness.Fresh(() =>
            {
                CrewMember member = OpenMember();
                // The member gets weed of its own before it is sent to deal.
                member.Inventory.AddDrug(DrugType.Weed, 0, 2);
                // Task, then Follow at $15 an hour: the member joins the player's group.
                Press(Control.FrontendDown, Control.FrontendAccept, Control.FrontendDown, Control.FrontendAccept,
                    Control.FrontendRight, Control.FrontendDown, Control.FrontendAccept);
                Assert.Equal(MemberTask.Follow, member.CurrentTask);
                Assert.Equal(15, member.HourlyPay);
                Assert.True(Main.PlayerCrew.Group.Contains(member.Ped));
                // Back to Task, where Clear has come last.
                Press(Control.FrontendCancel, Control.FrontendDown, Control.FrontendAccept);
                Assert.Equal(MemberTask.Idle, member.CurrentTask);
                Assert.False(Main.PlayerCrew.Group.Contains(member.Ped));
                // Deal in the member's own region at a 25% cut: the member sets off along a route.
                Press(Control.FrontendUp, Control.FrontendUp, Control.FrontendAccept,
                    Control.FrontendDown, Control.FrontendRight, Control.FrontendDown, Control.FrontendAccept);
                Assert.Equal(MemberTask.Deal, member.CurrentTask);
                // The member's region here is Strawberry, the first playable zone, and the 25% cut
                // is stored as a HourlyPay of 25.
                Assert.Equal("STRAW", member.AssignedZone.Name);
                Assert.Equal(25, member.HourlyPay);
                // Describe shows the ped's current task, here a point route.
                Assert.Contains("FollowPointRoute", StandIn.Describe(member.Ped));
            });
        }

        [Fact]
        public void DealingInAZoneWhoseStreetsTheGameNamesOtherwiseLeavesTheGameRunning()
        {
            Harness.Fresh(() =>
            {
                CrewMember member = OpenMember();
                member.Inventory.AddDrug(DrugType.Weed, 0, 2);
                // The rival dealers are away and the game names Strawberry's streets Davis, so every
                // street sampled there passes the turf and distance checks but lies outside the zone.
                foreach (var dealer in Main.Turves.SelectMany(t => t.Dealers)) StandIn.Move(dealer.Ped, new Vector3(0, 2000, 0));
                // Names the square from -100 to 100 on X and Y, around the origin, DAVIS.
                StandIn.Zone("DAVIS", -100, -100, 100, 100);
                // Deal runs on a worker thread and must return within 60000 ms. A street search
                // that never ends fails the test instead of hanging it, and the member must still
                // get a route.
                Assert.True(Task.Run(() => member.Deal(Main.PlayableZones[0], 25)).Wait(60000), "the game froze");
                Assert.Contains("FollowPointRoute", StandIn.Describe(member.Ped));
            });
        }

        [Fact]
        public void ArmorWeaponAndDrugsMoveBetweenPlayerAndMember()
        {
            Harness.Fresh(() =>
            {
                CrewMember member = OpenMember();
                // The player holds 10 grams of weed and a pistol whose ammo is noted, so the
                // hand-overs below can be counted.
                Main.PlayerInventory.AddDrug(DrugType.Weed, 10);
                StandIn.Give(WeaponHash.Pistol);
                int ammo = Game.Player.Character.Weapons[WeaponHash.Pistol].Ammo;
                int money = Game.Player.Money;
                // Armor is selected first: buy the lightest.
                Press(Control.FrontendAccept, Control.FrontendAccept);
                // The lightest armor costs $500 and sets the ped's armor to 20.
                Assert.Equal(money - 500, Game.Player.Money);
                Assert.Equal("Super Light Armor", member.ArmorType.Name);
                Assert.Equal(20, member.Ped.Armor);
                // Back lands on Weapons: give the pistol.
                Press(Control.FrontendCancel, Control.FrontendAccept, Control.FrontendDown, Control.FrontendAccept);
                Assert.True(member.Ped.Weapons.HasWeapon(WeaponHash.Pistol));
                // The pistol moves with all its ammo and leaves the player.
                Assert.Equal(ammo, member.Ped.Weapons[WeaponHash.Pistol].Ammo);
                Assert.False(Game.Player.Character.Weapons.HasWeapon(WeaponHash.Pistol));
                // Back lands on Drugs: give two grams, then take one back.
                Press(Control.FrontendCancel, Control.FrontendAccept, Control.FrontendAccept, Control.FrontendDown,
                    Control.FrontendAccept, Control.FrontendAccept, Control.FrontendDown, Control.FrontendAccept);
                // Giving two grams takes the player from 10 to 8 and the member from 0 to 2.
                // Taking one back makes 9 and 1.
                Assert.Equal(8, Main.PlayerInventory.Drugs[DrugType.Weed].Grams);
                Assert.Equal(2, member.Inventory.Drugs[DrugType.Weed].Grams);
                Press(Control.FrontendCancel, Control.FrontendDown, Control.FrontendAccept, Control.FrontendDown,
                    Control.FrontendAccept, Control.FrontendDown, Control.FrontendAccept);
                Assert.Equal(9, Main.PlayerInventory.Drugs[DrugType.Weed].Grams);
                Assert.Equal(1, member.Inventory.Drugs[DrugType.Weed].Grams);
            });
        }

        [Fact]
        public void AMemberOutOfReachGetsNoArmor()
        {
            Harness.Fresh(() =>
            {
                CrewMember member = OpenMember();
                // At 20 m along X from the member, the player is too far to hand over armor.
                StandIn.MovePlayer(member.Ped.Position + new Vector3(20, 0, 0));
                int money = Game.Player.Money;
                // Back to Crew and into the member again: Armor is still the selection.
                Press(Control.FrontendCancel, Control.FrontendAccept, Control.FrontendAccept, Control.FrontendAccept);
                // Both armor rows are disabled, followed by a row giving the reason. Accept then
                // changes neither money nor armor.
                Assert.Contains("menu: > Super Light Armor  $500  (disabled)\nmenu:   Light Armor  $1000  (disabled)", Harness.Since(0));
                Assert.Contains("menu: -- You're too far from this member to give them armor.", Harness.Since(0));
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(money, Game.Player.Money);
                Assert.Null(member.ArmorType);
            });
        }

        [Fact]
        public void CollectTakesDealingProfitsAndPayPaysWagesAsFarAsMoneyGoes()
        {
            Harness.Fresh(() =>
            {
                CrewMember member = OpenMember();
                StandIn.Key(System.Windows.Forms.Keys.I);
                member.Inventory.AddDrug(DrugType.Weed, 0, 2);
                // The member deals in the first playable zone at a 25% cut. 2 * 3600 * 1000 / 30
                // comes to 240000 ms of waiting.
                member.Deal(Main.PlayableZones[0], 25);
                StandIn.Wait(2 * 3600 * 1000 / 30);
                Assert.True(member.Money > 0);
                // Wages earned while following stay with the member out of the cash it holds.
                member.Follow(30);
                StandIn.Wait(3600 * 1000 / 30);
                Assert.True(member.Earnings > 0 && member.Money > member.Earnings);
                // The player expects the member's cash less the wages it keeps (Earnings, cut to a
                // whole number) and its Share. The Collect row shows that total minus what the
                // player already holds.
                int money = Game.Player.Money + member.Money - (int)member.Earnings - member.Share;
                // Crew is still the main menu's selection; the member's menu opens on Collect.
                StandIn.Key(System.Windows.Forms.Keys.I);
                Press(Control.FrontendAccept, Control.FrontendAccept);
                Assert.Contains($"menu: > Collect  ${money - Game.Player.Money}", Harness.Since(0));
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(money, Game.Player.Money);
                // Collect empties both the member's cash and its earned wages.
                Assert.Equal(0, member.Money);
                Assert.Equal(0, member.Earnings);
                // Wages owed while following: the player pays what they hold.
                StandIn.Key(System.Windows.Forms.Keys.I);
                member.Follow(30);
                StandIn.Wait(2 * 3600 * 1000 / 30);
                float owed = member.Earnings, respect = member.Stats.Respect;
                Assert.True(owed > 20);
                // Paying with only $20: if owed were 60.5, the row would read $60, the player
                // would end at $0, and 40.5 would stay owed, checked to three decimals. The
                // member's respect still rises.
                Game.Player.Money = 20;
                StandIn.Key(System.Windows.Forms.Keys.I);
                Press(Control.FrontendAccept, Control.FrontendAccept);
                Assert.Contains($"menu: > Pay  ${(int)owed}", Harness.Since(0));
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(0, Game.Player.Money);
                Assert.Equal(owed - 20, member.Earnings, 3);
                Assert.True(member.Stats.Respect > respect);
            });
        }

        [Fact]
        public void FallenMembersAreHonouredForRespectOrForgottenAndLeaveTheCrew()
        {
            Harness.Fresh(() =>
            {
                OpenRecruit(10000);
                // Accept hires the first recruit, then Down and Accept hire a second.
                Press(Control.FrontendAccept, Control.FrontendDown, Control.FrontendAccept);
                CrewMember first = Main.PlayerCrew.Members[0], second = Main.PlayerCrew.Members[1];
                StandIn.Kill(first.Ped);
                StandIn.Kill(second.Ped);
                StandIn.Frames(5);
                int money = Game.Player.Money;
                // Crew, the first row: the menu opens on Honour Memory, which pays $2000 for respect
                // and returns to the list.
                Press(Control.FrontendCancel, Control.FrontendUp, Control.FrontendUp, Control.FrontendAccept, Control.FrontendAccept);
                Assert.Contains("menu: FALLEN\nmenu: > Honour Memory  $2000\nmenu:   Forget", Harness.Since(0));
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(money - 2000, Game.Player.Money);
                // Respect goes from 0.5 to 0.5215, a rise of 0.0215 checked to four decimals.
                Assert.Equal(0.5215f, Main.PlayerRespect, 4);
                Assert.Equal(new[] { second }, Main.PlayerCrew.Members);
                Assert.True(UI.MainMenu.CrewMenu.Visible);
                // The second: Forget, free; the emptied list closes.
                Press(Control.FrontendAccept, Control.FrontendDown, Control.FrontendAccept);
                Assert.Empty(Main.PlayerCrew.Members);
                Assert.Equal(money - 2000, Game.Player.Money);
                Assert.False(UI.MenuVisible);
            });
        }
    }
}

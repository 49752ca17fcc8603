/*
 * Drives each mission type through the StandIn world, from the offer to the pay or the failure.
 * Offer joins The Families, stands the player at (-200, 0), inside the CHAMH zone that
 * Harness.Start registers, and spawns gang peds two metres away until one offers the wanted type.
 * Accept and CollectReward then talk to the giver with the context control. Along the way the
 * tests check subtitles, messages, blips and money, and they also cover the failure penalties, the
 * missions menu and a Lift for a crew member.
 */
using System;
using System.Linq;
using GTA;
using GTA.Math;
using RespectMoneyPower;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Missions;
using Xunit;

namespace RespectMoneyPower.Tests
{
    public class MissionTests
    {
        /// <summary>
        /// Joins The Families and stands gang peds beside the player in Chamberlain Hills until one
        /// offers a mission of the given type; an offer of another type is walked away from.
        /// </summary>
        private static Mission Offer(MissionType type, out Ped giver)
        {
            Harness.Start();
            Harness.ChooseGang(0);
            // Seeding Main.Random with 1 makes the sequence of offers the same on every run.
            Main.Random = new Random(1);
            StandIn.MovePlayer(new Vector3(-200, 0, 0));
            for (int i = 0; i < 40; i++)
            {
                Mission mission = NextOffer(out giver);
                // NextOffer returns null when no mission appears within its frame budget, and the
                // ?. treats that as a miss.
                if (mission?.Type == type)
                {
                    return mission;
                }
                // An unwanted giver is moved about 108 m off and 25 frames are run, so it no
                // longer stands beside the player when the next giver is spawned.
                StandIn.Move(giver, new Vector3(-260, 90, 0));
                StandIn.Frames(25);
            }
            // If forty givers pass without offering the type, the test fails instead of looping
            // forever.
            throw new Exception("no " + type + " offer");
        }

        /// <summary>Stands one more gang ped beside the player until it offers a mission.</summary>
        private static Mission NextOffer(out Ped giver)
        {
            // The count taken before spawning lets Skip(count) return the mission added after it.
            // At most 1200 frames are run, and null comes back if no mission appears.
            int count = MissionHandler.Missions.Count;
            giver = StandIn.Spawn(PedHash.Famca01GMY, new Vector3(-198, 0, 0));
            for (int f = 0; f < 1200 && MissionHandler.Missions.Count == count; f++)
            {
                StandIn.Frames(1);
            }
            return MissionHandler.Missions.Skip(count).FirstOrDefault();
        }

        /// <summary>Talks to the giver beside the player and accepts with PhoneSelect.</summary>
        private static void Accept()
        {
            // Context starts the talk, the wait lets the panel open, and PhoneSelect accepts the
            // offer.
            Harness.Press(Control.Context);
            StandIn.Wait(2500);
            StandIn.Frames(3);
            Harness.Press(Control.PhoneSelect);
            StandIn.Frames(3);
        }

        /// <summary>Walks back to the giver and collects the reward with Context.</summary>
        private static void CollectReward(Ped giver)
        {
            // The player is placed two metres from the giver, close enough for Context to reach
            // it.
            StandIn.MovePlayer(giver.Position + new Vector3(2, 0, 0));
            StandIn.Wait(2500);
            Harness.Press(Control.Context);
            StandIn.Frames(5);
        }

        [Fact]
        public void OfferMarksThePedContextShowsThePanelAndPhoneCancelDeclines()
        {
            Harness.Fresh(() =>
            {
                Mission mission = Offer(MissionType.Hustle, out Ped giver);
                // The offer puts a blip with sprite 465 on the giver.
                Assert.Equal(465, (int)giver.AttachedBlip.Sprite);
                StandIn.Frames(2);
                Assert.Contains("help: Press ~INPUT_CONTEXT~ to talk to", Harness.Since(0));
                Harness.Press(Control.Context);
                StandIn.Wait(2500);
                StandIn.Frames(3);
                // The panel's title and description are read from MissionText's private
                // Description field, which holds a pair of ScaledText.
                var text = ((LemonUI.Elements.ScaledText, LemonUI.Elements.ScaledText))typeof(View.Components.MissionText)
                    .GetField("Description", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(UI.MissionInterface);
                Assert.Equal("Street Hustle", text.Item1.Text);
                Assert.Equal(mission.Description, text.Item2.Text);
                Assert.False(string.IsNullOrEmpty(mission.Description));
                Assert.Equal("Sell", UI.MissionInterface.Profile.Objective.AltTitle.Text);
                Assert.Equal(mission.LimitHours + " Hours", UI.MissionInterface.Profile.TimeLeft.AltTitle.Text);
                Assert.True(UI.MissionInterface.Buttons.Visible);
                // Declining hides the buttons and sends the giver wandering. After 6000 more, the
                // mission is completed and removed instead of being left on offer.
                Harness.Press(Control.PhoneCancel);
                Assert.False(UI.MissionInterface.Buttons.Visible);
                Assert.Contains("Wander", StandIn.Describe(giver));
                StandIn.Wait(6000);
                Assert.True(mission.Completed);
                Assert.Empty(MissionHandler.Missions);
            });
        }

        [Fact]
        public void HustleSoldOutPaysTheGiverCutAtTheMarker()
        {
            Harness.Fresh(() =>
            {
                Mission mission = Offer(MissionType.Hustle, out Ped giver);
                Accept();
                // Accepting a hustle puts grams of the mission drug into the inventory.
                Models.Drug drug = Main.PlayerInventory.Drugs[mission.MissionDrug];
                Assert.True(drug.TotalGrams > 0);
                Assert.Contains("subtitle: Sell the", Harness.Since(0));
                // The drug is flagged for sale, and street sales are repeated until it is empty.
                Main.PlayerInventory.Selling[drug] = true;
                while (!drug.Empty)
                {
                    Main.PlayerInventory.Sell(new Models.DrugSale(Models.SaleType.StreetSale, Main.PlayerInventory));
                }
                // The money held after selling out is the base for the giver's cut, and the
                // respect is kept so its rise can be checked.
                int earned = Game.Player.Money;
                float respect = Main.PlayerRespect;
                StandIn.Frames(2);
                Assert.Contains("subtitle: Go back to", Harness.Since(0));
                // The time limit passing before the player is back fails nothing once sold out.
                World.CurrentDate = World.CurrentDate.AddHours(mission.LimitHours);
                StandIn.Frames(2);
                CollectReward(giver);
                // The giver takes (int)(earned * 0.75) at collection: with 1000 earned, 750 goes
                // to the giver and 250 stays with the player.
                Assert.Equal(earned - (int)(earned * 0.75f), Game.Player.Money);
                Assert.True(Main.PlayerRespect > respect);
                Assert.Contains("message: ~y~MISSION PASSED~w~", Harness.Since(0));
                Assert.DoesNotContain("MISSION FAILED", Harness.Since(0));
            });
        }

        [Fact]
        public void HitKilledTargetPaysAfterLeaving()
        {
            Harness.Fresh(() =>
            {
                Mission mission = Offer(MissionType.Hit, out Ped giver);
                Accept();
                Ped target = mission.MissionPed;
                Assert.Contains("subtitle: Eliminate the ~r~target.", Harness.Since(0));
                // The target gets a blip named Target in Main.Blips.
                Assert.Contains(Main.Blips, b => b.Exists() && b.Name == "Target");
                StandIn.MovePlayer(target.Position + new Vector3(5, 0, 0));
                StandIn.Kill(target);
                StandIn.Frames(3);
                Assert.Contains("subtitle: Leave the area.", Harness.Since(0));
                // Moving 80 m from the body and waiting 3500 counts as leaving the area.
                StandIn.MovePlayer(target.Position + new Vector3(80, 0, 0));
                StandIn.Wait(3500);
                Assert.Contains("subtitle: Go back to", Harness.Since(0));
                CollectReward(giver);
                // The hit pays an amount asserted to lie between 300 and 1990.
                Assert.InRange(Game.Player.Money, 300, 1990);
                Assert.Contains("message: ~y~MISSION PASSED~w~", Harness.Since(0));
            });
            // Every rival dealer, the target among them, dies before the job is taken: that kill
            // pays nothing, and talking to the giver then drops the job.
            Harness.Fresh(() =>
            {
                Offer(MissionType.Hit, out Ped giver);
                // Each rival dealer is spawned by moving the player five metres from it and
                // running frames until IsSpawned holds, then it is killed.
                foreach (Models.DrugDealer dealer in Main.Turves.SelectMany(t => t.Dealers).Where(d => d.IsRivalMember).ToArray())
                {
                    StandIn.MovePlayer(dealer.Position + new Vector3(5, 0, 0));
                    Assert.True(Harness.Until(() => dealer.IsSpawned));
                    StandIn.Kill(dealer.Ped);
                    StandIn.Frames(3);
                }
                // The player goes back beside the giver so that Accept talks to it.
                StandIn.MovePlayer(new Vector3(-200, 0, 0));
                StandIn.Wait(3500);
                Assert.DoesNotContain("subtitle: Leave the area.", Harness.Since(0));
                Accept();
                Assert.Empty(MissionHandler.Missions);
                Assert.DoesNotContain("subtitle: Eliminate", Harness.Since(0));
            });
        }

        [Fact]
        public void RobberyTargetsRobbedAtGunpointPayAfterLeaving()
        {
            Harness.Fresh(() =>
            {
                Mission mission = Offer(MissionType.Robbery, out Ped giver);
                Accept();
                Assert.Contains("subtitle: Rob the ~r~targets.", Harness.Since(0));
                // The last route blip marks the targets' spot, which lies between 350 and 1050 m
                // from the giver's area.
                Vector3 spot = Main.Blips.Last(b => b.ShowRoute).Position;
                Assert.InRange(spot.DistanceTo(new Vector3(-200, 0, 0)), 350f, 1050f);
                StandIn.MovePlayer(spot + new Vector3(4, 0, 0));
                StandIn.Wait(2000);
                // The targets are the peds within two metres of the spot; three to five are
                // expected.
                Ped[] targets = StandIn.Entities.OfType<Ped>().Where(p => p.Position.DistanceTo(spot) < 2f).ToArray();
                Assert.InRange(targets.Length, 3, 5);
                // The targets face the middle of their circle.
                StandIn.MovePlayer(spot);
                // Aiming a pistol at one target for 15000 robs the group and brings the leave-area
                // step.
                StandIn.Give(WeaponHash.Pistol);
                StandIn.Aim(targets[0]);
                StandIn.Wait(15000);
                Assert.Contains("subtitle: Leave the area.", Harness.Since(0));
                StandIn.MovePlayer(spot + new Vector3(80, 0, 0));
                StandIn.Wait(3500);
                Assert.Contains("subtitle: Meet up with", Harness.Since(0));
                CollectReward(giver);
                Assert.Contains("message: ~y~MISSION PASSED~w~", Harness.Since(0));
                // Each target robbed pays at least 500.
                Assert.True(Game.Player.Money >= 500 * targets.Length);
            });
        }

        [Fact]
        public void ShootoutTargetsKilledThenGiverDrivenBackPays()
        {
            Harness.Fresh(() =>
            {
                Mission mission = Offer(MissionType.Shootout, out Ped giver);
                Accept();
                Assert.Contains("subtitle: Eliminate the ~r~targets.", Harness.Since(0));
                Vector3 spot = Main.Blips.Last(b => b.ShowRoute).Position;
                // Forty metres off is close enough for the targets to spawn.
                StandIn.MovePlayer(spot + new Vector3(40, 0, 0));
                StandIn.Wait(2000);
                Ped[] targets = StandIn.Entities.OfType<Ped>().Where(p => p.Position.DistanceTo(spot) < 2f).ToArray();
                Assert.InRange(targets.Length, 3, 5);
                foreach (Ped target in targets)
                {
                    StandIn.Kill(target);
                }
                StandIn.Frames(3);
                // With every target dead, the mission asks the player to bring its ped back.
                Assert.Contains("subtitle: Bring", Harness.Since(0));
                Vehicle car = World.CreateVehicle(VehicleHash.Emperor, new Vector3(-205, 0, 0));
                StandIn.MovePlayer(new Vector3(-205, 0, 0));
                // The mission ped rides as a passenger in a car beside the giver. It has left the
                // car by the time 4000 has passed, and only then is the reward collected.
                mission.MissionPed.SetIntoVehicle(car, VehicleSeat.Passenger);
                StandIn.Wait(4000);
                Assert.False(mission.MissionPed.IsInVehicle());
                CollectReward(giver);
                Assert.InRange(Game.Player.Money, 1000, 19900);
                Assert.Contains("message: ~y~MISSION PASSED~w~", Harness.Since(0));
            });
        }

        [Fact]
        public void HitAndRobberyFailWhenThePlayerDiesShootoutWhenTheGiverDiesAndTheirBlipsGo()
        {
            Harness.Fresh(() =>
            {
                Offer(MissionType.Hit, out Ped giver);
                Accept();
                // Respect is set to 0.5 so the penalty can be checked: a failed hit leaves 0.4.
                Main.PlayerRespect = 0.5f;
                StandIn.Kill(Game.Player.Character);
                StandIn.Frames(2);
                Assert.Contains("message: ~r~MISSION FAILED~w~", Harness.Since(0));
                Assert.Equal(0.4f, Main.PlayerRespect, 3);
                Assert.DoesNotContain(Main.Blips, b => b.Exists() && b.Name == "Target");
            });
            Harness.Fresh(() =>
            {
                Offer(MissionType.Robbery, out Ped giver);
                Accept();
                StandIn.Kill(Game.Player.Character);
                StandIn.Frames(2);
                Assert.Contains("message: ~r~MISSION FAILED~w~", Harness.Since(0));
                // A failed robbery removes its route blip.
                Assert.DoesNotContain(Main.Blips, b => b.Exists() && b.ShowRoute);
            });
            Harness.Fresh(() =>
            {
                Offer(MissionType.Shootout, out Ped giver);
                Accept();
                Main.PlayerRespect = 0.5f;
                // Killing the giver fails a shootout: respect drops from 0.5 to 0.425 and the
                // mission list empties.
                StandIn.Kill(giver);
                StandIn.Frames(2);
                Assert.Contains("message: ~r~MISSION FAILED~w~", Harness.Since(0));
                Assert.Equal(0.425f, Main.PlayerRespect, 3);
                Assert.Empty(MissionHandler.Missions);
                Assert.DoesNotContain(Main.Blips, b => b.Exists() && b.ShowRoute);
            });
        }

        [Fact]
        public void MissionsMenuListsTheRunningMissionsWithTheirTimeLeft()
        {
            Harness.Fresh(() =>
            {
                Offer(MissionType.Hustle, out Ped giver);
                Accept();
                // The first giver is moved 10 m off, so the next Accept talks to the new giver
                // spawned at (-198, 0).
                StandIn.Move(giver, new Vector3(-190, 0, 0));
                Mission mission = NextOffer(out giver);
                Accept();
                StandIn.Key(System.Windows.Forms.Keys.I);
                StandIn.Frames(1);
                // Five rows down reaches Missions, which lists both running missions.
                for (int i = 0; i < 5; i++)
                {
                    Harness.Press(Control.FrontendDown);
                }
                Harness.Press(Control.FrontendAccept);
                Assert.Contains("menu: > Street Hustle", Harness.Since(0));
                // The time left shows once a row is selected.
                Harness.Press(Control.FrontendDown);
                Assert.Contains("menu: > " + mission.Title, Harness.Since(0));
                // The time label is read through reflection from MissionMenu's private Profile
                // field.
                var time = ((View.Components.MissionProfile)typeof(View.Menus.MissionMenu).GetField("Profile",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(UI.MainMenu.MissionMenu)).TimeLeft.AltTitle;
                // The time left shows as hours and minutes without zero padding. After 30000 the
                // label has been refreshed to a new value.
                Assert.Equal($"{mission.TimeLeft.Hours}:{mission.TimeLeft.Minutes}", time.Text);
                string before = time.Text;
                StandIn.Wait(30000);
                Assert.Equal($"{mission.TimeLeft.Hours}:{mission.TimeLeft.Minutes}", time.Text);
                Assert.NotEqual(before, time.Text);
            });
        }

        [Fact]
        public void LiftCrewMemberFarFromItsRegionAsksForARideAndIsDrivenThere()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang(0);
                // Respect and money are set before recruiting the ped spawned beside the player.
                Main.PlayerRespect = 0.5f;
                Game.Player.Money = 10000;
                StandIn.Spawn(PedHash.Famca01GMY, new Vector3(2, 0, 0));
                StandIn.Key(System.Windows.Forms.Keys.I);
                StandIn.Frames(1);
                // Four rows down is Recruit; the two accepts open it and recruit the spawned ped,
                // and the key closes the menu.
                for (int i = 0; i < 4; i++)
                {
                    Harness.Press(Control.FrontendDown);
                }
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendAccept);
                StandIn.Key(System.Windows.Forms.Keys.I);
                Models.CrewMember member = Main.PlayerCrew.Members.Single();
                // Moved 1500 m off, the member is far from the zone it is then sent to deal in,
                // and this starts a Lift.
                StandIn.Move(member.Ped, new Vector3(-1500, 0, 0));
                StandIn.Frames(2);
                member.Deal(Main.PlayableZones[0], 25);
                StandIn.Frames(2);
                Lift lift = MissionHandler.Missions.OfType<Lift>().Single();
                Assert.Contains("subtitle: Go to", Harness.Since(0));
                Vehicle car = World.CreateVehicle(VehicleHash.Emperor, new Vector3(-1495, 0, 0));
                // Once both are in the car, the objective turns to driving.
                Game.Player.Character.SetIntoVehicle(car, VehicleSeat.Driver);
                member.Ped.SetIntoVehicle(car, VehicleSeat.Passenger);
                StandIn.Frames(2);
                Assert.Contains("subtitle: Drive", Harness.Since(0));
                float respect = member.Stats.Respect;
                // Moving the car, the player and the member onto the destination completes the
                // lift. The member then leaves the car and gains 0.01 respect.
                foreach (Entity e in new Entity[] { car, Game.Player.Character, member.Ped })
                {
                    StandIn.Move(e, lift.Destination);
                }
                StandIn.Frames(3);
                Assert.True(lift.Completed);
                Assert.False(member.Ped.IsInVehicle());
                Assert.Equal(respect + 0.01f, member.Stats.Respect, 3);
            });
        }
    }
}

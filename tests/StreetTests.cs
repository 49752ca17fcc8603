using System.Linq;
using GTA;
using GTA.Math;
using RespectMoneyPower;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Behaviours.States;
using RespectMoneyPower.Common;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using Xunit;

namespace RespectMoneyPower.Tests
{
    public class StreetTests
    {
        /// <summary>Rolls that all come out lowest, so every chance passes.</summary>
        private class LowRoll : System.Random
        {
            protected override double Sample() => 0;
        }

        /// <summary>
        /// Among the civilians far off, the given group is left behind and another one spawns; its
        /// gang is made hostile and the roll is for a robbery, so it robs the player.
        /// </summary>
        private static GangGroup NextGroupRobs(GangGroup previous)
        {
            StandIn.MovePlayer(new Vector3(10, 500, 0));
            Assert.True(Harness.Until(() => GangSpawner.ActiveGangGroups.Count == 1 && GangSpawner.ActiveGangGroups[0] != previous));
            GangGroup group = GangSpawner.ActiveGangGroups[0];
            group.Gang.PlayerRelationship.RecordEvent(AttitudeEventType.MemberKilled, 20f);
            Main.Random = new LowRoll();
            StandIn.Move(group.Peds[0], new Vector3(10, 505, 0));
            Assert.True(Harness.Until(() => group.CurrentState is RobberyState));
            Main.Random = new System.Random(1);
            return group;
        }

        [Fact]
        public void GangGroupSpawnsTauntsIsDefusedByWalkingAwayAndAHostileGangRobs()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                // A group spawns 100 m from the player, its peds within 0.75 m of that point: from
                // here every such spot lies in a named zone (none is named north of y = 100).
                StandIn.MovePlayer(new Vector3(0, -10, 0));
                // The spawner allows gang members in proportion to the civilians about.
                for (int i = 0; i < 20; i++)
                {
                    StandIn.Spawn(PedHash.Hipster01AMY, new Vector3(i, 500, 0));
                }
                StandIn.Frames(20);
                GangGroup group = GangSpawner.ActiveGangGroups.Single();
                Assert.IsType<WanderState>(group.CurrentState);
                Assert.Contains(World.GetZoneDisplayName(group.GetLeaderPed().Position), new[] { "STRAW", "CHAMH", "DAVIS", "RANCHO" });
                StandIn.MovePlayer(Vector3.Zero);
                // One member stands where the player looks, the others see the player from behind.
                foreach (Ped ped in group.Peds.Skip(1))
                {
                    StandIn.Move(ped, new Vector3(0, -5, 0));
                }
                StandIn.Move(group.Peds[0], new Vector3(0, 5, 0));
                Assert.True(Harness.Until(() => group.CurrentState is TauntState && GameplayCamera.IsHintActive));
                // The player walks away without answering: the taunt ends and the group wanders on.
                StandIn.MovePlayer(new Vector3(0, 60, 0));
                Assert.True(Harness.Until(() => group.CurrentState is WanderState));
                Assert.False(GameplayCamera.IsHintActive);
                group = NextGroupRobs(group);
                // Robbed: the player complies and loses money; the group flees.
                Game.Player.Money = 300;
                Assert.True(Harness.Until(() => StandIn.Lines.Any(l => l.Contains("You are being ~r~robbed"))));
                Harness.Press(Control.Context);
                Assert.True(Harness.Until(() => group.CurrentState is FlightState));
                Assert.Equal(0, Game.Player.Money);
                Assert.All(group.Peds, p => Assert.Equal("FleeFrom", p.TaskName));
                // 200 m from the robbery, with the player following at a distance, it wanders again.
                StandIn.MovePlayer(new Vector3(10, 640, 0));
                foreach (Ped ped in group.Peds)
                {
                    StandIn.Move(ped, new Vector3(10, 705, 0));
                }
                Assert.True(Harness.Until(() => group.CurrentState is WanderState));
                // Robbed again beside a car that seats four of them (any fifth is shot first): the
                // group gets in, flees and is gone 10 s later.
                group.Peds.Skip(4).ToList().ForEach(StandIn.Kill);
                Vehicle car = World.CreateVehicle(VehicleHash.Emperor, new Vector3(15, 705, 0));
                Main.Random = new LowRoll();
                StandIn.MovePlayer(new Vector3(10, 700, 0));
                Assert.True(Harness.Until(() => group.CurrentState is RobberyState));
                Main.Random = new System.Random(1);
                int count = StandIn.Lines.Count;
                Assert.True(Harness.Until(() => Harness.Since(count).Contains("You are being ~r~robbed")));
                Harness.Press(Control.Context);
                Assert.True(Harness.Until(() => group.CurrentState is FlightState));
                Assert.True(Harness.Until(() =>
                {
                    group.Peds.ForEach(p => StandIn.Move(p, car.Position));
                    return group.Peds.All(p => p.IsInVehicle(car));
                }));
                Assert.True(Harness.Until(() => !GangSpawner.ActiveGangGroups.Contains(group), 240));
                // Robbed by the next group, the player runs 300 m off: the robbery and the group
                // end in one tick, and the script runs on.
                group = NextGroupRobs(group);
                count = StandIn.Lines.Count;
                Assert.True(Harness.Until(() => Harness.Since(count).Contains("You are being ~r~robbed")));
                StandIn.MovePlayer(new Vector3(10, 800, 0));
                Assert.True(Harness.Until(() => !GangSpawner.ActiveGangGroups.Contains(group), 40));
                Assert.DoesNotContain("error:", Harness.Since(count));
            });
        }

        [Fact]
        public void RivalGangGroupsTauntEachOtherOnceAndGoTheirWays()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                for (int i = 0; i < 20; i++)
                {
                    StandIn.Spawn(PedHash.Hipster01AMY, new Vector3(i, 500, 0));
                }
                StandIn.Frames(20);
                GangGroup group = GangSpawner.ActiveGangGroups.Single();
                StandIn.MovePlayer(group.GetLeaderPed().Position + new Vector3(0, 60, 0));
                // A group of a rival gang comes up beside it, as the spawner starts one.
                Gang rivalGang = Main.Gangs.First(g => g != group.Gang && g.Turves.Any());
                GangGroup.Create(rivalGang, group.GetLeaderPed().Position + new Vector3(5, 0, 0), out GangGroup rival);
                rival.SetWanderingState();
                GangSpawner.ActiveGangGroups.Add(rival);
                Main.ObjectPool.Add(rival);
                GangGroup[] groups = { group, rival };
                // They taunt each other; then each wanders off, confronts or robs the other and
                // never taunts it again.
                Assert.True(Harness.Until(() => groups.All(g => g.CurrentState is TauntState)));
                Assert.True(Harness.Until(() => groups.All(g => !(g.CurrentState is TauntState || g.CurrentState is ConfrontationState)), 1200));
                Assert.False(Harness.Until(() => groups.Any(g => g.CurrentState is TauntState), 400));
            });
        }

        [Fact]
        public void HoldUpMakesTheVictimHandOverCashThatThePlayerPicksUp()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Ped victim = StandIn.Spawn(PedHash.Hipster01AMY, new Vector3(0, 3, 0));
                StandIn.Give(WeaponHash.Pistol);
                StandIn.Aim(victim);
                Harness.Press(Control.Context);
                Assert.True(Harness.Until(() => victim.TaskName == "FleeFrom"));
                Prop cash = StandIn.Entities.OfType<Prop>().Single(p => p.Position.DistanceTo(victim.Position) < 2f);
                StandIn.MovePlayer(cash.Position);
                StandIn.Frames(2);
                Assert.False(cash.Exists());
                Assert.InRange(Game.Player.Money, 50, 99);
            });
        }

        [Fact]
        public void DeathTakesDrugsAndMoneyAndTellsThePlayer()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Game.Player.Money = 1000;
                Main.PlayerInventory.Drugs[DrugType.Weed].Add(10);
                Game.Player.CanControlCharacter = false;
                StandIn.Kill(Game.Player.Character);
                StandIn.Frames(2);
                Assert.Equal(0, Game.Player.Money);
                Assert.True(Main.PlayerInventory.IsEmpty);
                Assert.DoesNotContain("All your money and drugs are gone", Harness.Since(0));
                // Back in control, the notice shows once.
                Game.Player.CanControlCharacter = true;
                StandIn.Frames(2);
                Assert.Single(StandIn.Lines, l => l.Contains("All your money and drugs are gone"));
            });
        }

        [Fact]
        public void GangPedOnARivalTurfIsReplacedByAMemberOfTheTurfsGang()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                // A Ballas ped walks on the Families' turf of Chamberlain Hills.
                Ped stray = StandIn.Spawn(PedHash.BallaEast01GMY, new Vector3(-200, 0, 0));
                Assert.True(Harness.Until(() => !stray.Exists()));
                Gang families = Main.FindGangByName("The Families");
                Assert.True(Harness.Until(() => StandIn.Entities.OfType<Ped>().Any(p => p.Position.DistanceTo(new Vector3(-200, 0, -1)) < 0.1f && p.Opacity == 255)));
                Ped member = StandIn.Entities.OfType<Ped>().Single(p => p.Position.DistanceTo(new Vector3(-200, 0, -1)) < 0.1f);
                Assert.Contains(member.Model, families.PedModels);
                Assert.Equal(families.RelationshipGroup, member.RelationshipGroup);
                Assert.Same(families.Turves.Single(), Main.GetPedTurf(member));
            });
        }

        [Fact]
        public void DroppedLootOfAKilledDealerGoesIntoTheInventory()
        {
            Harness.Fresh(() =>
            {
                // A street dealer may carry nothing; with this seed the first dealer stocked carries drugs.
                Main.Random = new System.Random(1);
                Harness.Start();
                Assert.True(Harness.Until(() => Main.Turves.SelectMany(t => t.Dealers).Any(d => d.Ped != null && d.Ped.Exists() && !d.Inventory.IsEmpty), 400));
                DrugDealer dealer = Main.Turves.SelectMany(t => t.Dealers).First(d => d.Ped != null && d.Ped.Exists() && !d.Inventory.IsEmpty);
                int grams = dealer.Inventory.Drugs.Values.Sum(d => d.TotalGrams);
                StandIn.Kill(dealer.Ped);
                StandIn.Frames(2);
                Assert.True(Main.PlayerInventory.IsEmpty);
                StandIn.MovePlayer(dealer.Ped.Position);
                StandIn.Frames(2);
                Assert.Equal(grams, Main.PlayerInventory.Drugs.Values.Sum(d => d.TotalGrams));
            });
        }
        [Fact]
        public void HostileGangPedThatSeesThePlayerSendsAThreat()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Gang ballas = Main.FindGangByName("Ballas");
                ballas.PlayerRelationship.RecordEvent(AttitudeEventType.MemberKilled, 20f);
                Assert.True(ballas.PlayerRelationship.Attitude < -10f);
                // A Ballas ped behind the player looks at it.
                StandIn.Spawn(PedHash.BallaEast01GMY, new Vector3(0, -5, 0));
                int count = StandIn.Lines.Count;
                Assert.True(Harness.Until(() => Harness.Since(count).Contains("notify:"), 200));
            });
        }
    }
}

using System.Globalization;
using System.Linq;
using GTA;
using GTA.Math;
using RespectMoneyPower;
using RespectMoneyPower.Events;
using RespectMoneyPower.Models;
using Xunit;

namespace RespectMoneyPower.Tests
{
    public class EventTests
    {
        // Where a ped's DriveTo task sends it (null without one), read from the stand-in's listing.
        private static Vector3? Destination(Ped ped)
        {
            string task = StandIn.Describe(ped).Split(' ')[7];
            if (!task.StartsWith("DriveTo>"))
            {
                return null;
            }
            float[] c = task.Substring(8).Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(c[0], c[1], c[2]);
        }

        // The cars of a relationship group's peds.
        private static Vehicle[] Cars(RelationshipGroup group) => StandIn.Entities.OfType<Ped>()
            .Where(p => p.RelationshipGroup == group && p.IsInVehicle()).Select(p => p.CurrentVehicle).Distinct().ToArray();

        [Fact]
        public void DriveByOnATurfComesDrivesUpShootsFleesAndEnds()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                // A Families member 90 m from the Families' turf of Chamberlain Hills, the only turf
                // within 100 m: a rival gang drives by.
                Harness.ChooseGang(0);
                StandIn.MovePlayer(new Vector3(-50, 0, 0));
                Assert.True(Harness.Until(() => Main.ObjectPool.OfType<DriveBy>().Any(), 31000));
                DriveBy driveBy = Main.ObjectPool.OfType<DriveBy>().Single();
                Vehicle car = Cars("THE FAMILIES_DRIVEBY").Single();
                Ped[] crew = StandIn.Entities.OfType<Ped>().Where(p => p.CurrentVehicle == car).ToArray();
                Assert.InRange(car.Position.DistanceTo(Game.Player.Character.Position), 75f, 125f);
                // On the way the shooters respect their own gang.
                Assert.Equal(GTA.Relationship.Respect, StandIn.Relation(car.Driver.RelationshipGroup, Main.GetModelGang(car.Driver.Model).RelationshipGroup));
                StandIn.Move(car, Destination(car.Driver).Value);
                Assert.True(Harness.Until(() => crew.All(p => p.TaskName == "FightAgainstHatedTargets")));
                Assert.True(Harness.Until(() => car.Driver.TaskName == "FleeFrom"));
                StandIn.Move(car, car.Position + new Vector3(0, 250, 0));
                Assert.True(Harness.Until(() => !Main.ObjectPool.Contains(driveBy)));
                Assert.All(crew, p => Assert.False(p.IsPersistent));
            });
        }

        [Fact]
        public void GangAttackOnATurfComesDismountsFightsRetreatsAfterAKillAndEnds()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang(0);
                StandIn.MovePlayer(new Vector3(-50, 0, 0));
                Assert.True(Harness.Until(() => Main.ObjectPool.OfType<GangAttack>().Any(), 73000));
                GangAttack attack = Main.ObjectPool.OfType<GangAttack>().Single();
                Vehicle[] cars = Cars("THE FAMILIES_ATTACK");
                Assert.InRange(cars.Length, 2, 3);
                Ped[] crew = StandIn.Entities.OfType<Ped>().Where(p => cars.Contains(p.CurrentVehicle)).ToArray();
                Vector3 target = Destination(cars[0].Driver).Value;
                // A Families member stands at the attacked spot.
                Gang families = Main.FindGangByName("The Families");
                StandIn.Spawn((PedHash)families.PedModels[0].Hash, target);
                foreach (Vehicle car in cars)
                {
                    StandIn.Move(car, target);
                }
                Assert.True(Harness.Until(() => crew.All(p => !p.IsInVehicle() && p.TaskName == "FightAgainstHatedTargets")));
                // The Families about fall (the squads retreat after more kills than a random half of them).
                foreach (Ped p in World.GetNearbyPeds(target, 125f, families.PedModels))
                {
                    StandIn.Kill(p);
                }
                // The squads retreat: each member goes back to its car, which drives off.
                Assert.True(Harness.Until(() => crew.All(p => p.TaskName == "EnterVehicle"), 40));
                foreach (Ped p in crew)
                {
                    StandIn.Move(p, target);
                }
                Assert.True(Harness.Until(() => cars.All(c => c.Driver.TaskName == "FleeFrom")));
                foreach (Vehicle car in cars)
                {
                    StandIn.Move(car, target + new Vector3(0, 250, 0));
                }
                Assert.True(Harness.Until(() => !Main.ObjectPool.Contains(attack)));
                Assert.All(crew, p => Assert.False(p.IsPersistent));
            });
        }

        [Fact]
        public void CarDealComesToAnIdleBuyerWhoBuysInTheCarAndTheCarDrivesOff()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                // A Families member: the Families, whose turf is the nearest, sell.
                Harness.ChooseGang(0);
                Ped buyer = StandIn.Spawn(PedHash.Hipster01AMY, new Vector3(0, 10, 0));
                Assert.True(Harness.Until(() => Main.ObjectPool.OfType<CarDeal>().Any(), 19000));
                CarDeal deal = Main.ObjectPool.OfType<CarDeal>().Single();
                Vehicle car = StandIn.Entities.OfType<Vehicle>().Single();
                Ped[] crew = StandIn.Entities.OfType<Ped>().Where(p => p.CurrentVehicle == car).ToArray();
                Assert.Equal(2, crew.Length);
                Assert.Equal(buyer.Position, Destination(car.Driver).Value);
                StandIn.Move(car, buyer.Position);
                Assert.True(Harness.Until(() => buyer.TaskName == "EnterVehicle"));
                StandIn.Move(buyer, car.Position);
                Assert.True(buyer.IsInVehicle(car));
                Assert.True(Harness.Until(() => !buyer.IsInVehicle() && crew.All(p => p.TaskName == "CruiseWithVehicle")));
                Assert.True(Harness.Until(() => !Main.ObjectPool.Contains(deal)));
                Assert.All(crew, p => Assert.False(p.IsPersistent));
                // The deal borrowed its gang's own group, which keeps its bond with the player.
                Assert.Equal(GTA.Relationship.Companion, StandIn.Relation(crew[0].RelationshipGroup, Game.Player.Character.RelationshipGroup));
            });
        }

        /// <summary>Starts, and lets the Ballas, who hate the player, send a drive-by to a member of theirs.</summary>
        private static Vehicle DispatchedDriveBy(out Ped[] crew)
        {
            Harness.Start();
            // At -100 the drive-by is certain (the attitude is the percent chance).
            Main.FindGangByName("Ballas").PlayerRelationship.AddEventValue(AttitudeEventType.MemberKilled, -100f);
            StandIn.Spawn(PedHash.BallaEast01GMY, new Vector3(0, -5, 0));
            Assert.True(Harness.Until(() => Main.ObjectPool.OfType<DriveBy>().Any(), 200));
            Vehicle car = Cars("BALLAS_DISPATCH").Single();
            crew = StandIn.Entities.OfType<Ped>().Where(p => p.CurrentVehicle == car).ToArray();
            return car;
        }

        [Fact]
        public void DispatchOfAGangThatHatesThePlayerSendsADriveByThatFollowsThePlayer()
        {
            Harness.Fresh(() =>
            {
                Vehicle car = DispatchedDriveBy(out Ped[] crew);
                Assert.Equal(Vector3.Zero, Destination(car.Driver).Value);
                // The player walks off before the car comes: it follows.
                StandIn.Move(car, Vector3.Zero);
                StandIn.MovePlayer(new Vector3(40, 0, 0));
                Assert.True(Harness.Until(() => Destination(car.Driver) == new Vector3(40, 0, 0), 40));
                StandIn.Move(car, new Vector3(40, 0, 0));
                Assert.True(Harness.Until(() => crew.All(p => p.TaskName == "FightAgainstHatedTargets"), 40));
            });
        }

        [Fact]
        public void DispatchedDriveByWhoseDriverGetsOutOnTheWayStillShoots()
        {
            Harness.Fresh(() =>
            {
                Vehicle car = DispatchedDriveBy(out Ped[] crew);
                // The driver gets out on the way; the car comes up all the same and its crew shoots.
                car.Driver.Task.LeaveVehicle();
                StandIn.Move(car, Vector3.Zero);
                Assert.True(Harness.Until(() => crew.All(p => p.TaskName == "FightAgainstHatedTargets"), 40));
            });
        }

        [Fact]
        public void DispatchOfAGangThatHatesThePlayerSendsARobberySquadThatRobsAndLeaves()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Game.Player.Money = 500;
                Gang ballas = Main.FindGangByName("Ballas");
                // The gang's members respect each other, as its load sets up (the harness starts the
                // stand-in anew after the script's data is loaded).
                ballas.RelationshipGroup.SetRelationshipBetweenGroups(ballas.RelationshipGroup, GTA.Relationship.Respect);
                ballas.PlayerRelationship.AddEventValue(AttitudeEventType.MemberKilled, -11f);
                StandIn.Spawn(PedHash.BallaEast01GMY, new Vector3(0, -5, 0));
                // Each frame starts from a seed whose first 50 rolls all miss the 11% drive-by chance.
                Assert.True(Harness.Until(() => (Main.Random = new System.Random(22)) != null && Main.ObjectPool.OfType<Robbery>().Any(), 200));
                Assert.False(Main.ObjectPool.OfType<DriveBy>().Any());
                Robbery robbery = Main.ObjectPool.OfType<Robbery>().Single();
                Vehicle car = Cars(ballas.RelationshipGroup).Single();
                Ped[] crew = StandIn.Entities.OfType<Ped>().Where(p => p.CurrentVehicle == car).ToArray();
                // The car stops by the player; the passengers get out and come up to the player.
                StandIn.Move(car, Destination(car.Driver).Value + new Vector3(0, 10, 0));
                Ped[] robbers = crew.Where(p => p != car.Driver).ToArray();
                Assert.True(Harness.Until(() => robbers.All(p => !p.IsInVehicle() && p.TaskName == "FollowToOffsetFromEntity")));
                foreach (Ped p in robbers)
                {
                    StandIn.Move(p, new Vector3(0, 2, 0));
                }
                Assert.True(Harness.Until(() => StandIn.Lines.Any(l => l.Contains("You are being ~r~robbed"))));
                Harness.Press(Control.Context);
                Assert.True(Harness.Until(() => Game.Player.Money == 0));
                // The robbers go back to the car, get in, and it drives off.
                Assert.True(Harness.Until(() => robbers.All(p => p.TaskName == "TASK_GO_TO_ENTITY_WHILE_AIMING_AT_ENTITY")));
                foreach (Ped p in robbers)
                {
                    StandIn.Move(p, car.Position + new Vector3(0, 3, 0));
                }
                Assert.True(Harness.Until(() => robbers.All(p => p.TaskName == "EnterVehicle")));
                foreach (Ped p in robbers)
                {
                    StandIn.Move(p, car.Position);
                }
                Assert.True(Harness.Until(() => car.Driver.TaskName == "FleeFrom"));
                StandIn.Move(car, new Vector3(0, 250, 0));
                Assert.True(Harness.Until(() => !Main.ObjectPool.Contains(robbery)));
                // The robbery borrowed the gang's own group, whose members still respect each other.
                Assert.Equal(GTA.Relationship.Respect, StandIn.Relation(ballas.RelationshipGroup, ballas.RelationshipGroup));
            });
        }

        [Fact]
        public void RobberySquadLeftByThePlayerFightsAndTheNextSquadRobsAgain()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Gang ballas = Main.FindGangByName("Ballas");
                ballas.PlayerRelationship.AddEventValue(AttitudeEventType.MemberKilled, -11f);
                for (int squad = 0; squad < 2; squad++)
                {
                    // A Balla sees the player and a robbery squad comes (the seed misses the drive-by).
                    int count = StandIn.Lines.Count;
                    Vehicle[] before = Cars(ballas.RelationshipGroup);
                    StandIn.Spawn(PedHash.BallaEast01GMY, Game.Player.Character.Position + new Vector3(0, -5, 0));
                    Assert.True(Harness.Until(() => (Main.Random = new System.Random(22)) != null && Cars(ballas.RelationshipGroup).Length > before.Length, 200));
                    Vehicle car = Cars(ballas.RelationshipGroup).Except(before).Single();
                    StandIn.Move(car, Destination(car.Driver).Value + new Vector3(0, 10, 0));
                    Ped[] robbers = StandIn.Entities.OfType<Ped>().Where(p => p.CurrentVehicle == car && p != car.Driver).ToArray();
                    Assert.True(Harness.Until(() => robbers.All(p => !p.IsInVehicle())));
                    foreach (Ped p in robbers)
                    {
                        StandIn.Move(p, Game.Player.Character.Position + new Vector3(0, 2, 0));
                    }
                    Assert.True(Harness.Until(() => Harness.Since(count).Contains("You are being ~r~robbed")));
                    // The player runs off mid-robbery: the robbers fight; the next squad comes five minutes on.
                    StandIn.MovePlayer(Game.Player.Character.Position + new Vector3(0, -20, 0));
                    Assert.True(Harness.Until(() => robbers.All(p => p.TaskName == "FightAgainst")));
                    StandIn.Wait(300000);
                }
            });
        }
    }
}

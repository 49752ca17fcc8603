/*
 * Checks the script's start and end through Harness and StandIn. Each test runs inside
 * Harness.Fresh and starts the script with Harness.Start. It then advances frames or game time
 * with StandIn before asserting on the world, the posted lines and Main's state. The autosave test
 * runs two Fresh blocks in order, and the second passes keepSave: true, so a new start reads the
 * file the first one wrote.
 */
using System.IO;
using System.Linq;
using GTA;
using RespectMoneyPower;
using Xunit;

namespace RespectMoneyPower.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstFrameSpawnsTheVendorsAndPostsTheNewSaveTicker()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                StandIn.Frames(2);
                Assert.Contains("Initialized new save data.", Harness.Since(0));
                // The vendors of dealers.xml stand where the file puts them.
                foreach (var spot in new[] { new GTA.Math.Vector3(-40, 20, 0), new GTA.Math.Vector3(20, -40, 0), new GTA.Math.Vector3(40, 20, 0) })
                {
                    // Each spot needs some ped within one metre; the assertion accepts any Ped
                    // there.
                    Assert.Contains(StandIn.Entities.OfType<Ped>(), p => p.Position.DistanceTo(spot) < 1f);
                }
            });
        }

        [Fact]
        public void AutosaveWritesTheSaveAndANewStartLoadsWhatWasSaved()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang(1);
                Main.PlayerInventory.AddDrug(Models.DrugType.Meth, 5, 2);
                Main.PlayerStash.Cash = 1234;
                Main.PlayerCrew.Recruit(new Models.Recruit(StandIn.Spawn(PedHash.BallaSout01GMY, new GTA.Math.Vector3(2, 2, 0))));
                // The interval runs from the script's start at game time 0: its first frame takes
                // a varying time (dealers search for their spots), so the wait ends at a set time.
                StandIn.Wait(Data.AutosaveInterval - 500 - Game.GameTime);
                // The wait ends 500 ms before the interval, so no save exists yet; one more second
                // puts the time 500 ms past it, and by then the file must be there.
                Assert.False(File.Exists("scripts/RespectMoneyPower/saves/savegame.dat"));
                StandIn.Wait(1000);
                Assert.True(File.Exists("scripts/RespectMoneyPower/saves/savegame.dat"));
            });
            // keepSave: true keeps savegame.dat from the first run, so this Start loads it instead
            // of initialising new data.
            Harness.Fresh(() =>
            {
                Harness.Start();
                Assert.Contains("Save data successfully loaded.", Harness.Since(0));
                Assert.Same(Main.FindGangByName("Ballas"), Main.PlayerGang);
                Assert.Equal(new[] { 5, 2 }, Main.PlayerInventory.Drugs[Models.DrugType.Meth].Units);
                Assert.Equal(1234, Main.PlayerStash.Cash);
                // The recruit spawned at (2, 2, 0) must come back spawned, at exactly that spot,
                // and only once.
                Assert.Single(Main.PlayerCrew.Members, m => m.IsSpawned && m.Ped.Position == new GTA.Math.Vector3(2, 2, 0));
            }, keepSave: true);
        }

        [Fact]
        public void QuitRemovesTheScriptsEntitiesAndBlips()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang(0);
                StandIn.Frames(100);
                Assert.True(StandIn.Entities.Count() > 1);
                StandIn.Abort();
                // After Abort the player's character must be the only entity left, so every ped
                // the script or the test created is gone.
                Assert.Equal(new Entity[] { Game.Player.Character }, StandIn.Entities);
                // Blips are checked separately through Main.Blips: none of them may still exist.
                Assert.DoesNotContain(Main.Blips, b => b.Exists());
            });
        }
    }
}

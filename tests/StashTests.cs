/*
 * Drives the stash through the menus the way a player would. The helpers chain from StartCarrying
 * (start, join a gang, step onto the bag) through OpenStash and StartPlacing to Place, and each
 * one relies on the menu cursor the previous one left. Tests press frontend controls in fixed
 * sequences. They read the menu rows StandIn records in Lines, often only those added after a
 * saved count. Main.PlayerStash holds the state, cash and inventory checked after each step. The
 * save test reloads a placed stash in a second Fresh run with keepSave.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using GTA;
using GTA.Math;
using RespectMoneyPower;
using RespectMoneyPower.Helpers;
using RespectMoneyPower.Models;
using Xunit;

namespace RespectMoneyPower.Tests
{
    public class StashTests
    {
        /// <summary>Starts a new game, joins The Families and walks onto the bag of a new game.</summary>
        private static void StartCarrying()
        {
            Harness.Start();
            Harness.ChooseGang();
            // This spot is about 0.33 m from the bag at (-26.01, -1423.83), inside the 1.75 m
            // reach the pick-up test relies on, so one frame picks the bag up.
            StandIn.MovePlayer(new Vector3(-26f, -1423.5f, 30.64f));
            StandIn.Frames(1);
        }

        /// <summary>Opens the main menu and its Stash item.</summary>
        private static void OpenStash()
        {
            StandIn.Key(System.Windows.Forms.Keys.I);
            StandIn.Frames(1);
            // Three rows down from the top is Stash; this count assumes the cursor starts at the
            // top, and the save test notes that the main menu keeps its cursor.
            for (int i = 0; i < 3; i++)
            {
                Harness.Press(Control.FrontendDown);
            }
            Harness.Press(Control.FrontendAccept);
        }

        /// <summary>Takes the carried bag out from the stash menu to place it.</summary>
        private static void StartPlacing()
        {
            OpenStash();
            // Two rows down inside the stash menu is the item that takes the bag out. The two
            // frames afterwards let placing begin before anything is pressed.
            Harness.Press(Control.FrontendDown);
            Harness.Press(Control.FrontendDown);
            Harness.Press(Control.FrontendAccept);
            StandIn.Frames(2);
        }

        /// <summary>Places the carried bag from the stash menu and confirms where it lies.</summary>
        private static Prop Place()
        {
            StartPlacing();
            // Context confirms the spot. The carried bag left the world when it was picked up, so
            // Single finds the placed one as the only Prop.
            Harness.Press(Control.Context);
            return StandIn.Entities.OfType<Prop>().Single();
        }

        [Fact]
        public void PickUp_WalkingOntoTheBagCarriesItPlaysTheSoundAndEnablesTheStashItem()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang();
                Prop bag = StandIn.Entities.OfType<Prop>().Single();
                // A new game puts the bag within 1 cm of (-26.01, -1423.83, 30.64).
                Assert.True(bag.Position.DistanceTo(new Vector3(-26.01f, -1423.83f, 30.64f)) < 0.01f);
                // Two metres off is out of reach (1.75).
                StandIn.MovePlayer(new Vector3(-26.01f, -1421.83f, 30.64f));
                StandIn.Frames(1);
                // After one frame 2 m away, the bag is still in the world.
                Assert.True(bag.Exists());
                // About 0.33 m from the bag is in reach, so the next frame removes it and the
                // stash becomes Carrying.
                StandIn.MovePlayer(new Vector3(-26f, -1423.5f, 30.64f));
                StandIn.Frames(1);
                Assert.False(bag.Exists());
                Assert.Equal(StashState.Carrying, Main.PlayerStash.State);
                // The pick-up sound plays through the sound stand-in to its end, where the player
                // lets its file go.
                Thread.Sleep(1500);
                // Reads AudioPlayer's private audioFile field by reflection; null means the sound
                // has finished and its file has been let go.
                Assert.Null(typeof(AudioPlayer).GetField("audioFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main.AudioPlayer));
                // Lines is counted before the key press, so only rows drawn after it are searched.
                // The Stash row must appear without "(disabled)" now that the bag is carried.
                int count = StandIn.Lines.Count;
                StandIn.Key(System.Windows.Forms.Keys.I);
                StandIn.Frames(1);
                Assert.Contains("menu:   Stash", StandIn.Lines.Skip(count));
            });
        }

        [Fact]
        public void Place_PutsTheBagDownWithABlipContextOpensTheMenuAndPickUpTakesItBack()
        {
            Harness.Fresh(() =>
            {
                StartCarrying();
                // A passer-by beside the bag is kept in the world while the bag is placed, then let go.
                Ped passerBy = StandIn.Spawn(PedHash.Hipster01AMY, new Vector3(-24f, -1418.5f, 30.64f));
                StartPlacing();
                // The passer-by is persistent only while placing is under way; pressing Context
                // ends placing and clears its persistence.
                Assert.True(passerBy.IsPersistent);
                Harness.Press(Control.Context);
                Assert.False(passerBy.IsPersistent);
                Prop bag = StandIn.Entities.OfType<Prop>().Single();
                Assert.Equal(StashState.Default, Main.PlayerStash.State);
                // The bag lands at (-26, -1418.5), 5 m along y from where the player stood at
                // (-26, -1423.5).
                Assert.True(bag.Position.DistanceTo(new Vector3(-26f, -1418.5f, 30.64f)) < 0.01f);
                // Describe must list the blip attached to the placed bag.
                Assert.Contains("blip:850", StandIn.Describe(bag));
                StandIn.MovePlayer(bag.Position);
                int count = StandIn.Lines.Count;
                // Context beside a placed bag opens the STASH menu with Pick up selected.
                // Accepting it removes the bag and returns the stash to Carrying.
                Harness.Press(Control.Context);
                Assert.Contains("menu: STASH", StandIn.Lines.Skip(count));
                Assert.Contains("menu: > Pick up", StandIn.Lines.Skip(count));
                Harness.Press(Control.FrontendAccept);
                Assert.False(bag.Exists());
                Assert.Equal(StashState.Carrying, Main.PlayerStash.State);
            });
        }

        [Fact]
        public void Cash_StoreAndTakeMoveTheAmountCappedAtWhatIsHeld()
        {
            Harness.Fresh(() =>
            {
                StartCarrying();
                Game.Player.Money = 1500;
                OpenStash();
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendRight);
                Harness.Press(Control.FrontendRight);
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendDown);
                // The Store row reads $1500, which is all the player holds, so the amount picked
                // is capped at the player's money.
                Assert.Equal("menu: > Store  $1500", StandIn.Lines.Last());
                Harness.Press(Control.FrontendAccept);
                // Storing moves the whole 1500: the player drops to 0 and the stash rises to 1500.
                Assert.Equal(0, Game.Player.Money);
                Assert.Equal(1500, Main.PlayerStash.Cash);
                Harness.Press(Control.FrontendUp);
                Harness.Press(Control.FrontendRight);
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendDown);
                // The Take row also shows $1500, now capped at the cash held in the stash.
                Assert.Equal("menu: > Take  $1500", StandIn.Lines.Last());
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(1500, Game.Player.Money);
                Assert.Equal(0, Main.PlayerStash.Cash);
            });
        }

        [Fact]
        public void Drugs_StoreAndTakeMoveThePickedGrams()
        {
            Harness.Fresh(() =>
            {
                StartCarrying();
                // The player starts with 10 grams of weed and the stash with none.
                Main.PlayerInventory.AddDrug(DrugType.Weed, 10);
                OpenStash();
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendDown);
                // Three Accept presses on the amount row pick 3 grams, as the split after storing
                // shows: 10 - 3 = 7 with the player and 3 in the stash.
                for (int i = 0; i < 3; i++)
                {
                    Harness.Press(Control.FrontendAccept);
                }
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(7, Main.PlayerInventory.Drugs[DrugType.Weed].Grams);
                Assert.Equal(3, Main.PlayerStash.Inventory.Drugs[DrugType.Weed].Grams);
                // Cancel backs out, and the take path below picks one gram: the player goes from 7
                // + 1 = 8, and the stash from 3 - 1 = 2.
                Harness.Press(Control.FrontendCancel);
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(8, Main.PlayerInventory.Drugs[DrugType.Weed].Grams);
                Assert.Equal(2, Main.PlayerStash.Inventory.Drugs[DrugType.Weed].Grams);
            });
        }

        [Fact]
        public void Save_APlacedStashAndItsContentsComeBackWhereTheyWere()
        {
            Harness.Fresh(() =>
            {
                StartCarrying();
                // Cash and cocaine are put straight into the stash before placing, so the save
                // holds a placed stash with contents.
                Main.PlayerStash.Cash = 700;
                Main.PlayerStash.Inventory.AddDrug(DrugType.Cocaine, 5);
                Place();
                // Options (five rows below Stash, where the main menu keeps its cursor), Save Progress.
                int count = StandIn.Lines.Count;
                StandIn.Key(System.Windows.Forms.Keys.I);
                StandIn.Frames(1);
                // A placed stash is no longer carried, so the main menu's Stash item is disabled.
                Assert.Contains("menu: > Stash  (disabled)", StandIn.Lines.Skip(count));
                for (int i = 0; i < 5; i++)
                {
                    Harness.Press(Control.FrontendDown);
                }
                Harness.Press(Control.FrontendAccept);
                for (int i = 0; i < 3; i++)
                {
                    Harness.Press(Control.FrontendDown);
                }
                Harness.Press(Control.FrontendAccept);
                // The saved notice shows the save was written before this Fresh run ends.
                Assert.Contains("notify: Mod data successfully saved.", StandIn.Lines);
            });
            // keepSave: true keeps that save, so Start alone must bring back the bag at its spot,
            // with its blip, its 5 g of cocaine and $700.
            Harness.Fresh(() =>
            {
                Harness.Start();
                Prop bag = StandIn.Entities.OfType<Prop>().Single();
                Assert.True(bag.Position.DistanceTo(new Vector3(-26f, -1418.5f, 30.64f)) < 0.01f);
                Assert.Contains("blip:850", StandIn.Describe(bag));
                Assert.Equal(5, Main.PlayerStash.Inventory.Drugs[DrugType.Cocaine].Grams);
                StandIn.MovePlayer(bag.Position);
                int count = StandIn.Lines.Count;
                // Context at the bag opens its menu, and the Cash row showing $700 confirms that
                // the cash came back.
                Harness.Press(Control.Context);
                Assert.Contains("menu: > Cash  $700", StandIn.Lines.Skip(count));
            }, keepSave: true);
        }
    }
}

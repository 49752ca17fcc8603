/*
 * Drives the script's menus through key and control presses and checks the printed lines. It
 * covers choosing a gang with its preview, moving through the main menu and its submenus, and the
 * options that toggle blips and write the save. Each test starts the script in a fresh domain.
 * Harness.Since(seen) limits each check to the lines printed after the count taken just before the
 * action.
 */
using System.IO;
using System.Linq;
using GTA;
using RespectMoneyPower;
using RespectMoneyPower.Models;
using Xunit;

namespace RespectMoneyPower.Tests
{
    public class MenuTests
    {
        [Fact]
        public void GangChoice_KeyOpensAffiliationPreviewsTheSelectedGangAndJoinsIt()
        {
            // Main is first named in a method apart: Mono runs Main's static initialiser (which
            // loads the save) when it compiles the method that names it, before Start deletes it.
            Harness.Fresh(() => { Harness.Start(); ChooseBallas(); });
        }

        /// <summary>
        /// The first menu key press opens the gang choice with The Families selected. One row down
        /// previews Ballas, and accept joins that gang.
        /// </summary>
        private static void ChooseBallas()
        {
            StandIn.Key(System.Windows.Forms.Keys.I);
            StandIn.Frames(1);
            Assert.Contains("menu: AFFILIATION\nmenu: > The Families\nmenu:   Ballas\nmenu:   Vagos", Harness.Since(0));
            Harness.Press(Control.FrontendDown);
            // Two posed members of the selected gang stand beside the player.
            Ped[] preview = StandIn.Entities.OfType<Ped>().Where(p => p != Game.Player.Character && p.Position.DistanceTo(Game.Player.Character.Position) < 1f).ToArray();
            Assert.Equal(2, preview.Length);
            Assert.All(preview, p => Assert.True(Main.FindGangByName("Ballas").IsMember(p)));
            Harness.Press(Control.FrontendAccept);
            // Accepting joins the gang, closes the menu, deletes both preview peds and leaves the
            // player unfrozen.
            Assert.Same(Main.FindGangByName("Ballas"), Main.PlayerGang);
            Assert.Contains("message: GANG INITIATED / You are now a member of the BAL.", Harness.Since(0));
            Assert.False(UI.MenuVisible);
            Assert.All(preview, p => Assert.False(p.Exists()));
            Assert.False(Game.Player.Character.IsPositionFrozen);
        }

        [Fact]
        public void MainMenu_KeyOpensOptionsWithItsItemsInventoryTerritoriesAndZonesAndClosesByKeyOrBack()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang(0);
                // Gives the inventory some Meth so the Inventory submenu has an entry to print.
                Main.PlayerInventory.AddDrug(DrugType.Meth, 5, 0);
                int seen = StandIn.Lines.Count;
                StandIn.Key(System.Windows.Forms.Keys.I);
                StandIn.Frames(1);
                // Nine rows, three of them disabled for a freshly joined player; the first row
                // starts selected.
                Assert.Contains("menu: OPTIONS\nmenu: > Inventory\nmenu:   Dealing\nmenu:   Crew  (disabled)\nmenu:   Stash  (disabled)\nmenu:   Recruit\n"
                    + "menu:   Missions  (disabled)\nmenu:   Territories\nmenu:   Zones\nmenu:   Options", Harness.Since(seen));
                Harness.Press(Control.FrontendAccept);
                Assert.Contains("Meth", Harness.Since(seen));
                // Back from Inventory returns to the main menu on its first row, so six rows down
                // reaches Territories.
                Harness.Press(Control.FrontendCancel);
                for (int i = 0; i < 6; i++)
                {
                    Harness.Press(Control.FrontendDown);
                }
                seen = StandIn.Lines.Count;
                Harness.Press(Control.FrontendAccept);
                // Of the three territories listed, only Chamberlain Hills carries the tick icon.
                Assert.Contains("menu: TERRITORIES\nmenu: > Chamberlain Hills   {shop_tick_icon}\nmenu:   Davis\nmenu:   Rancho", Harness.Since(seen));
                Harness.Press(Control.FrontendCancel);
                // The cursor stays on Territories after back, so one row down opens Zones. The
                // zones are listed in the same order that Harness.Start registers them.
                Harness.Press(Control.FrontendDown);
                seen = StandIn.Lines.Count;
                Harness.Press(Control.FrontendAccept);
                Assert.Contains("menu: ZONES\nmenu: > STRAW\nmenu:   CHAMH\nmenu:   DAVIS\nmenu:   RANCHO", Harness.Since(seen));
                // Back from the submenu reopens the main menu; back from the top closes it.
                Harness.Press(Control.FrontendCancel);
                Assert.True(UI.MainMenu.Visible);
                Harness.Press(Control.FrontendCancel);
                Assert.False(UI.MenuVisible);
                // The menu key toggles the main menu open and shut without a frame being run.
                StandIn.Key(System.Windows.Forms.Keys.I);
                Assert.True(UI.MainMenu.Visible);
                StandIn.Key(System.Windows.Forms.Keys.I);
                Assert.False(UI.MenuVisible);
            });
        }

        [Fact]
        public void Options_BlipTogglesChangeTheirBlipsAndSaveProgressWritesTheSave()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang(0);
                // Options is the last row of the main menu.
                StandIn.Key(System.Windows.Forms.Keys.I);
                Harness.Press(Control.FrontendUp);
                Harness.Press(Control.FrontendAccept);
                // Turf blips are told apart from other blips as existing, legend-hidden blips with
                // an alpha of 100.
                Blip[] turfBlips = Main.Blips.Where(b => b.Exists() && b.IsHiddenOnLegend && b.Alpha == 100).ToArray();
                Assert.NotEmpty(turfBlips);
                Assert.All(turfBlips, b => Assert.Equal(BlipDisplayType.MainMapSelectable, b.DisplayType));
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Assert.True(Main.Data.ShowBlipsOnMinimap);
                // Turning on minimap blips deletes the old turf blips and creates new ones shown
                // on both maps, so the array has to be fetched again.
                Assert.All(turfBlips, b => Assert.False(b.Exists()));
                turfBlips = Main.Blips.Where(b => b.Exists() && b.IsHiddenOnLegend && b.Alpha == 100).ToArray();
                Assert.NotEmpty(turfBlips);
                Assert.All(turfBlips, b => Assert.Equal(BlipDisplayType.BothMapSelectable, b.DisplayType));
                Harness.Press(Control.FrontendUp);
                Harness.Press(Control.FrontendAccept);
                // The first option hides the turf blips by deleting them.
                Assert.False(Turf.ShowBlips);
                Assert.All(turfBlips, b => Assert.False(b.Exists()));
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendDown);
                // Two rows down from the first option, the third option turns vendor blips off.
                // The row after it saves the game.
                Harness.Press(Control.FrontendAccept);
                Assert.False(Main.VendorHandler.ShowBlips);
                int seen = StandIn.Lines.Count;
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Assert.True(File.Exists("scripts/RespectMoneyPower/saves/savegame.dat"));
                Assert.Contains("notify: Mod data successfully saved.", Harness.Since(seen));
                File.Delete("scripts/RespectMoneyPower/saves/savegame.dat");
            });
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GTA;
using GTA.Math;
using RespectMoneyPower;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using Xunit;

namespace RespectMoneyPower.Tests
{
    public class DealingTests
    {
        /// <summary>Rolls that all come out lowest (every chance passes) or highest (every chance fails).</summary>
        private class Roll : Random
        {
            /// <summary>
            /// True makes every two-argument roll return its highest value, false its lowest.
            /// </summary>
            private readonly bool high;
            public Roll(bool high) { this.high = high; }
            /// <summary>
            /// The max of Random.Next is exclusive, so max - 1 is the largest value it could
            /// return. Only this overload is overridden; the other Random members keep their base
            /// behaviour.
            /// </summary>
            public override int Next(int min, int max) => high ? max - 1 : min;
        }

        /// <summary>
        /// This looks the drug up in Main.PlayerInventory on each access, so it follows whichever
        /// inventory the harness set up.
        /// </summary>
        private static Drug Weed => Main.PlayerInventory.Drugs[DrugType.Weed];

        /// <summary>Joins The Families with two ounces of weed marked for sale.</summary>
        private static void StartSellingWeed()
        {
            Harness.Start();
            Harness.ChooseGang();
            // Two ounces are 56 grams, the amount the refused-sale test expects to find untouched.
            Main.PlayerInventory.AddDrug(DrugType.Weed, 0, 2);
            Main.PlayerInventory.Selling[Weed] = true;
        }

        /// <summary>Presses Context (offering drugs) with the buy roll forced one way.</summary>
        private static void OfferDrugs(bool willBuy)
        {
            Harness.Press(Control.Context);
            // willBuy true gives Roll(false), whose lowest rolls pass the buy chance. The forced
            // Random lasts for one frame only, so later rolls go back to the seeded sequence.
            Main.Random = new Roll(!willBuy);
            StandIn.Frames(1);
            Main.Random = new Random(1);
        }

        /// <summary>Calls a willing buyer and brings it beside the player.</summary>
        private static Ped CallBuyer()
        {
            // The buyer spawns 4 m in front of the player and is only moved to 1.5 m after 20
            // frames, so the call and the approach run first.
            Ped buyer = StandIn.Spawn(PedHash.Hipster01AMY, new Vector3(0, 4, 0));
            OfferDrugs(willBuy: true);
            StandIn.Frames(20);
            StandIn.Move(buyer, new Vector3(0, 1.5f, 0));
            return buyer;
        }

        /// <summary>Runs frames until the buyer beside the player offers the sale; returns its price.</summary>
        private static int WaitForSaleOffer()
        {
            // Recording the line count lets Harness.Since(n) search only text logged after this
            // point.
            int n = StandIn.Lines.Count;
            // This waits at most 20 batches of 10 frames, 200 frames in all.
            for (int i = 0; i < 20 && !Harness.Since(n).Contains("to sell"); i++)
            {
                StandIn.Frames(10);
            }
            // The regex captures the digits after "$". If no offer appeared, the group is empty
            // and int.Parse throws, which fails the test.
            return int.Parse(Regex.Match(Harness.Since(n), @"to sell .* for \$(\d+)\.").Groups[1].Value);
        }

        /// <summary>With deliveries on, waits for the next order, accepts it and returns its buyer.</summary>
        private static Ped AcceptOrder()
        {
            Main.IsDelivering = true;
            int n = StandIn.Lines.Count;
            // This polls up to 200 batches of 20 frames, 4000 frames, for the order prompt.
            for (int i = 0; i < 200 && !Harness.Since(n).Contains("to accept"); i++)
            {
                StandIn.Frames(20);
            }
            Assert.Matches(@"notify: .* of weed for \$\d+", Harness.Since(n));
            Harness.Press(Control.Context);
            // The order's buyer is taken to be the ped farthest from the player, so OrderBy
            // followed by Last.
            return StandIn.Entities.OfType<Ped>().OrderBy(p => p.Position.DistanceTo(Main.Player.Position)).Last();
        }

        private static int DealerBlips() => ((List<Blip>)typeof(StandIn).GetField("Blips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count(b => b.Name == "Drug Dealer");

        /// <summary>Stands beside The Families' vendor and opens its buy menu.</summary>
        private static DrugVendor OpenVendor()
        {
            // First throws if no vendor stands within 1 m of The Families' spot at (-40, 20).
            var vendor = VendorHandler.Vendors.First(v => v.Position.DistanceTo(new Vector3(-40, 20, 0)) < 1f);
            // The player is placed 2 m from the vendor. The 25 frames before pressing and the 30
            // after give the prompt and then the menu time to appear.
            StandIn.MovePlayer(new Vector3(-38, 20, 0));
            StandIn.Frames(25);
            Harness.Press(Control.Context);
            StandIn.Frames(30);
            return vendor;
        }

        /// <summary>Adds one of the selected drug, then confirms with the bust roll forced.</summary>
        private static void TakeOneAndConfirm(bool bust)
        {
            Harness.Press(Control.FrontendAccept);
            // Up moves the selection off the drug row, so the second Accept confirms the purchase
            // instead of adding more.
            Harness.Press(Control.FrontendUp);
            // bust true gives Roll(false), whose lowest rolls make the bust chance pass.
            Main.Random = new Roll(!bust);
            Harness.Press(Control.FrontendAccept);
            Main.Random = new Random(1);
        }

        [Fact]
        public void ChooseWhatToSell_DealingMenuMarksDrugAndDeliveries()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang();
                Main.PlayerInventory.AddDrug(DrugType.Weed, 0, 2);
                StandIn.Key(System.Windows.Forms.Keys.I);
                Harness.Press(Control.FrontendDown);
                int n = StandIn.Lines.Count;
                Harness.Press(Control.FrontendAccept);
                Assert.Contains("menu: > Weed  [ ]", Harness.Since(n));
                Assert.False(Main.IsDealing);
                Harness.Press(Control.FrontendAccept);
                Assert.True(Main.PlayerInventory.Selling[Weed]);
                Assert.True(Main.IsDealing);
                // The row below Weed toggles deliveries. Going back up and pressing Accept unmarks
                // Weed, which turns dealing off again.
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Assert.True(Main.IsDelivering);
                Harness.Press(Control.FrontendUp);
                Harness.Press(Control.FrontendAccept);
                Assert.False(Main.IsDealing);
            });
        }

        [Fact]
        public void StreetBuyers_ContextCallsABuyerAndSellsBesideIt()
        {
            Harness.Fresh(() =>
            {
                StartSellingWeed();
                Ped buyer = StandIn.Spawn(PedHash.Hipster01AMY, new Vector3(0, 4, 0));
                // A ped 20 m away is spawned to check that only the nearby ped is called and given
                // a blip.
                Ped farPed = StandIn.Spawn(PedHash.Business01AFY, new Vector3(0, 20, 0));
                Assert.True(Main.IsPotentialBuyer(buyer));
                OfferDrugs(willBuy: true);
                StandIn.Frames(20);
                Assert.Contains("blip:", StandIn.Describe(buyer));
                Assert.DoesNotContain("blip:", StandIn.Describe(farPed));
                // Once called, the buyer no longer counts as a potential buyer, so it can't be
                // called twice.
                Assert.False(Main.IsPotentialBuyer(buyer));
                StandIn.Move(buyer, new Vector3(0, 1.5f, 0));
                int price = WaitForSaleOffer();
                int grams = Weed.TotalGrams;
                Harness.Press(Control.Context);
                StandIn.Frames(100);
                // This equality holds only because the player starts with no money.
                Assert.Equal(price, Game.Player.Money);
                Assert.True(Weed.TotalGrams < grams);
                Assert.DoesNotContain("blip:", StandIn.Describe(buyer));
                Assert.Equal(0, Game.Player.WantedLevel);
            });
        }

        [Fact]
        public void StreetBuyers_SaleSeenByACopRaisesTheWantedLevel()
        {
            Harness.Fresh(() =>
            {
                StartSellingWeed();
                Ped buyer = StandIn.Spawn(PedHash.Hipster01AMY, new Vector3(0, 4, 0));
                // The cop stands 5 m behind the player and is never treated as a buyer.
                Ped cop = StandIn.Spawn(PedHash.Cop01SMY, new Vector3(0, -5, 0));
                Assert.False(Main.IsPotentialBuyer(cop));
                OfferDrugs(willBuy: true);
                StandIn.Frames(20);
                StandIn.Move(buyer, new Vector3(0, 1.5f, 0));
                WaitForSaleOffer();
                // Roll(false) makes every chance during the hand-over pass, which includes the cop
                // noticing the sale.
                Main.Random = new Roll(false);
                Harness.Press(Control.Context);
                StandIn.Frames(60);
                Assert.Equal(1, Game.Player.WantedLevel);
                Assert.Contains("ReactAndFlee", StandIn.Describe(buyer));
            });
        }

        [Fact]
        public void StreetBuyers_AHandOverEndedWithoutASaleFreesTheCameraForTheNextBuyer()
        {
            Harness.Fresh(() =>
            {
                StartSellingWeed();
                // The player stops dealing as the buyer turns to the hand-over: it backs out.
                CallBuyer();
                // A rendering camera shows that the hand-over has begun.
                Assert.True(Harness.Until(() => World.RenderingCamera != null));
                // Unmarking the only drug for sale makes the buyer back out, and the camera must
                // be released.
                Main.PlayerInventory.Selling[Weed] = false;
                StandIn.Frames(100);
                Assert.Null(World.RenderingCamera);
                Main.PlayerInventory.Selling[Weed] = true;
                // A buyer killed while offering the sale.
                Ped killed = CallBuyer();
                WaitForSaleOffer();
                StandIn.Kill(killed);
                StandIn.Frames(2);
                Assert.Null(World.RenderingCamera);
                // A third buyer still reaching an offer shows that the killed buyer left no
                // hand-over state behind.
                CallBuyer();
                WaitForSaleOffer();
            });
        }

        [Fact]
        public void StreetBuyers_ARefusingPedSnitchesOnceThePlayerLeaves()
        {
            Harness.Fresh(() =>
            {
                StartSellingWeed();
                Ped ped = StandIn.Spawn(PedHash.Business01AFY, new Vector3(0, 4, 0));
                // willBuy false gives Roll(true), so the ped refuses.
                OfferDrugs(willBuy: false);
                // For the next 60 frames every roll passes, so the refusing ped goes on to snitch.
                Main.Random = new Roll(false);
                StandIn.Frames(60);
                Main.Random = new Random(1);
                StandIn.MovePlayer(new Vector3(0, -20, 0));
                StandIn.Wait(20000);
                Assert.Equal(1, Game.Player.WantedLevel);
                Assert.Equal(0, Game.Player.Money);
                // 56 grams is the full two ounces, so nothing was sold.
                Assert.Equal(56, Weed.TotalGrams);
            });
        }

        [Fact]
        public void DeliveryOrders_DrivingToTheBuyerAndSellingCompletesTheOrder()
        {
            Harness.Fresh(() =>
            {
                StartSellingWeed();
                Ped buyer = AcceptOrder();
                StandIn.Frames(5);
                Assert.Contains("blip:Standard/Yellow", StandIn.Describe(buyer));
                // The player is put 1.5 m from the buyer, the same gap used for street sales.
                StandIn.MovePlayer(buyer.Position + new Vector3(0, -1.5f, 0));
                int price = WaitForSaleOffer();
                Harness.Press(Control.Context);
                StandIn.Frames(100);
                Assert.Equal(price, Game.Player.Money);
                // A completed order releases the buyer, so it is no longer persistent.
                Assert.False(buyer.IsPersistent);
            });
        }

        [Fact]
        public void DeliveryOrders_LettingTheTimeRunOutFailsTheOrder()
        {
            Harness.Fresh(() =>
            {
                StartSellingWeed();
                Ped buyer = AcceptOrder();
                // The limit is 120 game minutes (2 s of game time each).
                StandIn.Wait(115 * 2000);
                Assert.True(buyer.IsPersistent);
                // Six more minutes bring the total to 121, past the 120-minute limit, and the
                // order fails.
                StandIn.Wait(6 * 2000);
                Assert.False(buyer.IsPersistent);
                Assert.Equal(0, Game.Player.Money);
            });
        }

        [Fact]
        public void DeliveryOrders_TheBuyerKilledFailsTheOrderAtOnce()
        {
            Harness.Fresh(() =>
            {
                StartSellingWeed();
                Ped buyer = AcceptOrder();
                StandIn.Frames(5);
                StandIn.Kill(buyer);
                // The buyer waits for the player in one-second steps.
                StandIn.Wait(1000);
                Assert.False(buyer.IsPersistent);
            });
        }

        [Fact]
        public void Buy_VendorMenuMovesTheDrugsAndTakesTheMoney()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang();
                // 100000 leaves room for any price. Each later money check is measured from this
                // figure.
                Game.Player.Money = 100000;
                int n = StandIn.Lines.Count;
                DrugVendor vendor = OpenVendor();
                Drug stock = vendor.Inventory.DrugsForSale.First();
                int ounces = stock.Ounces;
                Assert.Contains($"menu: > {stock.Name}  {ounces}", Harness.Since(n));
                // Stock enough that the row stays after the first buy.
                vendor.Inventory.AddDrug(stock.Type, 0, 5);
                ounces += 5;
                TakeOneAndConfirm(bust: false);
                Assert.Equal(100000 - stock.Price, Game.Player.Money);
                Assert.Equal(1, Main.PlayerInventory.Drugs[stock.Type].Ounces);
                Assert.Equal(ounces - 1, stock.Ounces);
                // Sprint takes up to five at once, but no more than the money covers. Down wraps
                // to the first row.
                Game.Player.Money = stock.Price;
                Harness.Press(Control.FrontendDown);
                StandIn.Hold(Control.Sprint);
                TakeOneAndConfirm(bust: false);
                StandIn.Release(Control.Sprint);
                Assert.Equal(0, Game.Player.Money);
                Assert.Equal(2, Main.PlayerInventory.Drugs[stock.Type].Ounces);
            });
        }

        [Fact]
        public void Sell_SellMenuPaysThePlayerAndLeavingRestoresCameraAndVendor()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang();
                DrugVendor vendor = OpenVendor();
                // The first drug the vendor does not mark for sale is one it buys from the player.
                Drug wanted = vendor.Inventory.Drugs.Values.First(d => !vendor.Inventory.Selling[d]);
                Main.PlayerInventory.AddDrug(wanted.Type, 0, 2);
                Assert.NotNull(World.RenderingCamera);
                int n = StandIn.Lines.Count;
                // CellphoneRight switches from the buy menu to the sell menu. It uses
                // StandIn.Press followed by explicit frames.
                StandIn.Press(Control.CellphoneRight);
                StandIn.Frames(2);
                Assert.Contains($"menu: > {wanted.Name}  2", Harness.Since(n));
                TakeOneAndConfirm(bust: false);
                Assert.Equal(wanted.Price, Game.Player.Money);
                Assert.Equal(1, Main.PlayerInventory.Drugs[wanted.Type].Ounces);
                // The vendor ends with 1 ounce, which shows the sold ounce passed into its own
                // stock.
                Assert.Equal(1, wanted.Ounces);
                Harness.Press(Control.FrontendCancel);
                StandIn.Frames(2);
                Assert.Null(World.RenderingCamera);
                Assert.False(UI.MenuVisible);
                // Leaving the menu sends the vendor ped back to its idle scenario.
                Assert.Contains("StartScenario", StandIn.Describe(vendor.Ped));
            });
        }

        [Fact]
        public void Bust_CallsTheCopsAndTheVendorFlees()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang();
                Game.Player.Money = 100000;
                DrugVendor vendor = OpenVendor();
                TakeOneAndConfirm(bust: true);
                StandIn.Frames(25);
                // A bust raises the wanted level to 3. It also removes the vendor from
                // VendorHandler.Vendors.
                Assert.Equal(3, Game.Player.WantedLevel);
                Assert.Contains("ReactAndFlee", StandIn.Describe(vendor.Ped));
                Assert.False(UI.MenuVisible);
                Assert.Null(World.RenderingCamera);
                Assert.DoesNotContain(vendor, VendorHandler.Vendors);
                // The fled vendor despawns while the player is away; a later bust at the Ballas'
                // vendor leaves it alone.
                StandIn.MovePlayer(new Vector3(-40, 200, 0));
                StandIn.Wait(10000);
                // The Ballas' vendor stands at (20, -40). The player is placed 2 m from it, as
                // OpenVendor does for The Families.
                var ballas = VendorHandler.Vendors.First(v => v.Position.DistanceTo(new Vector3(20, -40, 0)) < 1f);
                StandIn.MovePlayer(new Vector3(22, -40, 0));
                StandIn.Frames(25);
                Harness.Press(Control.Context);
                StandIn.Frames(30);
                Harness.Press(Control.FrontendDown);
                TakeOneAndConfirm(bust: true);
                StandIn.Frames(25);
                Assert.Contains("ReactAndFlee", StandIn.Describe(ballas.Ped));
                Assert.DoesNotContain(StandIn.Entities.OfType<Ped>(), p => p.Position.DistanceTo(new Vector3(-40, 20, 0)) < 1f && p.IsFleeing);
            });
        }

        [Fact]
        public void RestockAndBlips_VendorsRestockDailyAndBlipsFollowTheOption()
        {
            Harness.Fresh(() =>
            {
                Harness.Start();
                Harness.ChooseGang();
                // There are three vendors, each with one dealer blip while the option is on.
                Assert.Equal(3, DealerBlips());
                // Options is the last row of the main menu; Dealer Blips its third.
                StandIn.Key(System.Windows.Forms.Keys.I);
                Harness.Press(Control.FrontendUp);
                Harness.Press(Control.FrontendAccept);
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendDown);
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(0, DealerBlips());
                // The snapshot lets the restock be checked by object identity: every vendor must
                // be replaced.
                var before = VendorHandler.Vendors.ToList();
                int n = StandIn.Lines.Count;
                World.CurrentDate = World.CurrentDate.AddDays(1);
                StandIn.Frames(25);
                Assert.Contains("All drug dealers have been restocked.", Harness.Since(n));
                Assert.Equal(3, VendorHandler.Vendors.Count);
                Assert.Empty(VendorHandler.Vendors.Intersect(before));
                // New vendors spawned while the option is off get no blips.
                Assert.Equal(0, DealerBlips());
                // The menu still sits on the Dealer Blips row, so Accept turns the option back on.
                Harness.Press(Control.FrontendAccept);
                Assert.Equal(3, DealerBlips());
                // The turn of the year restocks too.
                World.CurrentDate = new DateTime(World.CurrentDate.Year, 12, 31);
                // Frames run on 31 December so the script records that date before the day
                // changes. The line count is taken afterwards, so only the New Year message
                // counts.
                StandIn.Frames(25);
                n = StandIn.Lines.Count;
                World.CurrentDate = World.CurrentDate.AddDays(1);
                StandIn.Frames(25);
                Assert.Contains("All drug dealers have been restocked.", Harness.Since(n));
            });
        }
    }
}

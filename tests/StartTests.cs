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
                    Assert.Contains(StandIn.Entities.OfType<Ped>(), p => p.Position.DistanceTo(spot) < 1f);
                }
            });
        }
    }
}

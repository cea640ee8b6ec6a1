using Xunit;

namespace EldaVan.Nana.Tests
{
    public class GameTests
    {
        [Fact]
        public void StartLoadsAndLeavesTheLoadingScreen()
        {
            TestGame.Run(false, game =>
            {
                Assert.Equal(33, TestGame.Get<System.Collections.Generic.List<TouchableAsset>>(game.Game, "TouchableAssets").Count);
                var progress = TestGame.Get<ProgressManager>(game.Game, "progressManager");
                Assert.Equal(0, TestGame.Get<int>(progress, "touchedAssetsCount"));
                Assert.Equal(32, TestGame.Get<int>(progress, "relevantTouchableAssetCount"));
            });
        }
    }
}

using System.Linq;
using Xunit;

namespace Arranger.Tests
{
    [Collection("Game")]
    public class StartupTests
    {
        readonly GameFixture game;

        public StartupTests(GameFixture _game)
        {
            game = _game;
        }

        [Fact]
        public void StartShowsTheLogoThenTheMainMenuOverTheBackground()
        {
            game.WaitUntil(() => game.ScreenManager != null && game.ScreenManager.GetScreens().Any(s => s is MainMenuScreen)
                && !game.ScreenManager.GetScreens().Any(s => s is LogoScreen), 60);
            game.Run(() =>
            {
                Assert.IsType<BackgroundScreen>(game.ScreenManager.BackGround);
            });
        }
    }
}

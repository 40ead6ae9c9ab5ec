/*
 * Checks that startup ends with the main menu over a background screen, its pivots in a fixed
 * order, and that the strings class follows a culture set after its first lookup.
 */
using System.Linq;
using Arranger.PivotMenuSystem;
using Xunit;

namespace Arranger.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, sharing one GameFixture.
    /// </summary>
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
            // The null check comes first because ScreenManager may not exist yet while the game
            // starts.
            game.WaitUntil(() => game.ScreenManager != null && game.ScreenManager.GetScreens().Any(s => s is MainMenuScreen)
                && !game.ScreenManager.GetScreens().Any(s => s is LogoScreen), 60);
            game.Run(() =>
            {
                Assert.IsType<BackgroundScreen>(game.ScreenManager.BackGround);
                Assert.NotNull(GameSettings.Global.LoadingTexture);
                MainMenuScreen menu = game.ScreenManager.GetScreens().OfType<MainMenuScreen>().Single();
                Assert.Equal(new[] { typeof(ApsPivot), typeof(RatePivot), typeof(LogoPivot), typeof(PuzzlesPivot) },
                    MenuTests.Categories(menu).Select(c => c.GetType()));
            });
        }

        [Fact]
        public void TheStringsFollowACultureSetAfterTheFirstLookUp()
        {
            // Doing a lookup before setting Culture makes the test cover a culture change after
            // strings are already in use.
            SharedClasses.StringsBase.Get("btn_friends");
            SharedClasses.StringsBase.Culture = new System.Globalization.CultureInfo("fr-FR");
            try
            {
                Assert.Equal("fr-FR", SharedClasses.StringsBase.GetCurrentCulture().Name);
            }
            finally
            {
                // Resetting in finally keeps a failed assert from leaving fr-FR set for later
                // tests.
                SharedClasses.StringsBase.Culture = null;
            }
        }
    }
}

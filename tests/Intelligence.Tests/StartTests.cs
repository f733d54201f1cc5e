/*
 * Drives the game's opening through the shared fixture. After a reset it is in the movie state,
 * Escape moves it to the start screen, and Space moves it to the title, with a storage device held
 * and the named title track playing.
 */
using Intelligence;
using Microsoft.Xna.Framework.Input;
using StarCross;
using TEA;
using Xunit;

namespace Intelligence.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture f;

        public StartTests(GameFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void LogoIsSkippedThenSpaceClaimsTheControllerAndOpensTheTitle()
        {
            f.Reset();
            Assert.Equal(Main.CurrentState.Movie, Main.currentState);
            f.Press(Keys.Escape, 2);
            Assert.Equal(Main.CurrentState.Start, Main.currentState);

            f.Press(Keys.Space, 2);

            Assert.Equal(Main.CurrentState.Title, Main.currentState);
            Assert.NotNull(f.Get<StorageDeviceManager>("deviceManager").Device);
            Assert.Equal("Forgotten Land", f.Get<Sound>("sound").bgm.Name);
        }
    }
}

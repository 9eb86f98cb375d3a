using Xunit;

namespace Tests
{
    public class LaunchTests
    {
        [Fact]
        public void LaunchShowsTheHomePanel()
        {
            var s = new Session();
            var screen = s.Do("wait 2.5", "screen");
            Assert.Contains("[Play] Play", screen);
        }
    }
}

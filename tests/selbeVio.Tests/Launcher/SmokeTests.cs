using Xunit;
namespace selbeVio.Tests.Launcher
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() => Assert.Equal(3, 1 + 2);
    }
}

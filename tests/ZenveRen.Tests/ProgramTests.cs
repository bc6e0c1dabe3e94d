/*
 * Program.Main is expected to return 2 with no arguments or with "calibrate" alone, and 1 when no
 * server answers.
 */
using Xunit;

namespace ZenveRen.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartRefusesBadCommandsAndAMissingTcu()
        {
            Assert.Equal(2, Program.Main(new string[0]));
            Assert.Equal(2, Program.Main(new[] { "calibrate" }));
            Assert.Equal(1, Program.Main(new[] { "--server", "localhost", "acc" }));
        }
    }
}

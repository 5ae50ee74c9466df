using System.Linq;
using HIVE.Example;
using Xunit;

namespace HIVE.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void CAConverges()
        {
            var scene = Scene.CA();
            scene.Solve();
            Assert.StartsWith("Simulation converged", Scene.Output(scene.Run, "Remarks").OfType<string>().Single());
        }
    }
}

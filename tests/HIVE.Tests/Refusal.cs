using Grasshopper.Kernel;
using HIVE.Example;
using Xunit;

namespace HIVE.Tests
{
    internal static class Refusal
    {
        // Sets a bad value: the component gives the message and no output at all; the good value set back, it works again
        internal static void Refused(Scene scene, GH_Component component, string input, object bad, object good, string message, GH_RuntimeMessageLevel level = GH_RuntimeMessageLevel.Error)
        {
            Scene.Set(component, input, bad);
            scene.Solve();
            Assert.Equal(new[] { message }, component.RuntimeMessages(level));
            // Every output must be empty while the bad value stands.
            Assert.All(component.Params.Output, output => Assert.Empty(Scene.Output(component, output.Name)));
            Scene.Set(component, input, good);
            scene.Solve();
            Assert.Empty(component.RuntimeMessages(level));
            // Only the first output is checked once the good value is restored.
            Assert.NotEmpty(Scene.Output(component, component.Params.Output[0].Name));
        }
    }
}

/*
 * These tests drive the Run and defaults-override components the way a user on the canvas would,
 * without a real canvas window. Bounds reads the rectangles that Button_GUIAttributes stores in
 * private fields, Control turns one into its centre point, and Click sends a left press and
 * release there. Render paints the component into a bitmap, and Pixels turns a control's rectangle
 * into a string, so two renders can be compared by value. Each check then runs the document's
 * scheduled solutions to see whether a click queued a solve and what that solve changed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using MouseButtons = System.Windows.Forms.MouseButtons;
using Eto.Forms;
using Application = Eto.Forms.Application;
using Form = Eto.Forms.Form;
using GroupBox = Eto.Forms.GroupBox;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using HIVE.Example;
using HIVE.Templates;
using HIVE.Utilities;
using Rhino.Display;
using Xunit;

namespace HIVE.Tests
{
    // The Run components' canvas buttons and visibility settings, and saving their mode (jobs 19, 20)
    public class CanvasTests
    {
        /// <summary>
        /// Each theory runs once per scene family, and the strings must match the branches in
        /// Build.
        /// </summary>
        public static IEnumerable<object[]> Families => new[] { new object[] { "ca" }, new object[] { "physics" }, new object[] { "network" } };

        /// <summary>
        /// "ca" builds the CA scene and "physics" the physics scene; any other string, including a
        /// misspelt one, builds the Network scene.
        /// </summary>
        private static Scene Build(string family) => family == "ca" ? Scene.CA() : family == "physics" ? Scene.Physics() : Scene.Network();

        // The bounds Button_GUIAttributes laid out for a control ("_PlayControlBounds", ...) or button i of "_ButtonBounds"
        private static RectangleF Bounds(GH_Component component, string field, int index = 0)
        {
            // The field is looked up on Button_GUIAttributes by name. A wrong name makes GetField
            // return null and this line throw, and attributes of another type make GetValue throw.
            object value = typeof(Button_GUIAttributes).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component.Attributes);
            // Fields that hold a list are indexed by index, and fields that hold a single
            // rectangle ignore it.
            return value is List<RectangleF> list ? list[index] : (RectangleF)value;
        }

        /// <summary>
        /// The centre of the control's rectangle, so a click lands inside it: bounds at (10, 20)
        /// sized 30 by 40 give (25, 40).
        /// </summary>
        private static PointF Control(GH_Component component, string field, int index = 0)
        {
            RectangleF bounds = Bounds(component, field, index);
            return new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
        }

        /// <summary>
        /// The press and the release go to the same point, so they count as one click on whatever
        /// control lies there; each call uses a fresh GH_Canvas.
        /// </summary>
        private static void Click(GH_Component component, PointF point)
        {
            var attributes = (GH_ComponentAttributes)component.Attributes;
            var mouse = new GH_CanvasMouseEvent(MouseButtons.Left, point);
            attributes.RespondToMouseDown(new GH_Canvas(), mouse);
            attributes.RespondToMouseUp(new GH_Canvas(), mouse);
        }

        private static Bitmap Render(GH_Component component)
        {
            var attributes = (GH_ComponentAttributes)component.Attributes;
            // The bitmap reaches one pixel past the component's right and bottom edges, so canvas
            // coordinates are used as pixel coordinates with no offset: a Right of 120.4 gives a
            // width of 121.
            var image = new Bitmap((int)attributes.Bounds.Right + 1, (int)attributes.Bounds.Bottom + 1);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                // The Objects channel is drawn before the Wires channel, both onto the same
                // Graphics.
                attributes.RenderToCanvas(new GH_Canvas { Graphics = graphics }, GH_CanvasChannel.Objects);
                attributes.RenderToCanvas(new GH_Canvas { Graphics = graphics }, GH_CanvasChannel.Wires);
            }
            return image;
        }

        // The pixels of an image inside the rectangle the layout gave a control
        private static string Pixels(Bitmap image, GH_Component component, string field, int index = 0)
        {
            RectangleF bounds = Bounds(component, field, index);
            var pixels = new List<int>();
            for (int x = (int)bounds.Left; x < bounds.Right; x++)
                for (int y = (int)bounds.Top; y < bounds.Bottom; y++)
                    pixels.Add(image.GetPixel(x, y).ToArgb());
            // Joining the ARGB values into one string lets Assert.Equal and NotEqual compare whole
            // regions by content.
            return string.Join(",", pixels);
        }

        private static int Iteration(Scene scene) => ((HIVE_ComponentTemplate)scene.Run)._Iteration;

        [Theory, MemberData(nameof(Families))]
        public void ModeButtonSwitchesToStepModeWhereStepPauseAndPlayDriveTheRun(string family)
        {
            var scene = Build(family);
            scene.Solve();
            var run = (HIVE_ComponentTemplate)scene.Run;
            // This image is taken after the first full solve and before the mode button is
            // clicked; it serves as the baseline.
            Bitmap zombie = Render(run);

            // Button 0 of _ButtonBounds is the mode button; the click has to queue a solution,
            // which the next line proves by running it.
            Click(run, Control(run, "_ButtonBounds", 0));
            Assert.True(scene.Document.RunNextScheduledSolution());
            Assert.True(run._Mode);
            Assert.Equal(1, Iteration(scene));
            Bitmap step = Render(run);
            // The mode button, the iteration readout and the active-agents readout are all drawn
            // differently once the mode has changed.
            Assert.NotEqual(Pixels(zombie, run, "_ButtonBounds", 0), Pixels(step, run, "_ButtonBounds", 0));
            Assert.NotEqual(Pixels(zombie, run, "_IterationBounds"), Pixels(step, run, "_IterationBounds"));
            Assert.NotEqual(Pixels(zombie, run, "_ActiveAgentsBounds"), Pixels(step, run, "_ActiveAgentsBounds"));

            // One iteration per scheduled solution, until paused
            Assert.True(scene.Document.RunNextScheduledSolution());
            // In step mode each scheduled solution queues the next, so one more solution gives
            // iteration 2.
            Assert.Equal(2, Iteration(scene));
            Click(run, Control(run, "_PauseControlBounds"));
            // After Pause, even ten scheduled solutions leave the count at 2.
            scene.Document.RunScheduledSolutions(10);
            Assert.Equal(2, Iteration(scene));

            // Each step runs exactly one more iteration, and no agent's start is skipped
            for (int i = 3; i <= 11; i++)
            {
                // Each Step click must queue exactly one iteration: ten allowed solutions still
                // raise the count by one, from 3 up to 11.
                Click(run, Control(run, "_StepControlBounds"));
                scene.Document.RunScheduledSolutions(10);
                Assert.Equal(i, Iteration(scene));
            }
            // Iterations 0..10 ran: the agents leaving the gate every 5 iterations started at 0, 5 and 10
            object results = Scene.Output(run, "Simulation Results").Single();
            // The results type differs between families, so the public field
            // _SimulationAgentInstances is read by reflection.
            Assert.Equal(3, ((System.Collections.IList)results.GetType().GetField("_SimulationAgentInstances").GetValue(results)).Count);

            Click(run, Control(run, "_PlayControlBounds"));
            // Play hands control back to the run; up to 10000 solutions are allowed for it to
            // reach the convergence remark.
            scene.Document.RunScheduledSolutions(10000);
            Assert.StartsWith("Simulation converged at iteration: ", (string)Scene.Output(run, "Remarks").Single());
        }

        [Theory, MemberData(nameof(Families))]
        public void VisibilitySettingsOpenOnceAndSetTheAgentsColourAndSize(string family)
        {
            var scene = Build(family);
            var run = scene.Run;
            // Twelve iterations keep the solve in this test short.
            Scene.Set(run, "Max Iterations", 12);
            scene.Solve();
            Click(run, Control(run, "_ButtonBounds", 1));
            // The second click on button 1 must not open a second window; Single fails on none or
            // two visible "Visibility Settings" forms.
            Click(run, Control(run, "_ButtonBounds", 1));
            Form form = Application.Instance.Windows.OfType<Form>().Single(w => w.Visible && w.Title == "Visibility Settings");

            // The form's controls are flattened, so the colour picker and stepper are found
            // wherever the layout nests them.
            List<Eto.Forms.Control> controls = Controls(form.Content).ToList();
            controls.OfType<ColorPicker>().First().Value = Eto.Drawing.Color.FromArgb(10, 200, 30);
            controls.OfType<NumericStepper>().Single().Value = 4;

            var display = new DisplayPipeline();
            // Drawing the preview into a DisplayPipeline records the points drawn, which lets the
            // chosen colour and radius be checked.
            run.DrawViewportWires(new GH_PreviewArgs(display));
            Assert.Contains(display.Points, p => p.Color.ToArgb() == Color.FromArgb(10, 200, 30).ToArgb() && p.Radius == 4f);

            form.Close();
            // Closing must remove the form from the application's windows, or the next Single
            // would see it.
            Assert.DoesNotContain(form, Application.Instance.Windows);
            Click(run, Control(run, "_ButtonBounds", 1));
            // A click after closing opens a fresh form.
            Form again = Application.Instance.Windows.OfType<Form>().Single(w => w.Visible && w.Title == "Visibility Settings");
            again.Close();
        }

        /// <summary>
        /// A depth-first walk that yields each control before its descendants. Only TableLayout
        /// cells and GroupBox content are descended into, so children of any other container are
        /// not visited; null cells are skipped.
        /// </summary>
        private static IEnumerable<Eto.Forms.Control> Controls(Eto.Forms.Control control)
        {
            yield return control;
            IEnumerable<Eto.Forms.Control> children = control is TableLayout table ? table.Rows.SelectMany(row => row.Cells).Select(cell => cell.Control)
                : control is GroupBox group ? new[] { group.Content }
                : Enumerable.Empty<Eto.Forms.Control>();
            foreach (Eto.Forms.Control child in children.Where(c => c != null))
                foreach (Eto.Forms.Control descendant in Controls(child))
                    yield return descendant;
        }

        [Fact]
        public void UpdateTypeButtonRecomputesTheDefaultsOverride()
        {
            var scene = Scene.CA();
            // The override is wired to the environment's "Milieu Defaults", and its input names
            // are recorded as the expected result.
            var overrider = UtilityTests.Override(scene, scene.Environment, "Milieu Defaults");
            var fields = overrider.Params.Input.Select(p => p.Name).ToList();
            Assert.NotEmpty(fields);
            // inputs out of step with the connected type, as after its fields changed
            overrider.Params.UnregisterInputParameter(overrider.Params.Input.Last());

            // Removing an input alone queues no solution, so the later true must come from the
            // click.
            Assert.False(scene.Document.RunNextScheduledSolution());
            Click(overrider, UpdateType(overrider));
            Assert.True(scene.Document.RunNextScheduledSolution());
            scene.Document.RunScheduledSolutions(10);
            // The click must rebuild the inputs with the same names in the same order and produce
            // defaults again.
            Assert.Equal(fields, overrider.Params.Input.Select(p => p.Name));
            Assert.NotEmpty(Scene.Output(overrider, "HIVE Defaults"));
        }

        /// <summary>
        /// The point is centred across the component and 14 units above its bottom edge, which
        /// these tests use as the update button's spot: bounds at Y 0 with height 100 give y 86.
        /// </summary>
        private static PointF UpdateType(GH_Component overrider)
        {
            RectangleF bounds = ((GH_ComponentAttributes)overrider.Attributes).Bounds;
            return new PointF(bounds.X + bounds.Width / 2, bounds.Bottom - 14);
        }

        // A press released off its button ends there: the button is drawn unpressed and a later release on it clicks nothing
        [Fact]
        public void APressReleasedOffItsButtonClicksNothing()
        {
            var scene = Scene.CA();
            var overrider = UtilityTests.Override(scene, scene.Environment, "Milieu Defaults");
            var run = scene.Run;
            // The baseline has to be rendered before any press, for the final pixel comparison.
            Bitmap unpressed = Render(run);
            // The same sequence is run against the Run component's mode button and the override's
            // update button.
            foreach (var (component, button) in new[] { (run, Control(run, "_ButtonBounds", 0)), (overrider, UpdateType(overrider)) })
            {
                var attributes = (GH_ComponentAttributes)component.Attributes;
                attributes.RespondToMouseDown(new GH_Canvas(), new GH_CanvasMouseEvent(MouseButtons.Left, button));
                // The release point is 50 units below the component, outside every button.
                var off = new GH_CanvasMouseEvent(MouseButtons.Left, new PointF(button.X, attributes.Bounds.Bottom + 50));
                Assert.Equal(GH_ObjectResponse.Release, attributes.RespondToMouseUp(new GH_Canvas(), off));
                attributes.RespondToMouseUp(new GH_Canvas(), new GH_CanvasMouseEvent(MouseButtons.Left, button));
                // The second release, now on the button, must queue no solution, because the press
                // already ended at the first release.
                Assert.False(scene.Document.RunNextScheduledSolution());
            }
            // After both sequences, the mode button's pixels must match the unpressed baseline.
            Assert.Equal(Pixels(unpressed, run, "_ButtonBounds", 0), Pixels(Render(run), run, "_ButtonBounds", 0));
        }

        [Theory, MemberData(nameof(Families))]
        public void AReadRunComponentKeepsTheSavedSolverMode(string family)
        {
            var run = (HIVE_ComponentTemplate)Build(family).Run;
            // The mode is set directly, without a click, so only Write and Read are being tested.
            run._Mode = true;
            var chunk = new GH_Chunk();
            Assert.True(run.Write(chunk));

            // A fresh instance of the same runtime type, built with its parameterless constructor,
            // so _Mode can only come from the chunk.
            var read = (HIVE_ComponentTemplate)System.Activator.CreateInstance(run.GetType());
            Assert.True(read.Read(chunk));
            Assert.True(read._Mode);
        }
    }
}

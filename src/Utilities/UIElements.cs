/*
 * Draws and drives a custom control panel under a Grasshopper simulation component's body: two
 * status lines (iteration count and active agents), round play, pause and step controls, and a
 * column of full-width text buttons, with the shared colour palette they are painted in. Layout
 * stacks these bands under the base component box and grows Bounds to cover them. Render paints
 * them from the hover and press flags. The mouse handlers set those flags, and on a release inside
 * the pressed area they invoke the Action passed in for that control. ButtonColours mixes the
 * fixed palette from one dark base colour.
 */
#region Namespaces

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using HIVE.Simulation.Physics;

#endregion

namespace HIVE.Utilities
{
    #region Button_GUIAttributes

    /// <summary>
    /// Attributes object that extends the standard component drawing with the panel; it reads live
    /// state from the owner component during rendering.
    /// </summary>
    internal class Button_GUIAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// The per-button flag lists are sized to buttonText here. clickHandle is read by the same
        /// index on release, so it needs at least as many entries as buttonText. _ButtonBounds
        /// stays empty until Layout runs.
        /// </summary>
        internal Button_GUIAttributes(GH_Component owner, List<string> buttonText, List<Action> clickHandle, Action playAction, Action pauseAction, Action stepAction) : base(owner)
        {
            _ButtonText = buttonText;
            _ButtonAction = clickHandle;
            _PlayAction = playAction;
            _PauseAction = pauseAction;
            _StepAction = stepAction;
            for (int i = 0; i < buttonText.Count; i++)
            {
                _MouseDown.Add(false);
                _MouseOver.Add(false);
            }

            // A typed GH_Component reference, pattern-matched in Render to pick the simulation
            // type whose state is shown.
            _Owner = owner;
        }

        private Action _PlayAction;
        private Action _PauseAction;
        private Action _StepAction;

        private List<string> _ButtonText = new List<string>();
        private List<RectangleF> _ButtonBounds = new List<RectangleF>();
        private List<Action> _ButtonAction = new List<Action>();

        private GH_Component _Owner;

        /// <summary>
        /// Text bands for the two status lines, placed by Layout and written into by Render.
        /// </summary>
        RectangleF _IterationBounds = new RectangleF();
        RectangleF _ActiveAgentsBounds = new RectangleF();

        /// <summary>
        /// Hit and draw areas of the three round transport controls, all on one row.
        /// </summary>
        RectangleF _PlayControlBounds = new RectangleF();
        RectangleF _PauseControlBounds = new RectangleF();
        RectangleF _StepControlBounds = new RectangleF();


        /// <summary>
        /// Hover and press flags for the text buttons, kept parallel by index to _ButtonText,
        /// _ButtonBounds and _ButtonAction.
        /// </summary>
        private List<bool> _MouseDown = new List<bool>();
        private List<bool> _MouseOver = new List<bool>();
        /// <summary>
        /// Separate hover and press flags for each transport control, so each control highlights on
        /// its own.
        /// </summary>
        private bool _PlayMouseDown = false;
        private bool _PlayMouseOver = false;

        private bool _PauseMouseDown = false;
        private bool _PauseMouseOver = false;

        private bool _StepMouseDown = false;
        private bool _StepMouseOver = false;

        /// <summary>
        /// Each band is placed at the current Bounds.Bottom and then Bounds is enlarged, so order
        /// here is the top-to-bottom order on the canvas. With margin 2 the two status bands add 22
        /// each, the control row adds 28, and each button adds 24, the last 28. Two buttons
        /// therefore add 22+22+28+24+28 = 124 units of height.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            int margin = 2;
            int buttonHeight = 20;
            int iterationsHeight = 10;
            int controlButtonHeight = 20;
            // The first status band starts 8 units below the base box, leaving a gap above the
            // panel.
            _IterationBounds = new RectangleF(Bounds.X + 2 * margin, Bounds.Bottom + 4 * margin, Bounds.Width - 4 * margin, iterationsHeight);
            Bounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height + iterationsHeight + 6 * margin);

            _ActiveAgentsBounds = new RectangleF(Bounds.X + 2 * margin, Bounds.Bottom + 2 * margin, Bounds.Width - 4 * margin, iterationsHeight);
            Bounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height + iterationsHeight + 6 * margin);

            // With centre c and size 20, play spans c-10..c+10, pause c-40..c-20 and step
            // c+20..c+40, giving a 10-unit gap on each side of play.
            _PlayControlBounds = new RectangleF((Bounds.Right + Bounds.Left) / 2 - controlButtonHeight / 2, Bounds.Bottom + 2 * margin, controlButtonHeight, controlButtonHeight);
            _PauseControlBounds = new RectangleF((Bounds.Right + Bounds.Left) / 2 - 2 * controlButtonHeight, Bounds.Bottom + 2 * margin, controlButtonHeight, controlButtonHeight);
            _StepControlBounds = new RectangleF((Bounds.Right + Bounds.Left) / 2 + controlButtonHeight, Bounds.Bottom + 2 * margin, controlButtonHeight, controlButtonHeight);
            Bounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height + controlButtonHeight + 4 * margin);

            for (int i = 0; i < _ButtonText.Count; i++)
            {
                RectangleF ButtonBounds = new RectangleF(Bounds.X + 2 * margin, Bounds.Bottom + 2 * margin, Bounds.Width - 4 * margin, buttonHeight);
                // Layout runs again whenever the component is laid out, so existing rectangles are
                // overwritten by index instead of appended again.
                if (_ButtonBounds.Count == i)
                {
                    _ButtonBounds.Add(ButtonBounds);
                }
                else
                {
                    _ButtonBounds[i] = ButtonBounds;
                }
                Bounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width,
                    Bounds.Height + buttonHeight + (i == _ButtonText.Count - 1 ? 4 * margin : 2 * margin));
            }
        }

        /// <summary>
        /// Calls the base render first so the component body sits under the panel. All panel
        /// drawing happens only on the Wires channel.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            Font buttonFont = GH_FontServer.StandardBold;
            Font annotationFont = GH_FontServer.StandardBold;
            Brush buttonColorBrush = ButtonColours.ButtonColor;
            var buttonHoverBrush = ButtonColours.HoverButtonColour;
            var buttonClickedBrush = ButtonColours.ClickedButtonColour;
            Color borderColour = ButtonColours.BorderColour;
            Color borderHoverColour = ButtonColours.HoverBorderColour;
            Color borderClickColour = ButtonColours.ClickedBorderColour;

            // Fresh fonts are made with sizes divided by the UI scale. They are disposed at the
            // end of Render; the static brushes from ButtonColours are shared and are not
            // disposed.
            buttonFont = new Font(buttonFont.FontFamily, buttonFont.Size / GH_GraphicsUtil.UiScale, FontStyle.Regular);
            annotationFont = new Font(annotationFont.FontFamily, annotationFont.Size / GH_GraphicsUtil.UiScale, FontStyle.Bold);

            if (channel == GH_CanvasChannel.Wires)
            {
                // A radius of 10 on a 20x20 box gives a 20-unit arc rectangle that fills the whole
                // box, so all four corner arcs land on one rectangle and the path is a full
                // circle.
                using var controlPlayPath = RoundedRect(_PlayControlBounds, 10);
                var playButtonBrush = _PlayMouseOver ? buttonHoverBrush : buttonColorBrush;
                // Pressed wins over hover, and hover wins over the normal fill.
                graphics.FillPath(_PlayMouseDown ? buttonClickedBrush : playButtonBrush, controlPlayPath);

                Color playBorder = _PlayMouseOver ? borderHoverColour : borderColour;
                using var controlPlayPen = new Pen(_PlayMouseDown ? borderClickColour : playBorder, 0.5f);
                graphics.DrawPath(controlPlayPen, controlPlayPath);

                var iconColour = Color.White;
                using var brushTriangles = new SolidBrush(iconColour);
                // The play triangle is inset 7 from the left and 5 from top and bottom, with its
                // tip 4 from the right edge at mid height.
                var trianglePoint = new PointF(_PlayControlBounds.Left + 7, _PlayControlBounds.Top + 5);
                var trianglePoint2 = new PointF(_PlayControlBounds.Left + 7, _PlayControlBounds.Bottom - 5);
                var trianglePoint3 = new PointF(_PlayControlBounds.Right - 4, (_PlayControlBounds.Top + _PlayControlBounds.Bottom) / 2);
                PointF[] triangle = { trianglePoint, trianglePoint2, trianglePoint3 };
                using var trianglepathPlay = new GraphicsPath();
                trianglepathPlay.AddPolygon(triangle);
                graphics.FillPath(brushTriangles, trianglepathPlay);

                using var controlPausePath = RoundedRect(_PauseControlBounds, 10);
                var pauseButtonBrush = _PauseMouseOver ? buttonHoverBrush : buttonColorBrush;
                graphics.FillPath(_PauseMouseDown ? buttonClickedBrush : pauseButtonBrush, controlPausePath);


                Color pauseBorder = _PauseMouseOver ? borderHoverColour : borderColour;
                using var controlPausePen = new Pen(_PauseMouseDown ? borderClickColour : pauseBorder, 0.5f);
                graphics.DrawPath(controlPausePen, controlPausePath);

                // Two pause bars, 2 wide and 10 tall, centred vertically, with the left bar 6 in
                // from the left edge and the right bar 8 in from the right.
                var rectangle1 = new RectangleF(_PauseControlBounds.Left + 6, (_PauseControlBounds.Top + _PauseControlBounds.Bottom) / 2 - 5, 2, 10);
                var rectangle2 = new RectangleF(_PauseControlBounds.Right - 1 - 7, (_PauseControlBounds.Top + _PauseControlBounds.Bottom) / 2 - 5, 2, 10);
                using var path1 = RoundedRect(rectangle1, 1);
                using var path2 = RoundedRect(rectangle2, 1);
                using Brush brush = new SolidBrush(iconColour);
                graphics.FillPath(brush, path1);
                graphics.FillPath(brush, path2);

                using var controlStepPath = RoundedRect(_StepControlBounds, 10);
                var stepButtonBrush = _StepMouseOver ? buttonHoverBrush : buttonColorBrush;
                graphics.FillPath(_StepMouseDown ? buttonClickedBrush : stepButtonBrush, controlStepPath);

                Color stepBorder = _StepMouseOver ? borderHoverColour : borderColour;
                using var controlStepPen = new Pen(_StepMouseDown ? borderClickColour : stepBorder, 0.5f);
                graphics.DrawPath(controlStepPen, controlStepPath);

                var stepControlCircle = Color.White;
                using var stepControlpen = new Pen(stepControlCircle, 2);
                // The step icon is a 10x10 ring offset by a quarter of the control size. On a
                // 20x20 control that centres it, and the 360-degree sweep closes the ring.
                var middleRect = new RectangleF(_StepControlBounds.X + _StepControlBounds.Width / 4, _StepControlBounds.Y + _StepControlBounds.Height / 4, 10, 10);
                graphics.DrawArc(stepControlpen, middleRect, 0, 360);
            }
            if (channel == GH_CanvasChannel.Wires)
            {
                for (int i = 0; i < _ButtonText.Count; i++)
                {
                    using GraphicsPath buttonPath = RoundedRect(_ButtonBounds[i], 3);
                    var buttonBrush = _MouseOver[i] ? buttonHoverBrush : buttonColorBrush;
                    graphics.FillPath(_MouseDown[i] ? buttonClickedBrush : buttonBrush, buttonPath);

                    Color colourBorder = _MouseOver[i] ? borderHoverColour : borderColour;
                    using Pen buttonPen = new Pen(_MouseDown[i] ? borderClickColour : colourBorder, _MouseDown[i] ? 0.8f : 0.5f);
                    graphics.DrawPath(buttonPen, buttonPath);
                    using GraphicsPath topHighlight = RoundedRect(_ButtonBounds[i], 1, true);
                    using var highlightBrush = new SolidBrush(Color.FromArgb(_MouseDown[i] ? 0 : _MouseOver[i] ? 40 : 60, 255, 255, 255));
                    graphics.FillPath(highlightBrush, topHighlight);

                    // For the three known simulation types the first button's label comes from the
                    // owner's _Mode flag, so it flips between the two mode names without a new
                    // label list. Any other button, or any other owner type, shows its text from
                    // the list.
                    string displayText = _Owner switch
                    {
                        RunPhysicsSimulation PhysicsSim when i == 0 => PhysicsSim._Mode ? "Step-Solver Mode" : "Zombie-Solver Mode",
                        Simulation.CA.RunCASimulation CASim when i == 0 => CASim._Mode ? "Step-Solver Mode" : "Zombie-Solver Mode",
                        HIVE.SimulationComponents.Network.RunNetworkSimulation NetworkSim when i == 0 => NetworkSim._Mode ? "Step-Solver Mode" : "Zombie-Solver Mode",
                        _ => _ButtonText[i]
                    };

                    graphics.DrawString(displayText, annotationFont, ButtonColours.AnnotationTextBright, _ButtonBounds[i],
                        GH_TextRenderingConstants.CenterCenter);
                }
                string iterationText;
                string activeAgentsText;

                // Status text is rebuilt on every render from the owner's current fields. An owner
                // of another type shows "ERROR" in both bands.
                switch (_Owner)
                {
                    case RunPhysicsSimulation Sim:
                        iterationText = "Iteration: " + Sim._Iteration + "/" + Sim._MaxIterations;
                        activeAgentsText = "Active Agents: " + Sim._ActiveAgentInstances.Count;
                        break;
                    case Simulation.CA.RunCASimulation CASim:
                        iterationText = "Iteration: " + CASim._Iteration + "/" + CASim._MaxIterations;
                        activeAgentsText = "Active Agents: " + CASim._ActiveAgentInstances.Count;
                        break;
                    case HIVE.SimulationComponents.Network.RunNetworkSimulation NetworkSim:
                        iterationText = "Iteration: " + NetworkSim._Iteration + "/" + NetworkSim._MaxIterations;
                        activeAgentsText = "Active Agents: " + NetworkSim._ActiveAgentInstances.Count;
                        break;

                    default:
                        iterationText = "ERROR";
                        activeAgentsText = "ERROR";
                        break;
                }

                graphics.DrawString(iterationText, annotationFont, ButtonColours.AnnotationTextDark, _IterationBounds, GH_TextRenderingConstants.CenterCenter);
                graphics.DrawString(activeAgentsText, annotationFont, ButtonColours.AnnotationTextDark, _ActiveAgentsBounds, GH_TextRenderingConstants.CenterCenter);
            }
            buttonFont.Dispose();
            annotationFont.Dispose();
        }

        /// <summary>
        /// Hit tests go in priority order: text buttons, then play, pause and step, and only the
        /// first match is marked pressed. Returning Capture makes the canvas keep sending events to
        /// these attributes until a Release. Right clicks and misses fall through to the base
        /// component behaviour.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                for (int i = 0; i < _ButtonText.Count; i++)
                {
                    if (_ButtonBounds[i].Contains(e.CanvasLocation))
                    {
                        _MouseDown[i] = true;
                        Owner.OnDisplayExpired(false);
                        return GH_ObjectResponse.Capture;
                    }
                }
                if (_PlayControlBounds.Contains(e.CanvasLocation))
                {
                    _PlayMouseDown = true;
                    Owner.OnDisplayExpired(false);
                    return GH_ObjectResponse.Capture;
                }
                if (_PauseControlBounds.Contains(e.CanvasLocation))
                {
                    _PauseMouseDown = true;
                    Owner.OnDisplayExpired(false);
                    return GH_ObjectResponse.Capture;
                }
                if (_StepControlBounds.Contains(e.CanvasLocation))
                {
                    _StepMouseDown = true;
                    Owner.OnDisplayExpired(false);
                    return GH_ObjectResponse.Capture;
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// An action runs only when the release lands inside the same area that was pressed. The
        /// flags are cleared and a redraw is queued before the action is invoked, so the control is
        /// already drawn unpressed when the action starts.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                for (int i = 0; i < _ButtonText.Count; i++)
                {
                    if (_ButtonBounds[i].Contains(e.CanvasLocation) && _MouseDown[i])
                    {
                        _MouseDown[i] = false;
                        _MouseOver[i] = false;
                        Owner.OnDisplayExpired(false);
                        // The callback runs before Release is returned, so the callback itself
                        // still runs inside the mouse-up handling.
                        _ButtonAction[i]();
                        return GH_ObjectResponse.Release;
                    }
                }
                if (_PlayControlBounds.Contains(e.CanvasLocation))
                {
                    if (_PlayMouseDown)
                    {
                        _PlayMouseDown = false;
                        _PlayMouseOver = false;
                        Owner.OnDisplayExpired(false);
                        _PlayAction();
                        return GH_ObjectResponse.Release;
                    }
                }
                if (_PauseControlBounds.Contains(e.CanvasLocation))
                {
                    if (_PauseMouseDown)
                    {
                        _PauseMouseDown = false;
                        _PauseMouseOver = false;
                        Owner.OnDisplayExpired(false);
                        _PauseAction();
                        return GH_ObjectResponse.Release;
                    }
                }
                if (_StepControlBounds.Contains(e.CanvasLocation))
                {
                    if (_StepMouseDown)
                    {
                        _StepMouseDown = false;
                        _StepMouseOver = false;
                        Owner.OnDisplayExpired(false);
                        _StepAction();
                        return GH_ObjectResponse.Release;
                    }
                }
                if (_MouseDown.Contains(true) || _PlayMouseDown || _PauseMouseDown || _StepMouseDown) // released away from the pressed button: the press ends without a click
                {
                    // Every press flag is cleared, including any set for another button, so
                    // nothing stays drawn as pressed.
                    _MouseDown = _MouseDown.ConvertAll(down => false);
                    _PlayMouseDown = _PauseMouseDown = _StepMouseDown = false;
                    Owner.OnDisplayExpired(false);
                    return GH_ObjectResponse.Release;
                }
            }
            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// Only the first change found is acted on each move: entering an area sets hover, shows
        /// the hand cursor and returns Handled, and leaving a hovered area clears it and resets the
        /// cursor. A move that changes nothing passes to the base handler.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            for (int i = 0; i < _ButtonText.Count; i++)
            {
                if (_ButtonBounds[i].Contains(e.CanvasLocation))
                {
                    _MouseOver[i] = true;
                    Owner.OnDisplayExpired(false);
                    sender.Cursor = Cursors.Hand;
                    return GH_ObjectResponse.Handled;
                }
                if (_MouseOver[i])
                {
                    _MouseOver[i] = false;
                    Owner.OnDisplayExpired(false);
                    Instances.CursorServer.ResetCursor(sender);
                    return GH_ObjectResponse.Release;
                }
            }

            if (_PlayControlBounds.Contains(e.CanvasLocation))
            {
                _PlayMouseOver = true;
                Owner.OnDisplayExpired(false);
                sender.Cursor = Cursors.Hand;
                return GH_ObjectResponse.Handled;
            }
            if (_PlayMouseOver)
            {
                _PlayMouseOver = false;
                Owner.OnDisplayExpired(false);
                Instances.CursorServer.ResetCursor(sender);
                return GH_ObjectResponse.Release;
            }
            if (_PauseControlBounds.Contains(e.CanvasLocation))
            {
                _PauseMouseOver = true;
                Owner.OnDisplayExpired(false);
                sender.Cursor = Cursors.Hand;
                return GH_ObjectResponse.Handled;
            }
            if (_PauseMouseOver)
            {
                _PauseMouseOver = false;
                Owner.OnDisplayExpired(false);
                Instances.CursorServer.ResetCursor(sender);
                return GH_ObjectResponse.Release;
            }
            if (_StepControlBounds.Contains(e.CanvasLocation))
            {
                _StepMouseOver = true;
                Owner.OnDisplayExpired(false);
                sender.Cursor = Cursors.Hand;
                return GH_ObjectResponse.Handled;
            }
            if (_StepMouseOver)
            {
                _StepMouseOver = false;
                Owner.OnDisplayExpired(false);
                Instances.CursorServer.ResetCursor(sender);
                return GH_ObjectResponse.Release;
            }

            return base.RespondToMouseMove(sender, e);
        }

        /// <summary>
        /// Builds a closed path from quarter arcs clockwise from the top-left corner. A radius of 0
        /// gives a plain rectangle. With overlay set, the height is cut to one diameter and only
        /// the top corners are rounded, closed by a straight bottom edge, which yields the thin
        /// highlight strip drawn in Render.
        /// </summary>
        private static GraphicsPath RoundedRect(RectangleF bounds, int radius, bool overlay = false)
        {
            // A copy of bounds, so the overlay height change touches only this local rectangle.
            RectangleF baseRect = new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height);

            int diameter = radius * 2;
            Size sizeCorner = new Size(diameter, diameter);
            // The corner rectangle is sized from the diameter alone and moved between corners, so
            // cutting the height later does not change the arc size.
            RectangleF arc = new RectangleF(baseRect.Location, sizeCorner);

            GraphicsPath path = new GraphicsPath();

            if (overlay) baseRect.Height = diameter;//make it flat

            if (radius == 0) //return rectangle
            {
                path.AddRectangle(baseRect);
                return path;
            }

            path.AddArc(arc, 180, 90);
            // From here on the arc rectangle is moved to the top-right corner, then the
            // bottom-right and bottom-left corners in turn.
            arc.X = baseRect.Right - diameter;
            path.AddArc(arc, 270, 90);

            if (!overlay)
            {
                arc.Y = baseRect.Bottom - diameter;
                path.AddArc(arc, 0, 90);
                arc.X = baseRect.Left;
                path.AddArc(arc, 90, 90);
            }
            else
            {
                //close the rest of the path so we have 1 pixel of straight edge
                path.AddLine(new PointF(baseRect.X + baseRect.Width, baseRect.Y + baseRect.Height), new PointF(baseRect.X, baseRect.Y + baseRect.Height));
            }

            // Closing joins the last segment back to the starting arc, so fills and outlines have
            // no open side.
            path.CloseFigure();
            return path;
        }
    }
    #endregion

    #region ButtonStyles

    /// <summary>
    /// One palette built from the dark grey Primary (40,40,40) by blending it toward white or
    /// black. Its static brushes live for the whole process.
    /// </summary>
    internal class ButtonColours
    {

        internal static readonly Color Primary = Color.FromArgb(40, 40, 40);
        /// <summary>
        /// 0.32*255 + 0.68*40 = 108.8, truncated to 108, so this is (108,108,108), also the fill of
        /// a pressed button.
        /// </summary>
        internal static readonly Color Primary_light = WhiteOverlay(Primary, 0.32);
        /// <summary>
        /// Blending with black keeps 0.68 of each channel: 0.68*40 = 27.2, truncated to 27, giving
        /// (27,27,27) for resting borders.
        /// </summary>
        internal static readonly Color Primary_dark = Overlay(Primary, Color.Black, 0.32);


        // Made once and shared by every render
        internal static readonly Brush ButtonColor = new SolidBrush(Primary);
        internal static readonly Brush ClickedButtonColor = new SolidBrush(Primary_light);
        internal static Color BorderColour => Primary_dark;
        internal static Color ClickedBorderColour => Primary;

        internal static Color SpacerColour => Color.DarkGray;
        internal static Brush AnnotationTextDark => Brushes.Black;
        internal static Brush AnnotationTextBright => Brushes.White;


        internal static readonly Brush ClickedButtonColour = new SolidBrush(Primary_light);

        /// <summary>
        /// Only 4% toward black: 0.96*40 = 38.4, truncated to 38, so a hovered button is barely
        /// darker than a resting one.
        /// </summary>
        internal static readonly Brush HoverButtonColour = new SolidBrush(Overlay(Primary, Color.Black, 0.04));

        /// <summary>
        /// 0.86*255 + 0.14*40 = 224.9, truncated to 224, so hovered borders are a near-white
        /// (224,224,224).
        /// </summary>
        internal static Color HoverBorderColour => ButtonColours.WhiteOverlay(ButtonColours.Primary, 0.86);


        /// <summary>
        /// The same linear blend as Overlay with white fixed as the overlay colour. A ratio of 0
        /// returns the original RGB and 1 returns white.
        /// </summary>
        internal static Color WhiteOverlay(Color original, double ratio)
        {
            Color baseColour = Color.White;
            return Color.FromArgb(
                255,
                (int)(ratio * baseColour.R + (1 - ratio) * original.R),
                (int)(ratio * baseColour.G + (1 - ratio) * original.G),
                (int)(ratio * baseColour.B + (1 - ratio) * original.B)
            );
        }

        /// <summary>
        /// Each channel is ratio*overlay + (1-ratio)*original, cut toward zero by the int cast,
        /// with alpha forced to 255 whatever the inputs' alpha. Ratios outside 0..1 can give
        /// channels outside 0..255, which Color.FromArgb rejects with an ArgumentException.
        /// </summary>
        internal static Color Overlay(Color original, Color overlay, double ratio)
        {
            return Color.FromArgb(
                255,
                (int)(ratio * overlay.R + (1 - ratio) * original.R),
                (int)(ratio * overlay.G + (1 - ratio) * original.G),
                (int)(ratio * overlay.B + (1 - ratio) * original.B)
            );
        }
    }
    #endregion
}

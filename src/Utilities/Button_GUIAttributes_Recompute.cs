using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System.Windows.Forms;
using Rhino.Geometry;

namespace HIVE.Utilities
{
    /// <summary>
    /// Represents the GUI attributes for a button that triggers a recompute in a Grasshopper component.
    /// </summary>
    public class Button_GUIAttributes_Recompute : GH_ComponentAttributes
    {
        private GH_Component _Owner;
        private List<string> _ButtonText = new List<string>();
        private List<RectangleF> _ButtonBounds = new List<RectangleF>();
        private List<System.Action> _ButtonAction = new List<System.Action>();
        private List<bool> _MouseDown = new List<bool>();
        private List<bool> _MouseOver = new List<bool>();

        /// <summary>
        /// Initializes a new instance of the Button_GUIAttributes_Recompute class.
        /// </summary>
        /// <param name="owner">The component that owns this attribute.</param>
        /// <param name="buttonText">The list of texts to be displayed on the buttons.</param>
        /// <param name="clickHandle">The list of actions to be performed when the buttons are clicked.</param>
        public Button_GUIAttributes_Recompute(GH_Component owner, List<string> buttonText, List<System.Action> clickHandle) : base(owner)
        {
            // The caller's lists are stored as given, not copied. The three lists are matched by
            // index, so clickHandle needs an entry for every text.
            _ButtonText = buttonText;
            _ButtonAction = clickHandle;
            // One pressed and one hover flag per button, all clear at first. They are sized only
            // here, so texts added to the list later have no flags.
            for (int i = 0; i < buttonText.Count; i += 1)
            {
                _MouseDown.Add(false);
                _MouseOver.Add(false);
            }
            _Owner = owner;
        }

        /// <summary>
        /// Performs the layout for the button GUI attributes.
        /// </summary>
        protected override void Layout()
        {
            // Runs first so that Bounds holds the component body before the buttons are added
            // under it.
            base.Layout();

            int buffer = 2;
            int buttonHeight = 20;  // Height of each button

            // Each button is placed under the current Bottom, which the previous pass grew, so the
            // buttons stack. With buffer 2 and height 20, each button sits 4 below the one before
            // and is inset 4 on both sides.
            for (int i = 0; i < _ButtonText.Count; i++)
            {
                // Define the bounds for each button
                RectangleF buttonBounds = new RectangleF(this.Bounds.X + 2 * buffer, this.Bounds.Bottom + 2 * buffer, this.Bounds.Width - 4 * buffer, buttonHeight);

                // Store each button's bounds in a list for future reference
                if (_ButtonBounds.Count == i)
                {
                    // The first layout adds the entry and later layouts overwrite it. Entries
                    // beyond the current count stay in the list but are never read, because every
                    // loop stops at _ButtonText.Count.
                    _ButtonBounds.Add(buttonBounds);
                }
                else
                {
                    _ButtonBounds[i] = buttonBounds;
                }

                int multiplier;

                // The last button adds 28 instead of 24, which leaves a margin of 4 below it, the
                // same as the gaps between buttons. Two buttons grow the component by 24 + 28 =
                // 52.
                if (i == _ButtonText.Count - 1)
                {
                    multiplier = 4;
                }
                else
                {
                    multiplier = 2;
                }
                // Update the overall component bounds to include the button
                this.Bounds = new RectangleF(this.Bounds.X, this.Bounds.Y, this.Bounds.Width, this.Bounds.Height + buttonHeight + multiplier * buffer);
            }
        }

        /// <summary>
        /// Renders the GUI attributes of the button on the canvas.
        /// </summary>
        /// <param name="canvas">The GH_Canvas object representing the canvas.</param>
        /// <param name="graphics">The Graphics object used for drawing.</param>
        /// <param name="channel">The GH_CanvasChannel representing the rendering channel.</param>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // Defining the fonts and colors for the buttons

            Font buttonNonBoldFont = GH_FontServer.StandardBold;
            Font buttonFont = GH_FontServer.StandardBold;

            Brush buttonColor = ButtonColours.ButtonColor;
            Brush hoverButtonColor = ButtonColours.HoverButtonColour;
            Brush clickedButtonColor = ButtonColours.ClickedButtonColour;

            Color borderColor = ButtonColours.BorderColour;
            Color hoverBorderColor = ButtonColours.HoverBorderColour;
            Color clickedBorderColor = ButtonColours.ClickedBorderColour;

            // Adjust font size based on Rhino's scaling
            buttonNonBoldFont = new Font(buttonNonBoldFont.FontFamily, buttonNonBoldFont.Size / GH_GraphicsUtil.UiScale, FontStyle.Regular);
            buttonFont = new Font(buttonFont.FontFamily, buttonFont.Size / GH_GraphicsUtil.UiScale, FontStyle.Bold);

            // Perform rendering only if the channel is set to actual rendering
            if (channel == GH_CanvasChannel.Objects)
            {

                // Iterate through each button and draw its text and bounds
                for (int i = 0; i < _ButtonText.Count; i++)
                {
                    using GraphicsPath borderPath = RoundedRect(_ButtonBounds[i], 3);

                    // A pressed button overrides hover for both fill and border, and its border is
                    // also drawn thicker.
                    Brush colorBackground = _MouseOver[i] ? hoverButtonColor : buttonColor;
                    graphics.FillPath(_MouseDown[i] ? clickedButtonColor : colorBackground, borderPath);

                    Color colorBorder = _MouseOver[i] ? hoverBorderColor : borderColor;
                    using Pen borderPen = new Pen(_MouseDown[i] ? clickedBorderColor : colorBorder)
                    {
                        Width = _MouseDown[i] ? 0.8f : 0.5f
                    };
                    graphics.DrawPath(borderPen, borderPath);

                    using GraphicsPath highlightPath = RoundedRect(_ButtonBounds[i], 1, true);
                    using SolidBrush highlightBrush = new SolidBrush(Color.FromArgb(
                            _MouseDown[i] ? 0 : (_MouseOver[i] ? 40 : 60),
                            255, 255, 255));
                    // A white band over the top 2 units of the button (radius 1 gives a diameter
                    // of 2). Its alpha is 60 when idle, 40 on hover and 0 when pressed.
                    graphics.FillPath(
                        highlightBrush,
                        highlightPath
                    );

                    var buttonName = _ButtonText[i];

                    // The label uses the regular-weight font, centred in the button bounds.
                    graphics.DrawString(buttonName, buttonNonBoldFont, ButtonColours.AnnotationTextBright, _ButtonBounds[i], GH_TextRenderingConstants.CenterCenter);
                }
            }
            // The scaled fonts are created on every call, whatever the channel, so they are
            // disposed here every time.
            buttonNonBoldFont.Dispose();
            buttonFont.Dispose();
        }

        /// <summary>
        /// Override for responding to left mouse button down.
        /// </summary>
        /// <param name="sender">The GH_Canvas object representing the canvas.</param>
        /// <param name="e">The GH_CanvasMouseEvent containing the mouse event data.</param>
        /// <returns>The response of the object.</returns>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                for (int i = 0; i < _ButtonText.Count; i++)
                {
                    if (_ButtonBounds[i].Contains(e.CanvasLocation))
                    {
                        // Only the first button that contains the point is pressed.
                        _MouseDown[i] = true;
                        Owner.OnDisplayExpired(false);
                        return GH_ObjectResponse.Capture; // Capture mouse events to ensure smooth interaction
                    }
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Override for handling mouse up events.
        /// </summary>
        /// <param name="sender">The GH_Canvas object representing the canvas.</param>
        /// <param name="e">The GH_CanvasMouseEvent containing the mouse event data.</param>
        /// <returns>The response of the object.</returns>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                for (int i = 0; i < _ButtonText.Count; i++)
                {
                    if (_ButtonBounds[i].Contains(e.CanvasLocation))
                    {
                        // The action runs only when the mouse is released over the same button it
                        // pressed.
                        if (_MouseDown[i])
                        {
                            // The flags are cleared and the display expired before the action
                            // runs, so the button does not stay pressed if the action throws.
                            // Hover shows again only after the next mouse move.
                            _MouseDown[i] = false;
                            _MouseOver[i] = false;
                            Owner.OnDisplayExpired(false);
                            _ButtonAction[i].Invoke();
                            return GH_ObjectResponse.Release;
                        }
                    }
                }
                if (_MouseDown.Contains(true)) // released away from the pressed button: the press ends without a click
                {
                    // ConvertAll builds a new list of the same length, so the indices still match
                    // the buttons.
                    _MouseDown = _MouseDown.ConvertAll(down => false);
                    Owner.OnDisplayExpired(false);
                    return GH_ObjectResponse.Release;
                }
            }
            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// Override for handling mouse move events over the button.
        /// </summary>
        /// <param name="sender">The GH_Canvas object representing the canvas.</param>
        /// <param name="e">The GH_CanvasMouseEvent containing the mouse event data.</param>
        /// <returns>The response of the object.</returns>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Each move handles one button only. Leaving a hovered button releases the mouse and
            // returns before later buttons are checked, so moving straight onto another button
            // lights it only on the next move.
            for (int i = 0; i < _ButtonText.Count; i++)
            {
                if (_ButtonBounds[i].Contains(e.CanvasLocation))
                {
                    _MouseOver[i] = true;
                    // The display is expired on every move inside a button, not only on entering
                    // it.
                    Owner.OnDisplayExpired(false); 
                    sender.Cursor = Cursors.Hand;
                    return GH_ObjectResponse.Capture;  
                    
                }
                else if (_MouseOver[i])
                {
                    _MouseOver[i] = false;
                    Owner.OnDisplayExpired(false);
                    Grasshopper.Instances.CursorServer.ResetCursor(sender);
                    return GH_ObjectResponse.Release;
                }
            }
            return base.RespondToMouseMove(sender, e);
        }

        // Helper function to create rounded rectangle GraphicsPath
        public static GraphicsPath RoundedRect(RectangleF bounds, int radius, bool overlay = false)
        {
            // Create new RectangleF struct
            RectangleF buttonArea = new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height);

            // Each corner arc sits in a square with sides of 2 × radius, so radius 3 gives 6 by 6.
            // The caller owns and disposes the returned path.
            int diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            RectangleF pixelArc = new RectangleF(buttonArea.Location, size);
            GraphicsPath path = new GraphicsPath();

            // In overlay mode the shape is cut to a strip one diameter high along the top edge.
            if (overlay) buttonArea.Height = diameter;

            // Radius 0 gives a plain rectangle, since the arcs would have no size.
            if (radius == 0)
            {
                path.AddRectangle(buttonArea);
                return path;
            }

            // The arcs run clockwise from the top-left corner so they join into one outline.
            path.AddArc(pixelArc, 180, 90);

            pixelArc.X = buttonArea.Right - diameter;
            path.AddArc(pixelArc, 270, 90);

            if (!overlay)
            {
                pixelArc.Y = buttonArea.Bottom - diameter;
                path.AddArc(pixelArc, 0, 90);

                pixelArc.X = buttonArea.Left;
                path.AddArc(pixelArc, 90, 90);
            }
            else
            {
                // The overlay strip keeps its rounded top corners and closes with a straight
                // bottom edge drawn from right to left.
                path.AddLine(new PointF(buttonArea.X + buttonArea.Width, buttonArea.Y + buttonArea.Height), new PointF(buttonArea.X, buttonArea.Y + buttonArea.Height));
            }

            path.CloseFigure();

            return path;
        }
    }
}

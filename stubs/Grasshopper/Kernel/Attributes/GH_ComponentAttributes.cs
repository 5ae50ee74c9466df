// Stand-in for Grasshopper (Grasshopper.Kernel.Attributes): the canvas face of a component. There is no
// window: the host lays the attributes out from their pivot, renders them onto any System.Drawing Graphics
// and sends them mouse events at canvas points.
// Simplification: the component body is a fixed-width box, one row per parameter on its longer side.

using System;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel.Attributes
{
    public class GH_ComponentAttributes : IGH_Attributes
    {
        private const float _BodyWidth = 120;
        private const float _RowHeight = 20;

        public GH_ComponentAttributes(GH_Component owner)
        {
            Owner = owner;
        }

        public GH_Component Owner { get; }
        public IGH_DocumentObject DocObject => Owner;

        // Component attributes have no parent: they are their own top level.
        public IGH_Attributes GetTopLevel => this;

        public PointF Pivot { get; set; }
        public RectangleF Bounds { get; set; }

        public void PerformLayout() => Layout();

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel) => Render(canvas, canvas.Graphics, channel);

        protected virtual void Layout()
        {
            int rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            Bounds = new RectangleF(Pivot.X, Pivot.Y, _BodyWidth, rows * _RowHeight);
        }

        // Wires: a line into each input from its source's output (faint thin and grey, hidden not at all).
        // Objects: the body, coloured by the most severe runtime message, its nickname, and its Message below it.
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
            {
                for (int i = 0; i < Owner.Params.Input.Count; i++)
                {
                    IGH_Param input = Owner.Params.Input[i];
                    if (input.WireDisplay == GH_ParamWireDisplay.hidden)
                    {
                        continue;
                    }
                    using (Pen pen = input.WireDisplay == GH_ParamWireDisplay.faint ? new Pen(Color.FromArgb(80, Color.Black), 1) : new Pen(Color.Black, 2))
                    {
                        foreach (IGH_Param source in input.Sources)
                        {
                            GH_Component upstream = ((GH_Param)source).Owner;
                            if (upstream?.Attributes is GH_ComponentAttributes sourceAttributes)
                            {
                                PointF start = new PointF(sourceAttributes.Bounds.Right, sourceAttributes.Pivot.Y + (upstream.Params.Output.IndexOf(source) + 0.5f) * _RowHeight);
                                PointF end = new PointF(Bounds.Left, Pivot.Y + (i + 0.5f) * _RowHeight);
                                graphics.DrawLine(pen, start, end);
                            }
                        }
                    }
                }
                return;
            }

            GH_RuntimeMessageLevel level = Owner.RuntimeMessageLevel;
            Color fill = level == GH_RuntimeMessageLevel.Error ? Color.FromArgb(200, 40, 40)
                : level == GH_RuntimeMessageLevel.Warning ? Color.FromArgb(240, 150, 30)
                : Color.FromArgb(200, 200, 200);
            using (SolidBrush brush = new SolidBrush(fill))
            {
                graphics.FillRectangle(brush, Bounds);
            }
            graphics.DrawRectangle(Pens.Black, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            graphics.DrawString(Owner.NickName, GH_FontServer.StandardBold, Brushes.Black, new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, _RowHeight), GH_TextRenderingConstants.CenterCenter);
            if (!string.IsNullOrEmpty(Owner.Message))
            {
                graphics.DrawString(Owner.Message, GH_FontServer.StandardBold, Brushes.Black, new RectangleF(Bounds.X, Bounds.Bottom, Bounds.Width, _RowHeight), GH_TextRenderingConstants.CenterCenter);
            }
        }

        // The body itself takes no part in mouse events: it leaves them to the canvas.
        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }

    // The attributes of a component's parameter: its top level is its component's attributes.
    internal class GH_LinkedParamAttributes : IGH_Attributes
    {
        private readonly GH_Param _Owner;

        internal GH_LinkedParamAttributes(GH_Param owner)
        {
            _Owner = owner;
        }

        public IGH_DocumentObject DocObject => _Owner;
        public IGH_Attributes GetTopLevel => _Owner.Owner?.Attributes?.GetTopLevel ?? this;
    }
}

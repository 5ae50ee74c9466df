// Stand-in for Eto.Forms.Drawable (Eto): a custom-drawn control. Invalidate paints it at once: it raises Paint
// (through OnPaint) with a Graphics that accepts the drawing calls and draws nothing, as there is no screen.

using System;
using Eto.Drawing;

namespace Eto.Forms
{
    public class Drawable : Control
    {
        public event EventHandler<PaintEventArgs> Paint;

        protected virtual void OnPaint(PaintEventArgs e) => Paint?.Invoke(this, e);

        public void Invalidate()
        {
            OnPaint(new PaintEventArgs(new Graphics()));
        }
    }

    public class PaintEventArgs : EventArgs
    {
        public PaintEventArgs(Graphics graphics)
        {
            Graphics = graphics;
        }

        public Graphics Graphics { get; }
    }
}

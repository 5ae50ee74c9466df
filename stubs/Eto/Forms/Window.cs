// Stand-in for Eto.Forms.Window (Eto): the base of forms and dialogs. Nothing is shown on a screen; a window
// keeps its settings, and Close hides it, takes it off the application's windows and raises Closed.

using System;
using Eto.Drawing;

namespace Eto.Forms
{
    public class Window : Control
    {
        public Window()
        {
            Visible = false;
        }

        public string Title { get; set; }
        public Control Content { get; set; }
        public Padding Padding { get; set; }
        public Point Location { get; set; }
        public bool Resizable { get; set; } = true;
        public bool MovableByWindowBackground { get; set; }
        public WindowStyle WindowStyle { get; set; }
        public bool Topmost { get; set; }
        public bool ShowInTaskbar { get; set; } = true;

        public Size Size
        {
            get => new Size(Width, Height);
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        public event EventHandler<EventArgs> Closed;

        public void Close()
        {
            Visible = false;
            Application.Instance._Windows.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum WindowStyle
    {
        Default,
        None
    }
}

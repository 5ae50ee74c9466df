// Stand-in for Eto.Forms.Control (Eto, the UI toolkit Rhino ships): a plain object that keeps what is set on it.
// Nothing is shown on a screen; a host or test delivers mouse and key input with the Perform* methods,
// which raise the control's events as a click or key press on a real screen would. A disabled control takes no input.

using System;
using Eto.Drawing;

namespace Eto.Forms
{
    public class Control
    {
        // -1: the size is not set (the control takes its preferred size)
        public int Width { get; set; } = -1;
        public int Height { get; set; } = -1;
        public bool Visible { get; set; } = true;
        public virtual bool Enabled { get; set; } = true;
        public string ID { get; set; }
        public string ToolTip { get; set; }
        public Color BackgroundColor { get; set; } = Colors.Transparent;

        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<EventArgs> MouseDown;
        public event EventHandler<EventArgs> MouseUp;
        public event EventHandler<EventArgs> MouseEnter;
        public event EventHandler<EventArgs> MouseLeave;

        protected virtual void OnKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        protected virtual void OnMouseDown(EventArgs e) => MouseDown?.Invoke(this, e);
        protected virtual void OnMouseUp(EventArgs e) => MouseUp?.Invoke(this, e);
        protected virtual void OnMouseEnter(EventArgs e) => MouseEnter?.Invoke(this, e);
        protected virtual void OnMouseLeave(EventArgs e) => MouseLeave?.Invoke(this, e);

        #region Host input

        public void PerformKeyDown(Keys key)
        {
            if (Enabled)
                OnKeyDown(new KeyEventArgs(key));
        }

        public void PerformMouseDown()
        {
            if (Enabled)
                OnMouseDown(EventArgs.Empty);
        }

        public void PerformMouseUp()
        {
            if (Enabled)
                OnMouseUp(EventArgs.Empty);
        }

        public void PerformMouseEnter()
        {
            if (Enabled)
                OnMouseEnter(EventArgs.Empty);
        }

        public void PerformMouseLeave()
        {
            if (Enabled)
                OnMouseLeave(EventArgs.Empty);
        }

        // A click: the button goes down and up again on the control.
        public void PerformClick()
        {
            PerformMouseDown();
            PerformMouseUp();
        }

        #endregion

        // An image placed in a layout is shown by an ImageView.
        public static implicit operator Control(Image image) => new ImageView { Image = image };
    }

    public enum Keys
    {
        None,
        Escape
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys key)
        {
            Key = key;
        }

        public Keys Key { get; }

        public bool IsKeyDown(Keys key) => Key == key;
    }
}

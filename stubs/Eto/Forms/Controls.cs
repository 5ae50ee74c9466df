// Stand-in for the Eto.Forms common controls (Eto): Label, LinkButton, RichTextArea, ColorPicker,
// NumericStepper and ImageView. They keep what is set on them; setting a picker's or stepper's Value
// raises ValueChanged when the value changes, and a click delivered by the host raises a LinkButton's Click.

using System;
using Eto.Drawing;

namespace Eto.Forms
{
    public enum TextAlignment
    {
        Left
    }

    public class Label : Control
    {
        public string Text { get; set; }
        public Font Font { get; set; }
        public Color TextColor { get; set; }
        public TextAlignment TextAlignment { get; set; }

        // The size the text needs in its font (see Font.MeasureString); with a set Width the text wraps to it.
        public SizeF GetPreferredSize()
        {
            SizeF textSize = Font.MeasureString(Text);
            if (Width <= 0)
                return textSize;

            int lineCount = 0;
            foreach (string line in (Text ?? string.Empty).Split('\n'))
                lineCount += Math.Max(1, (int)Math.Ceiling(Font.MeasureString(line).Width / Width));
            return new SizeF(Width, lineCount * Font.LineHeight);
        }
    }

    public class LinkButton : Control
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public Font Font { get; set; }

        public event EventHandler<EventArgs> Click;

        protected override void OnMouseUp(EventArgs e)
        {
            base.OnMouseUp(e);
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RichTextArea : Control
    {
        public string Text { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public Color TextColor { get; set; }
        public Font Font { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class ColorPicker : Control
    {
        private Color _Value;

        public Color Value
        {
            get => _Value;
            set
            {
                if (_Value.Equals(value))
                    return;
                _Value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> ValueChanged;
    }

    public class NumericStepper : Control
    {
        private double _Value;

        public double Value
        {
            get => _Value;
            set
            {
                if (_Value == value)
                    return;
                _Value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> ValueChanged;
    }

    public class ImageView : Control
    {
        public Image Image { get; set; }
    }
}

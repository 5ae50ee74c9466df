using System;
using Eto.Drawing;
using Eto.Forms;

namespace HIVE.UIUX
{
    /// <summary>
    /// A custom-drawn on/off switch: a rounded track with a round knob on the left (off) or the right (on).
    /// A click (a mouse up that follows a mouse down on it) flips _ToggleState and raises IsToggled; a disabled toggle takes no clicks.
    /// </summary>
    public class CustomToggle : Drawable
    {
        #region Fields

        internal bool _ToggleState;

        private readonly float _CornerRadius;
        private bool _MouseDown = false;

        #endregion

        public event EventHandler<EventArgs> IsToggled;

        public CustomToggle(int width, int height, float cornerRadius, bool initialState)
        {
            Width = width;
            Height = height;
            _CornerRadius = cornerRadius;
            _ToggleState = initialState;
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                _MouseDown = false;
                Invalidate();
            }
        }

        #region Mouse Events

        protected override void OnMouseDown(EventArgs e)
        {
            base.OnMouseDown(e);
            _MouseDown = true;
        }

        protected override void OnMouseUp(EventArgs e)
        {
            base.OnMouseUp(e);
            if (!_MouseDown) return;

            _MouseDown = false;
            _ToggleState = !_ToggleState;
            Invalidate();
            IsToggled?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _MouseDown = false;
        }

        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Track: the HIVE colour when on, grey when off, lighter when disabled
            Color trackColor = _ToggleState ? GraphicStandards._HIVEColors[1] : GraphicStandards._EtoTextColorGrey;
            if (!Enabled)
                trackColor = Color.FromArgb(trackColor.Rb, trackColor.Gb, trackColor.Bb, 96);
            e.Graphics.FillPath(trackColor, CustomControls.RoundedRectangle(Width, Height, 0, _CornerRadius, _CornerRadius, _CornerRadius, _CornerRadius));

            // Knob: a circle inside the track, at the right end when on
            float margin = 2;
            float knobSize = Height - 2 * margin;
            float knobX = _ToggleState ? Width - margin - knobSize : margin;
            var knobBounds = new RectangleF(knobX, margin, knobSize, knobSize);
            e.Graphics.FillPath(GraphicStandards._TextColorLight, GraphicsPath.GetRoundRect(knobBounds, knobSize / 2, knobSize / 2, knobSize / 2, knobSize / 2));
        }
    }
}

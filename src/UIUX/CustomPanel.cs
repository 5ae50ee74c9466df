using Eto.Drawing;
using Eto.Forms;

namespace HIVE.UIUX
{
    /// <summary>
    /// A custom-drawn background panel with rounded corners (each corner may have its own radius) and a thin border.
    /// </summary>
    public class CustomPanel : Drawable
    {
        #region Fields

        internal float _NWCornerRadius;
        internal float _NECornerRadius;
        internal float _SECornerRadius;
        internal float _SWCornerRadius;
        internal float _BorderThickness = 1f;
        internal Color _BackgroundColor = Colors.White;

        private readonly Color _BorderColor = Color.FromArgb(220, 220, 220);

        #endregion

        public CustomPanel(int width, int height, float cornerRadius)
        {
            Width = width;
            Height = height;
            _NWCornerRadius = cornerRadius;
            _NECornerRadius = cornerRadius;
            _SECornerRadius = cornerRadius;
            _SWCornerRadius = cornerRadius;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The border is the outer shape, the background fills it inside the border
            if (_BorderThickness > 0)
            {
                e.Graphics.FillPath(_BorderColor, CustomControls.RoundedRectangle(Width, Height, 0,
                    _NWCornerRadius, _NECornerRadius, _SECornerRadius, _SWCornerRadius));
            }
            e.Graphics.FillPath(_BackgroundColor, CustomControls.RoundedRectangle(Width, Height, _BorderThickness,
                _NWCornerRadius, _NECornerRadius, _SECornerRadius, _SWCornerRadius));
        }
    }
}

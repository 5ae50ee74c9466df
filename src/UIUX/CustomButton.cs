using System;
using Eto.Drawing;
using Eto.Forms;

namespace HIVE.UIUX
{
    /// <summary>
    /// A custom-drawn rounded button showing either a text or an icon. It shows its hover icon (or a lighter colour) while the mouse
    /// is over it and its clicked icon (or a darker colour) while it is pressed or selected, and raises Click on a mouse up that
    /// follows a mouse down on it.
    /// </summary>
    public class CustomButton : Drawable
    {
        #region Fields

        internal bool _Selected = false;
        internal Color _BackgroundColor = GraphicStandards._HIVEColors[0];
        internal Color _BorderColor = Colors.Transparent;
        internal Font _Font = GraphicStandards._StandardFont;
        internal Color _TextColor = GraphicStandards._TextColorLight;

        private readonly string _Text;
        private readonly Bitmap _Icon;
        private readonly Bitmap _ClickedIcon;
        private readonly Bitmap _HoverIcon;
        private readonly float _CornerRadius;

        private bool _MouseOver = false;
        private bool _MouseDown = false;

        #endregion

        public event EventHandler<EventArgs> Click;

        #region Constructors

        public CustomButton(int width, int height, string text, float cornerRadius)
        {
            Width = width;
            Height = height;
            _Text = text;
            _CornerRadius = cornerRadius;
        }

        public CustomButton(int width, int height, Bitmap icon, Bitmap clickedIcon, Bitmap hoverIcon, float cornerRadius)
        {
            Width = width;
            Height = height;
            _Icon = icon;
            _ClickedIcon = clickedIcon;
            _HoverIcon = hoverIcon;
            _CornerRadius = cornerRadius;
        }

        #endregion

        #region Mouse Events

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _MouseOver = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _MouseOver = false;
            _MouseDown = false;
            Invalidate();
        }

        protected override void OnMouseDown(EventArgs e)
        {
            base.OnMouseDown(e);
            _MouseDown = true;
            Invalidate();
        }

        protected override void OnMouseUp(EventArgs e)
        {
            base.OnMouseUp(e);
            if (!_MouseDown) return;

            _MouseDown = false;
            Click?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        #endregion

        #region Painting

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            bool clicked = _MouseDown || _Selected;

            // Background, with the border around it while the button is hovered or clicked
            Color background = clicked ? Shade(_BackgroundColor, 0.8f) : _MouseOver ? Shade(_BackgroundColor, 1.2f) : _BackgroundColor;
            float borderThickness = 0;
            if (clicked || _MouseOver)
            {
                borderThickness = 1;
                e.Graphics.FillPath(_BorderColor, CustomControls.RoundedRectangle(Width, Height, 0, _CornerRadius, _CornerRadius, _CornerRadius, _CornerRadius));
            }
            e.Graphics.FillPath(background, CustomControls.RoundedRectangle(Width, Height, borderThickness, _CornerRadius, _CornerRadius, _CornerRadius, _CornerRadius));

            // Icon or text, centred
            if (_Icon != null)
            {
                Bitmap icon = clicked ? _ClickedIcon : _MouseOver ? _HoverIcon : _Icon;
                e.Graphics.DrawImage(icon, (Width - icon.Width) / 2f, (Height - icon.Height) / 2f);
            }
            else
            {
                SizeF textSize = _Font.MeasureString(_Text);
                e.Graphics.DrawText(_Font, _TextColor, (Width - textSize.Width) / 2, (Height - textSize.Height) / 2, _Text);
            }
        }

        // The colour with its red, green and blue scaled by the factor (lighter above 1, darker below)
        private static Color Shade(Color color, float factor)
        {
            return Color.FromArgb(
                Math.Min(255, (int)(color.Rb * factor)),
                Math.Min(255, (int)(color.Gb * factor)),
                Math.Min(255, (int)(color.Bb * factor)),
                color.Ab);
        }

        #endregion
    }
}

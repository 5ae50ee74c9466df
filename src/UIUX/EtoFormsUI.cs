using Eto.Drawing;
using Eto.Forms;

namespace HIVE.UIUX
{
    /// <summary>
    /// Creates the Eto forms, labels, pickers and layouts of the H.I.V.E. settings dialogs in the H.I.V.E. graphic standards.
    /// One instance belongs to one component, so that the component opens only one settings form at a time.
    /// </summary>
    public class EtoFormsUI
    {
        // True while a settings form of this component is open
        internal bool _FormOpen = false;

        #region Forms

        public Form CreateEtoForm(string title, int width, int height)
        {
            var form = new Form
            {
                Title = title,
                Size = new Size(width, height),
                Resizable = false
            };

            // Closing the form allows the settings to be opened again
            form.Closed += (sender, e) => _FormOpen = false;

            return form;
        }

        #endregion

        #region Controls

        public Label CreateEtoLabel(string text, Font font = null, Color? textColor = null, TextAlignment textAlignment = TextAlignment.Left)
        {
            return new Label
            {
                Text = text,
                Font = font ?? GraphicStandards._StandardFont,
                TextColor = textColor ?? GraphicStandards._TextColorDark,
                TextAlignment = textAlignment
            };
        }

        public ColorPicker CreateEtoColorPicker(System.Drawing.Color color)
        {
            return new ColorPicker
            {
                Value = Color.FromArgb(color.R, color.G, color.B, color.A)
            };
        }

        public NumericStepper CreateEtoNumericStepper(float value)
        {
            return new NumericStepper
            {
                Value = value
            };
        }

        #endregion

        #region Layouts

        public GroupBox CreateGroupBox(string title, TableLayout content)
        {
            return new GroupBox
            {
                Text = title,
                Content = content
            };
        }

        // A settings row: the label above its note on the left, the toggle on the right
        public TableRow CreateControlLayout(Label label, Label note, CustomToggle toggle)
        {
            var textLayout = new TableLayout
            {
                Spacing = new Size(0, 5),
                Rows =
                {
                    new TableRow(label),
                    new TableRow(note)
                }
            };

            return new TableRow(new TableCell(textLayout) { ScaleWidth = true }, toggle);
        }

        // A page header: the title above its description, as wide as the page
        public TableLayout CreateHeaderLayout(Label header, Label description, int width)
        {
            return new TableLayout
            {
                Width = width,
                Spacing = new Size(0, 10),
                Rows =
                {
                    new TableRow(header),
                    new TableRow(description)
                }
            };
        }

        #endregion
    }
}

// Stand-in for the Eto.Forms layouts (Eto): TableLayout, TableRow, TableCell, PixelLayout and GroupBox.
// Nothing is laid out on a screen; each container keeps its children, so a host can walk a window's content:
// TableLayout.Rows -> TableRow.Cells -> TableCell.Control, PixelLayout.Controls, GroupBox.Content.

using System.Collections.Generic;
using System.Collections.ObjectModel;
using Eto.Drawing;

namespace Eto.Forms
{
    public class TableLayout : Control
    {
        public Padding Padding { get; set; }
        public Size Spacing { get; set; }
        public Collection<TableRow> Rows { get; } = new Collection<TableRow>();
    }

    public class TableRow
    {
        public TableRow(params TableCell[] cells)
        {
            foreach (TableCell cell in cells)
                Cells.Add(cell);
        }

        public Collection<TableCell> Cells { get; } = new Collection<TableCell>();
        public bool ScaleHeight { get; set; }
    }

    public class TableCell
    {
        public TableCell(Control control = null)
        {
            Control = control;
        }

        public Control Control { get; set; }
        public bool ScaleWidth { get; set; }

        public static implicit operator TableCell(Control control) => new TableCell(control);
    }

    public class PixelLayout : Control
    {
        private readonly List<Control> _Controls = new List<Control>();
        private readonly Dictionary<Control, Point> _Locations = new Dictionary<Control, Point>();

        public IEnumerable<Control> Controls => _Controls.AsReadOnly();

        public void Add(Control control, int x, int y)
        {
            Add(control, new Point(x, y));
        }

        public void Add(Control control, Point location)
        {
            if (!_Locations.ContainsKey(control))
                _Controls.Add(control);
            _Locations[control] = location;
        }

        public Point GetLocation(Control control) => _Locations[control];
    }

    public class GroupBox : Control
    {
        public string Text { get; set; }
        public Control Content { get; set; }
    }
}

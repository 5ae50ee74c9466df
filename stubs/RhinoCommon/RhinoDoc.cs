// Stand-in for RhinoCommon (namespace Rhino): the active document, its units, tolerance and views, and the
// command line. There is no renderer: a view's frame is a blank bitmap in the viewport's background colour.

using System;
using System.Collections.Generic;
using System.Drawing;

namespace Rhino
{
    public enum UnitSystem
    {
        Millimeters = 2,
        Meters = 4,
        Inches = 8,
        Feet = 9
    }

    public class RhinoDoc
    {
        private readonly ViewTable _Views = new ViewTable();

        private RhinoDoc()
        {
        }

        // The document Rhino opens with: metres, absolute tolerance 0.001.
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public double ModelAbsoluteTolerance { get; } = 0.001;

        public UnitSystem ModelUnitSystem { get; } = UnitSystem.Meters;

        public ViewTable Views => _Views;
    }

    public class ViewTable
    {
        private readonly List<RhinoView> _Views = new List<RhinoView> { new RhinoView() };

        internal ViewTable()
        {
        }

        public RhinoView ActiveView => _Views[0];

        // Draws every view anew.
        public void Redraw()
        {
            foreach (RhinoView view in _Views)
            {
                view.Redraw();
            }
        }
    }

    public class RhinoView
    {
        private const int _Width = 800;
        private const int _Height = 600;
        private static readonly Color _Background = Color.FromArgb(190, 190, 190);

        private Bitmap _Frame;

        internal RhinoView()
        {
            Redraw();
        }

        // A new frame: the background alone, as nothing renders geometry here.
        internal void Redraw()
        {
            Bitmap frame = new Bitmap(_Width, _Height);
            using (Graphics graphics = Graphics.FromImage(frame))
            {
                graphics.Clear(_Background);
            }
            _Frame?.Dispose();
            _Frame = frame;
        }

        // A copy of the view's last frame.
        public Bitmap CaptureToBitmap() => new Bitmap(_Frame);
    }

    public static class RhinoApp
    {
        // Rhino's command line is the console here.
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}

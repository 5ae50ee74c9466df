using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace HIVE
{
    /// <summary>
    /// Grasshopper reads this class to get the plugin's name, description and author details.
    /// </summary>
    public class HIVEInfo : GH_AssemblyInfo
    {
        public override string Name => "HIVE";
        public override Bitmap Icon => null;
        public override string Description => "H.I.V.E., meaning Human Interaction Visualization Engine, is a pedestrian simulation plugin for Grasshopper which leverages human interactions for generative architectural design. The socially-driven pedestrian simulation integrates social factors as a driver of design, enabling architects and urban planners to make more informed design decisions at varying scales.";
        /// <summary>
        /// Grasshopper identifies the assembly by this Id, so it must stay the same between
        /// releases.
        /// </summary>
        public override Guid Id => new Guid("7fc8972f-2675-432c-9f00-8754517c3845");

        //Return a string identifying you or your company.
        public override string AuthorName => "Example Author, Sample Author";

        //Return a string representing your preferred contact details.
        public override string AuthorContact => "https://pedestrian-sim.example";

        //Return a string representing the version. This returns the same version as the assembly.
        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }
}

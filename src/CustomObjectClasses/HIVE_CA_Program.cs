using Grasshopper;
using Grasshopper.Kernel.Types;
using HIVE.DefaultParameters;
using HIVE.Utilities;
using Rhino.Geometry;
using System;

namespace HIVE.CustomObjectClasses
{
	/// <summary>
	/// The HIVE_CA_Program class creates an object that defines a program within a specific sociability range
	/// </summary>
	public class HIVE_CA_Program
    {
		public HIVE_CA_Program()
		{
		}

		/// <summary>
		/// Initializes a new instance of the HIVE_CA_Program class with the specified name, sociability, location, gate status, target status, and attributes defaults.
		/// </summary>
		/// <param name="name">The name of the program.</param>
		/// <param name="sociability">The sociability range of the program.</param>
		/// <param name="location">The location of the program.</param>
		/// <param name="gate">Indicates whether the program is a gate.</param>
		/// <param name="target">Indicates whether the program is a target.</param>
		/// <param name="attributesDefaults">The attributes defaults for the program.</param>
		public HIVE_CA_Program(string name, Interval sociability, IGH_Goo location, bool gate, bool target, HIVE_CA_AttributesDefaults attributesDefaults)
		{
			_Name = name;
			_SociabilityDomain = sociability;
			// Unsupported goo types throw ArgumentException here, so construction fails instead of
			// leaving the location unset.
			_Location = IdentifyLocationGeometry(location, out _LocationGeometry);
			_Gate = gate;
			_Target = target;
			_AttributesDefaults = attributesDefaults;
		}

		#region properties
		public string _Name;
		public Interval _SociabilityDomain;
		/// <summary>
		/// No constructor assigns this, so it stays 0 unless set after construction.
		/// </summary>
		public double _Sociability;
		public Point3d _Location;
		public GeometryBase _LocationGeometry;
		internal bool _Gate;
		internal bool _Target;
		public HIVE_CA_AttributesDefaults _AttributesDefaults;
		#endregion

		#region methods
		/// <summary>
		/// Reduces any supported input to one reference point and outputs the source geometry, or
		/// null when the input is a bare point.
		/// </summary>
		private Point3d IdentifyLocationGeometry(IGH_Goo geometry, out GeometryBase locationGeometry)
		{
			Point3d location;

			switch (geometry)
			{
				case GH_Point ghPoint:
					location = ghPoint.Value;
					// A point has no extent to keep, so callers must expect a null geometry.
					locationGeometry = null;
					break;
				case GH_Curve ghCurve:
					location = ghCurve.Value.GetCurveCenter();
					locationGeometry = ghCurve.Value;
					break;
				case GH_Brep ghBrep:
					location = ghBrep.Value.GetBrepCenter();
					locationGeometry = ghBrep.Value;
					break;
				default:
					throw new ArgumentException("Unsupported geometry type for location.");
			}

			return location;
		}

		public override string ToString()
		{
			return "H.I.V.E. CA Program";
		}
		#endregion


	}
}

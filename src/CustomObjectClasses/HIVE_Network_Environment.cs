/*
 * Describes the walkable network and the surroundings that influence socializing. The constructors
 * record the input curves and build a bounding box around the valid ones. DiscretizeCurves cuts
 * curves into pieces of about a target length, and ConstructGraph turns curves and weights into a
 * HIVE_PathNetwork keyed by rounded endpoints. The static CalculateFullPath expands a node path
 * into the evenly spaced points an agent steps through. _Sociability and _MilieuDefaults are read
 * during socialization.
 */
using HIVE.DefaultParameters;

using Rhino.Geometry;

using System;
using System.Collections.Generic;
using System.Linq;

namespace HIVE.CustomObjectClasses
{
    public class HIVE_Network_Environment
    {
        // Environmental Parameters
        public List<HIVE_Network_Program> _Programs = new List<HIVE_Network_Program>();
        public List<Curve> _InputNetworkCurves = new List<Curve>();
        internal List<Curve> _DiscretizedNetworkCurves = new List<Curve>();
        internal List<HIVE_Network_Curve> _CurveList = new List<HIVE_Network_Curve>();

        // Sociability Influence
        public double _Sociability;
        public HIVE_Network_MilieuDefaults _MilieuDefaults;

        // Global Setting

        internal BoundingBox _BoundingBox = BoundingBox.Empty;

        // Constructors
        public HIVE_Network_Environment()
        {
        }

        public HIVE_Network_Environment(double sociability, List<Curve> inputCurves, HIVE_Network_MilieuDefaults milieuDefaults)
        {
            this._Sociability = sociability;
            this._MilieuDefaults = milieuDefaults;
            this._InputNetworkCurves = inputCurves;
            // Only valid curves with valid boxes are merged in, so the box stays empty when none
            // qualify.
            this._BoundingBox = BoundingBox.Empty;

            foreach (Curve curve in inputCurves)
            {
                if (null == curve || !curve.IsValid)
                    continue;

                BoundingBox curveBox = curve.GetBoundingBox(false);
                if (curveBox.IsValid)
                    _BoundingBox.Union(curveBox);
            }
        }

        /// <summary>
        /// Same as the other constructor, but also stores the program list as given.
        /// </summary>
        public HIVE_Network_Environment(double sociability, List<Curve> inputCurves, List<HIVE_Network_Program> programs, HIVE_Network_MilieuDefaults milieuDefaults)
        {
            this._Sociability = sociability;
            this._MilieuDefaults = milieuDefaults;
            this._InputNetworkCurves = inputCurves;
            this._Programs = programs;
            this._BoundingBox = BoundingBox.Empty;

            foreach (Curve curve in inputCurves)
            {
                if (null == curve || !curve.IsValid)
                    continue;

                BoundingBox curveBox = curve.GetBoundingBox(false);
                if (curveBox.IsValid)
                    _BoundingBox.Union(curveBox);
            }
        }

        // HIVE_Network_Environment methods

        // Generates the adjacency matrix and edge weights dictionary from the input curves
        internal HIVE_PathNetwork ConstructGraph(List<Curve> pathList, List<double> weightList)
        {
            // Initialize a new path network object
            HIVE_PathNetwork pathNetwork = new HIVE_PathNetwork();
            pathNetwork._AdjMatrix = new Dictionary<Point3d, List<Point3d>>();
            pathNetwork._EdgeWeights = new Dictionary<Tuple<Point3d, Point3d>, double>();

            // Construct network adjacency and weight system
            for (int i = 0; i < pathList.Count; i++)
            {
                // pathList and weightList are read by the same index, so weightList needs at least
                // as many entries as pathList.
                Point3d tempStart = pathList[i].PointAtStart;
                Point3d tempEnd = pathList[i].PointAtEnd;

                //Round nodes to 3 decimals for calculations
                var newTempStart = new Point3d(Math.Round(tempStart.X, 3), Math.Round(tempStart.Y, 3), Math.Round(tempStart.Z, 3));
                // Endpoints that round to the same three decimals become one dictionary key, for
                // example 1.00004 and 0.99996 both become 1.0. This lets touching curves share a
                // node despite floating-point noise.
                var newTempEnd = new Point3d(Math.Round(tempEnd.X, 3), Math.Round(tempEnd.Y, 3), Math.Round(tempEnd.Z, 3));

                double weight = weightList[i];
                // A zero weight is replaced by 0.01, so no edge is left with weight zero.
                if (weight == 0)
                    weight = 0.01;

                pathNetwork.AddEdge(newTempStart, newTempEnd, weight);
            }
            // The curves are kept unrounded, while _PathNetworkPoints lists the rounded nodes
            // collected as keys of _AdjMatrix.
            pathNetwork._PathNetworkCurves = pathList;
            pathNetwork._PathNetworkPoints = pathNetwork._AdjMatrix.Keys.ToList();

            return pathNetwork;
        }

        // Calculates the polyline curve that corresponds to the agent's path
        internal static List<Point3d> CalculateFullPath(HIVE_Network_AgentInstance agent, List<Point3d> initialPathList)
        {
            // Each node is followed by the points that split the leg to the next node into pieces
            // about one age-adjusted velocity long, so Move advances about one step per call. A
            // 10-unit leg at velocity 1.4 gives 10/1.4 ≈ 7.1, rounded to 7 pieces: the node plus 6
            // interior points. Legs shorter than half a step add only their start node. An empty
            // input throws at the final [^1], and a single node yields just that node.
            List<Point3d> fullPath = new List<Point3d>();

            // Calculate the age-based velocity
            var baseVelocity = HIVE_Formulas.AdjustBaseVelocityToAge(agent._BaseVelocity, agent._Age);

            for (int i = 0; i < initialPathList.Count - 1; i++)
            {
                // Add the current node to the path
                fullPath.Add(initialPathList[i]);

                // Create a line between the current node and the next node
                Curve currentPath = new Line(initialPathList[i], initialPathList[i + 1]).ToNurbsCurve();

                // Check if currentPath is valid
                if (currentPath != null)
                {
                    // Calculate the number of divisions based on the base velocity
                    int divCount = (int)Math.Round(currentPath.GetLength() / baseVelocity);
                    if (divCount != 0)
                    {
                        // Calculate the parameters for points along the path
                        double[] divParams = currentPath.DivideByCount(divCount, false);

                        // Check if divParams is not null
                        if (divParams != null)
                        {
                            foreach (double t in divParams)
                            {
                                fullPath.Add(currentPath.PointAt(t));
                            }
                        }
                    }
                }
            }

            // Add the last node to the path
            fullPath.Add(initialPathList[^1]);

            return fullPath;
        }

        /// <summary>
        /// Splits each curve into round(length / splitParam) equal-length pieces. Math.Round uses
        /// banker's rounding, so a 25-unit curve with splitParam 10 gives 2.5, which rounds to 2
        /// pieces. When the count is 0, division fails or splitting yields nothing, the whole curve
        /// is kept instead. Null inputs are skipped, and null or invalid split pieces are
        /// discarded.
        /// </summary>
        internal List<Curve> DiscretizeCurves(double splitParam)
        {
            List<Curve> discretizedCurves = new List<Curve>();
            var _InputNetworkCurvesList = new List<Curve>(_InputNetworkCurves);

            foreach (var inputCurve in _InputNetworkCurvesList)
            {
                if (inputCurve is null) continue;

                double length = inputCurve.GetLength();
                int divisions = (int)Math.Round(length / splitParam);

                if (divisions > 0)
                {
                    double[] parameters = inputCurve.DivideByCount(divisions, false);

                    if (parameters != null && parameters.Length > 0)
                    {
                        List<Curve> segments = inputCurve.Split(parameters)?.ToList();
                        if (segments != null)
                        {
                            if (segments.Count != 0)
                            {
                                foreach (var segment in segments)
                                {
                                    if (segment is null) continue;
                                    if(!segment.IsValid) continue;
                                    discretizedCurves.Add(segment);
                                }
                            }
                            else
                            {
                                discretizedCurves.Add(inputCurve);
                            }
                        }
                        else
                        {
                            discretizedCurves.Add(inputCurve);
                        }
                    }
                    else
                    {
                        discretizedCurves.Add(inputCurve);
                    }
                }
                else
                {
                    // Add the original curve if no discretization is possible
                    discretizedCurves.Add(inputCurve);
                }
            }

            return discretizedCurves;
        }


        // Overrides
        public override string ToString()
        {
            return "H.I.V.E. Network Environment";
        }
    }
}

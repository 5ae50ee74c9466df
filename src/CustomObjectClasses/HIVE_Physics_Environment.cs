/*
 * Describes the space pedestrian agents move through. The constructor turns mixed obstacle
 * geometry into curves. GeneratePedestrianPaths builds a visibility graph over obstacle corners
 * and program locations, calling GetDiscontinuity to find the corners and using the active Rhino
 * document's tolerance for every geometric test. The spatial grid methods sort agents into square
 * cells; GenerateSpatialGrid must run before UpdateSpatialGrid, because it sets the grid origin
 * and creates every cell the update indexes into. The two RTree fields are not filled here; the
 * simulation's Duplicate builds them.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

namespace HIVE.CustomObjectClasses
{
    /// <summary>
    /// The Class of the HIVE_Physics_Environment
    /// </summary>
    public class HIVE_Physics_Environment
    {
        public double _Sociability;
        /// <summary>
        /// Obstacle outlines as curves. The constructor appends only successful conversions, and
        /// path generation uses only the closed ones.
        /// </summary>
        public List<Curve> _Obstacles = new List<Curve>();
        /// <summary>
        /// Used in two ways: path nodes must lie strictly inside it, and its bounding box sets the
        /// extent of the spatial grid.
        /// </summary>
        public Curve _Boundary;

        /// <summary>
        /// Spatial indexes filled by the simulation's Duplicate. Obstacles are stored under their
        /// index in _Obstacles, and programs under their index in the program list.
        /// </summary>
        internal RTree _ObstaclesRTree;
        internal RTree _ProgramRTree;

        /// <summary>
        /// Edge length of a square cell in model units. GenerateSpatialGrid and UpdateSpatialGrid
        /// must see the same value, or agents map to the wrong cell.
        /// </summary>
        internal double _GridSize = 5;
        /// <summary>
        /// Lower-left corner of the boundary's bounding box at z = 0; cell indices are counted from
        /// here.
        /// </summary>
        internal Point3d _SpatialGridOrigin;
        /// <summary>
        /// Cells keyed by (x index, y index). Tuple compares by value as a dictionary key, so a
        /// freshly built tuple finds an existing cell.
        /// </summary>
        internal Dictionary<Tuple<int, int>, GridCellClass> _SpatialGrid;

        public DefaultParameters.HIVE_Physics_MilieuDefaults _MilieuDefaults;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public HIVE_Physics_Environment() { }

        /// <summary>
        /// Custom Constructor 1
        /// </summary>
        public HIVE_Physics_Environment(double sociability, List<GeometryBase> obstacleGeometry, Curve boundary, DefaultParameters.HIVE_Physics_MilieuDefaults milieuDefaults)
        {
            _Sociability = sociability;
            _Boundary = boundary;
            _MilieuDefaults = milieuDefaults;

            // Each input is converted according to its runtime type. A null entry or any other
            // type falls to default and is skipped, as is any conversion that returns null.
            for (int i = 0; i < obstacleGeometry.Count; i++)
            {
                Curve newCurve;
                switch (obstacleGeometry[i])
                {
                    case Brep castBrep:
                        newCurve = Utilities.Geometry.CurveFromBrep(castBrep);
                        break;
                    case Mesh castMesh:
                        newCurve = Utilities.Geometry.CurveFromMesh(castMesh);
                        break;
                    case Curve castCurve:
                        newCurve = Utilities.Geometry.CurveFromCurve(castCurve);
                        break;
                    case SubD castSubD:
                        newCurve = Utilities.Geometry.CurveFromSubD(castSubD);
                        break;
                    case Extrusion castExtrusion:
                        newCurve = Utilities.Geometry.CurveFromExtrusion(castExtrusion);
                        break;
                    default:
                        newCurve = null;
                        break;
                }
                if (newCurve != null)
                {
                    _Obstacles.Add(newCurve);
                }
            }
        }

        /// <summary>
        /// Returns, for each node, the other nodes it can see. Example: nodes A, B and C with an
        /// obstacle between A and C give A→[B], B→[A, C], C→[B]. Node order varies between runs
        /// because corners are gathered in parallel.
        /// </summary>
        internal Dictionary<Point3d, List<Point3d>> GeneratePedestrianPaths(List<HIVE_Physics_Program> programs, double pathOffset)
        {
            var locker = new object();

            //calculate offset obstacle points
            List<Surface> offsetObstacles = new List<Surface>();
            List<Point3d> pathNodeList = new List<Point3d>();

            //multithreaded nested code >:/ - the things you need to do in order to make it work
            List<Surface> tempSurfaceList = new List<Surface>();
            List<Point3d> tempPointList = new List<Point3d>();
            // Obstacles are processed in parallel. The shared lists below are therefore touched
            // only inside locks, and the order of gathered points varies.
            Parallel.For(0, _Obstacles.Count, i =>
            {
                // Open obstacle curves contribute neither path nodes nor ray-blocking surfaces.
                if (_Obstacles[i].IsClosed)
                {
                    //evaluates if offset should be positive or negative based on if the curve is convex or non-convex
                    AreaMassProperties areaMass = AreaMassProperties.Compute(_Obstacles[i]);
                    Point3d centroid = areaMass.Centroid;
                    double tempPathOffset;
                    PointContainment contained = _Obstacles[i].Contains(centroid, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    // When the centroid is inside, the negated distance makes Offset move away
                    // from the direction point, so the nodes clear the obstacle by pathOffset. A
                    // centroid outside a concave curve keeps the positive distance, moving toward
                    // that point.
                    if (contained == PointContainment.Inside)
                    {
                        tempPathOffset = -pathOffset;
                    }
                    else
                    {
                        tempPathOffset = pathOffset;
                    }

                    // Offset can return null, which is replaced by an empty array so the loop does
                    // nothing. One input may also give several offset pieces, each handled
                    // separately.
                    Curve[] tempOffsetObstacles = _Obstacles[i].Offset(centroid, Vector3d.ZAxis, tempPathOffset, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, CurveOffsetCornerStyle.Sharp) ?? new Curve[0];

                    for (int j = 0; j < tempOffsetObstacles.Length; j++)
                    {
                        if (tempOffsetObstacles[j] != null)
                        {
                            //evaluates all points of the obstacle that are a discontinuity are inside the boundary
                            List<Point3d> pathPoints = GetDiscontinuity(tempOffsetObstacles[j]);
                            List<Point3d> pathPointsInside = new List<Point3d>();
                            foreach (Point3d point in pathPoints)
                            {
                                PointContainment containedInBoundary = _Boundary.Contains(point, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                                if (containedInBoundary == PointContainment.Inside)
                                {
                                    pathPointsInside.Add(point);
                                }
                            }

                            lock (tempPointList)
                            {
                                tempPointList.AddRange(pathPointsInside);
                            }
                        }
                    }
                    //creates extrusion of the obstacle boundary
                    Surface tempOffsetObstaclesSurface = Surface.CreateExtrusion(_Obstacles[i], Vector3d.ZAxis);

                    //stores the extrusion
                    lock (tempSurfaceList)
                    {
                        if (tempOffsetObstaclesSurface != null)
                        {
                            tempSurfaceList.Add(tempOffsetObstaclesSurface);
                        }
                    }

                }
            });
            // From here on the work is sequential, so the lock-protected lists are used directly.
            pathNodeList = tempPointList;
            offsetObstacles = tempSurfaceList;

            //adding programs to nodes to be tested
            foreach (HIVE_Physics_Program program in programs)
            {
                // Contains uses exact Point3d equality, so a program location that is close to,
                // but not exactly on, a corner still becomes a separate node.
                if (!pathNodeList.Contains(program._Location))
                {
                    pathNodeList.Add(program._Location);
                }
            }

            //calculates each paths network of direct paths from one node to another (if it has line of sight)
            Dictionary<Point3d, List<Point3d>> tempDict = new Dictionary<Point3d, List<Point3d>>();
            // Every ordered pair is tested, so each pair is checked once from each end. Each
            // iteration builds its own list and merges it only under the lock.
            Parallel.For(0, pathNodeList.Count, i =>
            {
                List<Point3d> tempPath = new List<Point3d>();
                for (int j = 0; j < pathNodeList.Count; j++)
                {
                    Point3d start = pathNodeList[i];
                    Point3d end = pathNodeList[j];

                    var distance = start.DistanceTo(end);

                    // Skips the node itself and any coincident duplicate, either of which would
                    // give a zero-length ray.
                    if (distance > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                    {
                        //calculates the path between two points
                        Vector3d direction = new Vector3d(end.X - start.X, end.Y - start.Y, end.Z - start.Z);
                        Ray3d ray = new Ray3d(start, direction);
                        // With one reflection allowed, the result holds at most the first surface
                        // hit along the ray, which is all the visibility test needs.
                        Point3d[] intersections = Intersection.RayShoot(ray, offsetObstacles, 1);

                        //assesses whether the two nodes have line of site to each other based on if the ray intersects with any obstacles
                        if (intersections.Length == 0)
                        {
                            tempPath.Add(end);
                            continue;
                        }

                        // A hit farther away than the target lies behind it, so the target is
                        // still visible. Example: target 8 away, first hit 12 away → visible;
                        // first hit 5 away → blocked.
                        if (distance < start.DistanceTo(intersections[0]))
                        {
                            tempPath.Add(end);
                            continue;
                        }
                    }
                }
                lock (tempDict)
                {
                    // The same corner point can occur more than once in pathNodeList, for example
                    // from overlapping obstacles. Its neighbour lists are then concatenated, which
                    // can repeat entries.
                    if (!tempDict.ContainsKey(pathNodeList[i]))
                    {
                        tempDict.Add(pathNodeList[i], new List<Point3d>(tempPath));
                    }
                    else
                    {
                        tempDict[pathNodeList[i]].AddRange(tempPath);
                    }
                }
            });
            return tempDict;
        }

        /// <summary>
        /// Example: a bounding box from (0,0) to (12,7) with _GridSize 5 gives 3 by 2 cells, with
        /// corners at x 0, 5, 10 and y 0, 5, and origin (0,0). Ceiling makes the cells cover the
        /// whole box; a box of zero width gives no cells.
        /// </summary>
        internal void GenerateSpatialGrid()
        {
            BoundingBox boundingBox = _Boundary.GetBoundingBox(Plane.WorldXY);
            double minX = boundingBox.Min.X;
            double maxX = boundingBox.Max.X;
            double minY = boundingBox.Min.Y;
            double maxY = boundingBox.Max.Y;

            // rows counts cells along X and cols along Y; the loops below use them that way.
            int rows = (int)Math.Ceiling((maxX - minX) / _GridSize);
            int cols = (int)Math.Ceiling((maxY - minY) / _GridSize);

            _SpatialGridOrigin = new Point3d(minX, minY, 0);
            Dictionary<Tuple<int, int>, GridCellClass> spatialGrid = new Dictionary<Tuple<int, int>, GridCellClass>();

            for (int y = 0; y < cols; y++)
            {
                for (int x = 0; x < rows; x++)
                {
                    Tuple<int, int> gridLocation = new Tuple<int, int>(x, y);
                    double gridLocationX = minX + x * _GridSize;
                    double gridLocationY = minY + y * _GridSize;
                    Point3d location = new Point3d(gridLocationX, gridLocationY, 0);
                    spatialGrid.Add(gridLocation, new GridCellClass(location));
                }
            }
            _SpatialGrid = spatialGrid;
        }

        /// <summary>
        /// The agent's location is truncated to a cell index relative to the grid origin. Example:
        /// origin (0,0), _GridSize 5 and an agent at (12.3, 7.0) give cell (2, 1). The agent must
        /// lie over the grid built by GenerateSpatialGrid, because an index with no cell makes the
        /// indexer on the last line throw.
        /// </summary>
        internal void UpdateSpatialGrid(HIVE_Physics_AgentInstance agentInstance)
        {
            Point3d agentLocation = agentInstance._CurrentLocation;
            int newGridLocationX = (int)((agentLocation.X - _SpatialGridOrigin.X) / _GridSize);
            int newGridLocationY = (int)((agentLocation.Y - _SpatialGridOrigin.Y) / _GridSize);

            Tuple<int, int> newGridLocation = new Tuple<int, int>(newGridLocationX, newGridLocationY);

            if (agentInstance._GridLocation != newGridLocation)
            {
                if (_SpatialGrid.ContainsKey(agentInstance._GridLocation)) // an agent not yet placed has no cell to leave
                    _SpatialGrid[agentInstance._GridLocation]._Agents.Remove(agentInstance);

                agentInstance._GridLocation = newGridLocation;
                _SpatialGrid[newGridLocation]._Agents.Add(agentInstance);
            }
        }

        /// <summary>
        /// Returns the start point followed by each point where the tangent direction breaks, so
        /// for a polyline obstacle these are its vertices. Each search resumes after the last break
        /// found, and the loop ends when none remains before the domain end.
        /// </summary>
        internal List<Point3d> GetDiscontinuity(Curve curve)
        {
            double start = curve.Domain.Min;
            double end = curve.Domain.Max;

            double discontinuity;
            List<double> parameters = new List<double>() { start };
            bool foundDiscontinuity = true;
            while (foundDiscontinuity)
            {
                foundDiscontinuity = curve.GetNextDiscontinuity(Continuity.C1_locus_continuous, start, end, out discontinuity);
                if (foundDiscontinuity)
                {
                    parameters.Add(discontinuity);
                    start = discontinuity;
                }
            }

            List<Point3d> discList = new List<Point3d>();
            for (int i = 0; i < parameters.Count; i++)
            {
                Point3d nurbsPoint = curve.PointAt(parameters[i]);
                discList.Add(nurbsPoint);
            }

            return discList;
        }

        public override string ToString() => "H.I.V.E. Physics Environment";
    }
}

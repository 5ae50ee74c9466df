using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using HIVE.DefaultParameters;
using HIVE.Utilities;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace HIVE.CustomObjectClasses
{
    /// <summary>
    /// The HIVE_CA_Environment class creates an object that defines the ground and the general configuration of a CA simulation environment
    /// </summary>
    public class HIVE_CA_Environment
    {
        /// <summary>
        /// Default constructor for HIVE_CA_Environment.
        /// </summary>
        public HIVE_CA_Environment() { }

        /// <summary>
        /// Custom constructor to initialize HIVE_CA_Environment with sociability, ground geometry, and simulation defaults.
        /// </summary>
        /// <param name="sociability">Sociability value of the environment.</param>
        /// <param name="ground">Ground geometry of the environment.</param>
		/// <param name="obstacleGeometry">Obstacle geometries of the environment that cannot be observed nor visited.</param>
        /// <param name="milieuDefaults">Milieu defaults for the environment.</param>
        public HIVE_CA_Environment(double sociability, GeometryBase ground, List<GeometryBase> obstacleGeometry, HIVE_CA_MilieuDefaults milieuDefaults)
        {
            _Sociability = sociability;
            _MilieuDefaults = milieuDefaults;

            // Every accepted ground type ends as one mesh, whose face indices later become the
            // cell keys.
            switch (ground)
            {
                case Mesh groundMesh:
                    _Ground = groundMesh;
                    break;
                case Surface groundSurface:
                    _Ground = Mesh.CreateFromSurface(groundSurface, MeshingParameters.FastRenderMesh);
                    break;
                case Brep groundBrep:
                    MeshingParameters meshParams = MeshingParameters.FastRenderMesh;
                    _Ground = new Mesh(); // one mesh per brep face, joined
                    // CreateFromBrep gives one mesh per brep face; appending them makes a single
                    // face index range.
                    _Ground.Append(Mesh.CreateFromBrep(groundBrep, meshParams));
                    break;
                case SubD groundSubD:
                    _Ground = Mesh.CreateFromSubD(groundSubD, 1);
                    break;
                default:
                    // Other geometry types are rejected rather than ignored.
                    throw new ArgumentException("Unsupported ground type.");
            }

			for (int i = 0; i < obstacleGeometry.Count; i++)
			{
				GeometryBase obstacle = obstacleGeometry[i];
				Curve obstacleCurve;

				// Obstacles of other types are skipped without error; each kept obstacle is
				// reduced to one curve.
				switch (obstacle)
				{
					case Brep obstacleBrep:
						obstacleCurve = obstacleBrep.CurveFromBrep();
						break;
					case Mesh obstacleMesh:
						obstacleCurve = obstacleMesh.CurveFromMesh();
						break;
					case Curve obstacleCrv:
						obstacleCurve = obstacleCrv.CurveFromCurve();
						break;
					case SubD obstacleSubD:
						obstacleCurve = obstacleSubD.CurveFromSubD();
						break;
					case Extrusion obstacleExtrusion:
						obstacleCurve = obstacleExtrusion.CurveFromExtrusion();
						break;
					default:
						continue;
				}

				// Obstacles whose curve could not be built are dropped.
				if (obstacleCurve != null)
				{
					_Obstacles.Add(obstacleCurve);
				}
			}
		}

        #region properties
        public double _Sociability;
        public Mesh _Ground;
		public List<Curve> _Obstacles = new List<Curve>();
        public HIVE_CA_MilieuDefaults _MilieuDefaults;
        #endregion

        #region methods
        /// <summary>
        /// Standardizes the ground mesh to quad faces. if more than 90% of the faces being of type quad, the original mesh is kept.
        /// </summary>
        /// <param name="groundMesh">The original ground mesh.</param>
        /// <returns>The standardized ground mesh.</returns>
        internal Mesh StandardizeGround(Mesh groundMesh)
        {
            //find out if mesh is already quads. if more than 90% of the faces are quads, keep the original mesh
            int quadCount = 0;
            foreach (MeshFace face in groundMesh.Faces)
            {
                if (face.IsQuad)
                    quadCount++;
            }

            // Strictly more than 90%: with 100 faces, 91 quads keep the mesh and 90 cause a
            // remesh.
            if (quadCount > groundMesh.Faces.Count * 0.9) // return original mesh if more than 90% of the faces are quads
                return groundMesh;
            

            //otherwise, remesh to quad
            QuadRemeshParameters quadRemeshParams = new QuadRemeshParameters
            {
                DetectHardEdges = true,
                PreserveMeshArrayEdgesMode = 1,
                TargetEdgeLength = _MilieuDefaults._GridSize
            };

            // The remeshed mesh has new face indices, so cells, gates and targets must all be
            // built from the returned mesh.
            return groundMesh.QuadRemesh(quadRemeshParams);
        }


        /// <summary>
        /// Converts the standardized ground mesh into a dictionary of HIVE_CA_GroundCell objects with weighted sociability values.
        /// </summary>
        /// <param name="standardizedGroundMesh">The standardized ground mesh.</param>
        /// <param name="programs">List of programs that influence the sociability values.</param>
        /// <param name="maxProximity">The maximum proximity to consider while checking adjacency.</param>
        internal Dictionary<int, GroundCellClass> ConstructMeshWeighting(Mesh standardizedGroundMesh, List<HIVE_CA_Program> programs, int maxProximity)
        {
            //convert mesh to GroundCells and weigh its faces based on programs
            Dictionary<int, GroundCellClass> groundCellsDictionary = new Dictionary<int, GroundCellClass>();
            // The key equals the face index, so face indices from ClosestMeshPoint index the
            // dictionary directly.
            for (int i = 0; i < standardizedGroundMesh.Faces.Count; i++)
            {
                GroundCellClass cell = ConstructGroundCell(standardizedGroundMesh, programs, i, _Sociability, _MilieuDefaults._GridCellCapacity, maxProximity);
                groundCellsDictionary.Add(i, cell);
            }

            return groundCellsDictionary;
        }

        internal GroundCellClass ConstructGroundCell(Mesh groundMesh, List<HIVE_CA_Program> programs, int index, double sociability, int capacity, int maxProximity)
        {
            var groundCell = new GroundCellClass(groundMesh, index, sociability, capacity, maxProximity);

            //check program sociability
            for (int i = 0; i < programs.Count; i++)
            {
                var program = programs[i];
                Point3d location = program._Location;
                MeshPoint meshPoint = groundMesh.ClosestMeshPoint(location, 0);
                int faceIndex = meshPoint.FaceIndex;
                // A point program adds only to the one cell nearest its location.
                if (faceIndex == index) // Program is inside this cell
                {
                    groundCell._Sociability += program._Sociability;
                    // A program flagged as both gate and target marks the cell as a gate.
                    if (program._Gate)
                        groundCell._Gate = true;
                    else if (program._Target)
                        groundCell._Target = true;
                }
            }

			//check geometric area sociability
			for (int i = 0; i < programs.Count; i++)
			{
				var program = programs[i];
				GeometryBase location = program._LocationGeometry;
				Point3d cellLocation = groundCell._Location;
				double programSociability = program._Sociability;

				if (location is null)
					continue;

				// Area programs add to every cell whose center lies inside, so a program with both
				// a point and an area adds twice to its own cell.
				switch (location)
				{
					case Brep locationBrep:
						// Points on the brep surface count as inside.
						if (locationBrep.IsPointInside(cellLocation, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, false))
						{
							groundCell._Sociability += programSociability;
						}
						break;
					case Curve locationCurve:
						// Containment is tested in World XY, so only the plan position of the
						// center matters; points on the curve do not count.
						if (locationCurve.Contains(cellLocation, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == PointContainment.Inside)
						{
							groundCell._Sociability += programSociability;
						}
						break;
				}
			}

			//obstacles
			for (int i = 0; i < _Obstacles.Count; i++)
			{
				Curve obstacle = _Obstacles[i];
				Point3d cellLocation = groundCell._Location;
				
				if (obstacle is null)
					continue;

				// Obstacles are checked last, so unvisitable cells keep their sociability;
				// observation leaves them out by visitability.
				if (obstacle.Contains(cellLocation, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == PointContainment.Inside)
				{
					groundCell._Visitable = false;
					// One enclosing obstacle is enough.
					return groundCell;
				}
			}

			return groundCell;
        }
        #endregion
        public override string ToString()
        {
            return "H.I.V.E. CA Environment";
        }


		#region backup
		/// <summary>
		/// This constructor leaves the obstacle list empty, so every cell stays visitable.
		/// </summary>
		[Obsolete("v1.0.1: Use the constructor with ground and milieuDefaults parameters instead.")]
		/// <summary>
		/// Custom constructor to initialize HIVE_CA_Environment with sociability, ground geometry, and simulation defaults.
		/// </summary>
		/// <param name="sociability">Sociability value of the environment.</param>
		/// <param name="ground">Ground geometry of the environment.</param>
		/// <param name="milieuDefaults">Milieu defaults for the environment.</param>
		public HIVE_CA_Environment(double sociability, GeometryBase ground, HIVE_CA_MilieuDefaults milieuDefaults)
		{
			_Sociability = sociability;
			_MilieuDefaults = milieuDefaults;

			switch (ground)
			{
				case Mesh groundMesh:
					_Ground = groundMesh;
					break;
				case Surface groundSurface:
					_Ground = Mesh.CreateFromSurface(groundSurface, MeshingParameters.FastRenderMesh);
					break;
				case Brep groundBrep:
					MeshingParameters meshParams = MeshingParameters.FastRenderMesh;
					_Ground = new Mesh(); // one mesh per brep face, joined
					_Ground.Append(Mesh.CreateFromBrep(groundBrep, meshParams));
					break;
				case SubD groundSubD:
					_Ground = Mesh.CreateFromSubD(groundSubD, 1);
					break;
				default:
					throw new ArgumentException("Unsupported ground type.");
			}
		}
		#endregion
	}
}

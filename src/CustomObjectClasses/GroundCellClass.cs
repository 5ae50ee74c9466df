/*
 * Turns one face of a ground mesh into a simulation cell. The constructor copies the face into its
 * own single-face mesh and records the face's centre and corner indices. It also precomputes the
 * surrounding faces, grouped by the direct neighbour each lies nearest to and by ring distance
 * from the cell. During a run, the agents standing on the cell are held in _Agents. Each StoreData
 * call adds their count to a cumulative visit tally and recolours the cell mesh from a discrete
 * color ramp.
 */
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;

namespace HIVE.CustomObjectClasses
{
    public class GroundCellClass
    {
        public GroundCellClass() { }

        public GroundCellClass(Mesh ground, int meshIndex, double sociability, int capacity, int maxProximity)
        {
            _MeshIndex = meshIndex;
            // _MeshColor still holds its initializer value, white, at this point because field
            // initializers run before the constructor body, so every new cell mesh starts out
            // white.
            _MeshCell = FacetoMesh(ground, meshIndex);
            _Location = ground.Faces.GetFaceCenter(meshIndex);
            _Sociability = sociability;
            _AdjacentCells = GetAdjacentMeshFaces(ground, meshIndex, maxProximity);
            _Capacity = capacity;
            _MeshVertices = new List<int>() { ground.Faces[meshIndex].A, ground.Faces[meshIndex].B, ground.Faces[meshIndex].C, ground.Faces[meshIndex].D };
        }

        #region properties
        public int _MeshIndex;
        public Mesh _MeshCell;
        internal List<int> _MeshVertices;
        internal int _Capacity;


        public Point3d _Location;
        internal double _Sociability;
        /// <summary>
        /// As built by GetDirectionalAdjacencies, the outer key is the index of a directly adjacent
        /// face and the inner key is a ring level from 1 upward; ring-0 faces appear only as outer
        /// keys, never inside the lists.
        /// </summary>
        internal Dictionary<int, Dictionary<int, List<int>>> _AdjacentCells = new Dictionary<int, Dictionary<int, List<int>>>(); // [level -> [direction(MeshIndex of the cells boundary) -> faceIndices]]
        internal bool _Target = false;
        internal bool _Gate = false;
        public bool _Visitable = true;
        internal List<HIVE_CA_AgentInstance> _Agents = new List<HIVE_CA_AgentInstance>();


        /// <summary>
        /// Running sum of the occupant count seen at each StoreData call, never reset here, so one
        /// agent staying through three calls adds three.
        /// </summary>
        public int _VisitsCount = 0;
        public Color _MeshColor = Color.White;
        #endregion


        #region methods

        private Mesh FacetoMesh(Mesh mesh, int faceIndex)
        {
            // Vertices are added in the face's A, B, C, D order so the single face 0,1,2,3 keeps
            // the original winding; normals are computed because the new mesh starts with none.
            var returnMesh = new Mesh();

            mesh.Faces.GetFaceVertices(faceIndex, out Point3f a, out Point3f b, out Point3f c, out Point3f d);

            returnMesh.Vertices.Add(a);
            returnMesh.Vertices.Add(b);
            returnMesh.Vertices.Add(c);
            returnMesh.Vertices.Add(d);

            returnMesh.Faces.AddFace(0, 1, 2, 3);
            returnMesh.FaceNormals.ComputeFaceNormals();
            returnMesh.Normals.ComputeNormals();
            returnMesh.Compact();

            returnMesh.VertexColors.CreateMonotoneMesh(_MeshColor);

            return returnMesh;
        }

        internal void StoreData(Mesh environmentGroundMesh, List<Color> colors, int minValue, int maxValue)
        {
            _VisitsCount += _Agents.Count;
            var colorGradient = GetColorDiscrete(_VisitsCount, minValue, maxValue, colors);

            _MeshCell.VertexColors.Clear();
            for (int i = 0; i < _MeshCell.Vertices.Count; i++)
            {
                _MeshCell.VertexColors.Add(colorGradient);
            }

            _MeshColor = colorGradient;
        }


        /// <summary>
        /// Splits [minVal, maxVal] into colors.Count equal buckets: with four colors, min 0 and max
        /// 20 the bucket size is 5, so value 12 gives 2.4, truncated to index 2, and value 25 gives
        /// 5, clamped to the last index 3.
        /// </summary>
        private Color GetColorDiscrete(int value, int minVal, int maxVal, List<Color> colors)
        {
            int numColors = colors.Count;

            // Calculate the static bucket size
            double bucketSize = (double)(maxVal - minVal) / numColors;

            // Calculate the bucket index for the given value
            int bucketIndex = (int)Math.Min((value - minVal) / bucketSize, numColors - 1);

            // Return the corresponding color
            return colors[bucketIndex];
        }


        //gets the indices of the faces of the mesh that are adjacent to the given face, organized by provicimity
        private Dictionary<int, Dictionary<int, List<int>>> GetAdjacentMeshFaces(Mesh mesh, int meshIndex, int maxProximity)
        {
            // Breadth-first expansion by rings: level 0 holds the direct neighbours, and each
            // later level holds faces touching the previous level that no earlier level claimed,
            // so each face appears at most once.
            var adjacentMeshFaces = new Dictionary<int, List<int>>();
            var explored = new HashSet<int>();
            var directAdjacentFaces = mesh.Faces.AdjacentFaces(meshIndex).ToList();

            adjacentMeshFaces[0] = directAdjacentFaces;
            foreach (var face in directAdjacentFaces)
            {
                explored.Add(face);
            }

            // Add further faces up to MaxProximity levels
            for (int n = 1; n < maxProximity; n++)
            {
                adjacentMeshFaces[n] = new List<int>();
                foreach (var face in adjacentMeshFaces[n - 1])
                {
                    var newAdjacentFaces = mesh.Faces.AdjacentFaces(face);
                    foreach (var newFace in newAdjacentFaces)
                    {
                        if (!explored.Contains(newFace) && newFace != meshIndex) // to avoid adding the origin face to the adjacency list
                        {
                            explored.Add(newFace);
                            adjacentMeshFaces[n].Add(newFace);
                        }
                    }
                }
                // An empty ring means nothing new is reachable, so the empty level is dropped and
                // the search stops; a face with no neighbours ends with only an empty level 0 and
                // an empty result.
                if (adjacentMeshFaces[n].Count == 0)
                {
                    adjacentMeshFaces.Remove(n);
                    // remove levels above n
                    break;
                }
            }

            return GetDirectionalAdjacencies(mesh, adjacentMeshFaces);
        }
		//gets the indices of the faces of the mesh that are adjacent to the given face categorized by direction
        private Dictionary<int, Dictionary<int, List<int>>> GetDirectionalAdjacencies(Mesh groundMesh, Dictionary<int, List<int>> adjacentMeshFaces)
        {
            // Each direct neighbour defines one direction; every face on ring 1 or beyond goes to
            // the neighbour whose centre is closest to its own centre, found through a point cloud
            // of those centres in the same order as directions.
            var result = new Dictionary<int, Dictionary<int, List<int>>>();

            // Identify the directions based on the direct adjacent faces
            List<int> directions = adjacentMeshFaces[0];
            List<Point3d> faceLocations = new List<Point3d>();
            Dictionary<int, int> directionMapping = new Dictionary<int, int>();

            for (int i = 0; i < directions.Count; i++)
            {
                int direction = directions[i];
                Point3d faceCenter = groundMesh.Faces.GetFaceCenter(direction);
                faceLocations.Add(faceCenter);
                directionMapping[i] = direction;
                result[direction] = new Dictionary<int, List<int>>(); // Initialize result dictionary for each direction
            }

            PointCloud pointCloud = new PointCloud(faceLocations);

            foreach (var kvp in adjacentMeshFaces)
            {
                int proximity = kvp.Key;
                if (proximity == 0)
                    continue; // Skip direct adjacent faces

                foreach (int adjacentFace in kvp.Value)
                {
                    Point3d adjacentFaceCenter = groundMesh.Faces.GetFaceCenter(adjacentFace);
					int closestPointIndex = pointCloud.ClosestPoint(adjacentFaceCenter);
					int closestDirection = directionMapping[closestPointIndex];

                    if (!result[closestDirection].ContainsKey(proximity))
                    {
                        result[closestDirection][proximity] = new List<int>();
                    }

                    result[closestDirection][proximity].Add(adjacentFace);
                }
            }

            return result;
        }

        public override string ToString()
        {
            return "H.I.V.E. CA Ground Cell";
        }
        #endregion

    }
}

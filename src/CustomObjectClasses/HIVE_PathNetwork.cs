/*
 * Builds an undirected weighted graph from a point-to-neighbours dictionary and finds routes over
 * it. The constructor passes every listed pair to AddEdge, which fills the adjacency lists and the
 * length-based edge weights in both directions, and it also derives a point list and line curves
 * from the same dictionary. AddProgramSociabilityWeightings can then rewrite weights in curve
 * direction according to nearby program sociability. After that, DijkstraShortestPath or
 * BidirectionalDijkstraShortestPath read those weights through GetNeighbors and GetEdgeWeight.
 * Both searches snap the requested points to the nearest graph node and return (distance from
 * origin, point) pairs, with nodes matched by exact Point3d coordinates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Rhino;
using Rhino.Geometry;


namespace HIVE.CustomObjectClasses
{
    public class HIVE_PathNetwork
    {
        /// <summary>
        /// Every endpoint of any edge becomes a key, and each edge is listed under both of its
        /// endpoints. The lists are not deduplicated, so a pair given in both directions in the
        /// input appears twice in each list.
        /// </summary>
        internal Dictionary<Point3d, List<Point3d>> _AdjMatrix;
        /// <summary>
        /// Keyed by ordered pair, and AddEdge stores both orders, so one undirected edge takes two
        /// entries that can later hold different weights.
        /// </summary>
        internal Dictionary<Tuple<Point3d, Point3d>, double> _EdgeWeights;

        /// <summary>
        /// One LineCurve per listed (key, neighbour) pair; these curves are what
        /// AddProgramSociabilityWeightings iterates over.
        /// </summary>
        public List<Curve> _PathNetworkCurves;
        public List<Point3d> _PathNetworkPoints;

        public HIVE_PathNetwork() { }

        /// <summary>
        /// Edge weights start as straight-line distances, for example 5.0 for (0,0,0) to (3,4,0).
        /// The graph structures are built first because the curves and points below do not touch
        /// them.
        /// </summary>
        public HIVE_PathNetwork(Dictionary<Point3d, List<Point3d>> pathDict)
        {
            _AdjMatrix = new Dictionary<Point3d, List<Point3d>>();
            _EdgeWeights = new Dictionary<Tuple<Point3d, Point3d>, double>();

            // add edges weighted by length
            foreach (var node in pathDict.Keys)
            {
                for (int i = 0; i < pathDict[node].Count; i++)
                {
                    AddEdge(node, pathDict[node][i], node.DistanceTo(pathDict[node][i]));
                }
            }

            // create typical graph representation with points & lines
            _PathNetworkPoints = new List<Point3d>();
            // Only dictionary keys are collected, so a point that appears only as someone's
            // neighbour is absent from _PathNetworkPoints even though it is a node in _AdjMatrix.
            foreach (var key in pathDict.Keys)
            {
                if (!_PathNetworkPoints.Contains(key))
                {
                    _PathNetworkPoints.Add(key);
                }
            }

            _PathNetworkCurves = new List<Curve>();
            foreach (var key in pathDict.Keys)
            {
                foreach (var neighbor in pathDict[key])
                {
                    // The duplicate test matches the same orientation only, so A→B and B→A listed
                    // separately produce two curves. The Any scan makes this loop quadratic in the
                    // number of pairs.
                    if (!_PathNetworkCurves.Any(c => (c.PointAtStart.Equals(key) && c.PointAtEnd.Equals(neighbor))))
                    {
                        _PathNetworkCurves.Add(new LineCurve(key, neighbor));
                    }
                }
            }
        }

        /// <summary>
        /// Records an undirected edge by appending to both adjacency lists and registering the
        /// weight under both key orders.
        /// </summary>
        internal void AddEdge(Point3d startPt, Point3d endPt, double weight)
        {
            if (!_AdjMatrix.ContainsKey(startPt))
            {
                _AdjMatrix.Add(startPt, new List<Point3d> { endPt });
            }
            else
            {
                _AdjMatrix[startPt].Add(endPt);
            }

            if (!_AdjMatrix.ContainsKey(endPt))
            {
                _AdjMatrix.Add(endPt, new List<Point3d> { startPt });
            }
            else
            {
                _AdjMatrix[endPt].Add(startPt);
            }

            var edge1 = new Tuple<Point3d, Point3d>(startPt, endPt);
            // The first weight registered for an ordered pair is kept; later calls with the same
            // pair leave it unchanged.
            if (!_EdgeWeights.ContainsKey(edge1))
            {
                _EdgeWeights.Add(edge1, weight);
            }

            var edge2 = new Tuple<Point3d, Point3d>(endPt, startPt);
            if (!_EdgeWeights.ContainsKey(edge2))
            {
                _EdgeWeights.Add(edge2, weight);
            }
        }

        /// <summary>
        /// Runs Dijkstra from both ends at once, alternating one forward and one backward settling
        /// step. It returns the route as (distance from origin, point) pairs, excluding the snapped
        /// origin and ending at the snapped destination. The list is empty when both points snap to
        /// the same node or when no node is reached by both searches.
        /// </summary>
        internal List<Tuple<double, Point3d>> BidirectionalDijkstraShortestPath(Point3d originPoint, Point3d destinationPoint)
        {
            List<Point3d> pathPts = _AdjMatrix.Keys.ToList();
            var pointCloud = new PointCloud(pathPts);
            // PointCloud.ClosestPoint returns an index, and the cloud was built from pathPts in
            // order, so the index selects the matching graph node.
            Point3d originPathPt = pathPts[pointCloud.ClosestPoint(originPoint)];
            Point3d destPathPt = pathPts[pointCloud.ClosestPoint(destinationPoint)];

            // Initialize structures for both forward and backward search
            var forwardDistances = new Dictionary<Point3d, double>();
            var forwardPreviousNodes = new Dictionary<Point3d, Point3d>();
            var forwardVisitedNodes = new HashSet<Point3d>();

            var backwardDistances = new Dictionary<Point3d, double>();
            var backwardPreviousNodes = new Dictionary<Point3d, Point3d>();
            var backwardVisitedNodes = new HashSet<Point3d>();

            // MaxValue marks a node that has not been reached yet, and Unset marks a missing
            // predecessor; the path walks below stop at Unset.
            foreach (var node in _AdjMatrix.Keys)
            {
                forwardDistances[node] = double.MaxValue;
                backwardDistances[node] = double.MaxValue;
                forwardPreviousNodes[node] = Point3d.Unset;
                backwardPreviousNodes[node] = Point3d.Unset;
            }

            forwardDistances[originPathPt] = 0;
            backwardDistances[destPathPt] = 0;

            // Each pass settles at most one node per direction. The loop ends early at a break as
            // soon as a search settles a node the other has already settled, or runs out of
            // reachable nodes.
            while (forwardVisitedNodes.Count < _AdjMatrix.Count && backwardVisitedNodes.Count < _AdjMatrix.Count)
            {
                // Forward search step
                Point3d currentForwardNode = GetClosestUnvisitedNode(forwardDistances, forwardVisitedNodes);
                forwardVisitedNodes.Add(currentForwardNode);

                // Unset comes back from GetClosestUnvisitedNode when every reachable node is
                // already settled, so a disconnected origin stops the search here.
                if (backwardVisitedNodes.Contains(currentForwardNode) || currentForwardNode.Equals(Point3d.Unset))
                    break; // Meet in the middle, or nothing left to reach

                foreach (Point3d neighbor in GetNeighbors(currentForwardNode))
                {
                    double edgeWeight = GetEdgeWeight(currentForwardNode, neighbor);
                    var newDist = forwardDistances[currentForwardNode] + edgeWeight;

                    if (newDist < forwardDistances[neighbor])
                    {
                        forwardDistances[neighbor] = newDist;
                        forwardPreviousNodes[neighbor] = currentForwardNode;
                    }
                }

                // Backward search step
                Point3d currentBackwardNode = GetClosestUnvisitedNode(backwardDistances, backwardVisitedNodes);
                backwardVisitedNodes.Add(currentBackwardNode);

                if (forwardVisitedNodes.Contains(currentBackwardNode) || currentBackwardNode.Equals(Point3d.Unset))
                    break; // Meet in the middle, or nothing left to reach

                foreach (Point3d neighbor in GetNeighbors(currentBackwardNode))
                {
                    double edgeWeight = GetEdgeWeight(currentBackwardNode, neighbor);
                    var newDist = backwardDistances[currentBackwardNode] + edgeWeight;

                    if (newDist < backwardDistances[neighbor])
                    {
                        backwardDistances[neighbor] = newDist;
                        backwardPreviousNodes[neighbor] = currentBackwardNode;
                    }
                }
            }

            // Combine the paths from forward and backward searches
            var path = new List<Tuple<double, Point3d>>();
            // the shortest route meets at the node of least combined distance, not always at the first node both searches visited
            var commonNode = _AdjMatrix.Keys.Where(n => forwardDistances[n] < double.MaxValue && backwardDistances[n] < double.MaxValue)
                .OrderBy(n => forwardDistances[n] + backwardDistances[n]).DefaultIfEmpty(Point3d.Unset).First();
            // Example on the chain A–B–C with weights 2 and 3, searched from A to C: if the
            // searches meet at B, its sum 2+3=5 is the least. C also sums to 5+0, and either
            // choice yields the same route.
            if (commonNode != Point3d.Unset)
            {
                // Walks forward predecessors from the meeting node back toward the origin; the
                // origin itself is never added, so a meeting at the origin adds nothing here.
                Point3d currentNode = commonNode;
                while (!currentNode.Equals(Point3d.Unset))
                {
                    if (!currentNode.Equals(originPathPt))
                    {
                        path.Add(new Tuple<double, Point3d>(forwardDistances[currentNode], currentNode));
                        currentNode = forwardPreviousNodes[currentNode];
                    }
                    else { break; }

                }
                // The forward walk collected nodes from the meeting point backwards, so reversing
                // puts them in origin-to-meeting order.
                path.Reverse();

                // the rest of the route after the meeting node, up to and with the destination, at its distance from the origin
                currentNode = backwardPreviousNodes[commonNode];
                while (!currentNode.Equals(Point3d.Unset))
                {
                    // The distance from the origin is the total route length minus what remains to
                    // the destination. On A–B–C meeting at B, C gets 2+3−0=5, so the result is
                    // [(2,B),(5,C)].
                    path.Add(new Tuple<double, Point3d>(forwardDistances[commonNode] + backwardDistances[commonNode] - backwardDistances[currentNode], currentNode));
                    currentNode = backwardPreviousNodes[currentNode];
                }

            }

            return path;
        }

        /// <summary>
        /// Single-direction Dijkstra from the snapped origin that stops once the snapped
        /// destination is settled. It returns the same (distance from origin, point) shape as the
        /// bidirectional search, without the origin.
        /// </summary>
        internal List<Tuple<double, Point3d>> DijkstraShortestPath(Point3d originPoint, Point3d destinationPoint)
        {
            List<Point3d> pathPts = _AdjMatrix.Keys.ToList();
            var pointCloud = new PointCloud(pathPts);
            Point3d originPathPt = pathPts[pointCloud.ClosestPoint(originPoint)];
            Point3d destPathPt = pathPts[pointCloud.ClosestPoint(destinationPoint)];

            var distances = new Dictionary<Point3d, double>();
            var previousNodes = new Dictionary<Point3d, Point3d>();
            var visitedNodes = new HashSet<Point3d>();
            foreach (var node in _AdjMatrix.Keys)
            {
                distances[node] = double.MaxValue;
                previousNodes[node] = Point3d.Unset;
            }
            distances[originPathPt] = 0;

            while (visitedNodes.Count < _AdjMatrix.Count)
            {
                Point3d currentNode = GetClosestUnvisitedNode(distances, visitedNodes);
                visitedNodes.Add(currentNode);
                // Stopping when the destination is settled is enough, because its distance is
                // final at that moment.
                if (currentNode.Equals(destPathPt) || currentNode.Equals(Point3d.Unset))
                    break;

                foreach (Point3d neighbor in GetNeighbors(currentNode))
                {
                    double edgeWeight = GetEdgeWeight(currentNode, neighbor);
                    var alt = distances[currentNode] + edgeWeight;
                    if (alt < distances[neighbor])
                    {
                        distances[neighbor] = alt;
                        previousNodes[neighbor] = currentNode;
                    }
                }
            }

            var path = new List<Tuple<double, Point3d>>();
            // Walks predecessors back from the destination. If origin and destination snap to the
            // same node the loop breaks at once and the list is empty.
            Point3d current = destPathPt;
            while (!current.Equals(Point3d.Unset))
            {
                if (!current.Equals(originPathPt))
                {
                    path.Add(new Tuple<double, Point3d>(distances[current], current));
                    current = previousNodes[current];
                }
                else { break; }

            }
            path.Reverse();

            return path;
        }

        /// <summary>
        /// Lowers or keeps each curve's edge weight according to nearby programs, scoring every
        /// program within influenceRadius of the curve with a sociability-widened Gaussian. It
        /// reads the current weight, so repeated calls compound.
        /// </summary>
        internal void AddProgramSociabilityWeightings(List<HIVE_Physics_Program> programs, double influenceRadius, double baseSigma, double sociabilityWeightFactor, double smoothingOffset = 3.0)
        {
            // Build an R-Tree from the program locations for efficient spatial searches
            RTree rtree = new RTree();
            for (int i = 0; i < programs.Count; i++)
            {
                // The R-tree id is the program's list index, which the search callback hands back
                // through args.Id.
                rtree.Insert(programs[i]._Location, i); // Add program locations with their index
            }

            // Initialize a thread-safe lock for RTree operations
            object rtreeLock = new object();

            // Precompute influence weights for each curve in parallel
            double[] curveInfluenceWeights = new double[_PathNetworkCurves.Count];

            // Each iteration handles one curve and writes only that curve's start-to-end key.
            Parallel.For(0, _PathNetworkCurves.Count, curveIndex =>
            {
                Curve curve = _PathNetworkCurves[curveIndex];
                if (curve == null || !curve.IsValid) return;

                // Get the bounding box of the curve, and expand it by the influence radius
                BoundingBox curveBounds = curve.GetBoundingBox(true);
                // The box is inflated so the R-tree search returns every program whose location
                // could lie within influenceRadius of the curve. The exact distance is checked
                // below.
                curveBounds.Inflate(influenceRadius);

                // List to store indices of nearby programs
                List<int> nearbyProgramIndices = new List<int>();

                // Perform a spatial query to find programs within the expanded bounding box
                rtree.Search(curveBounds, (sender, args) =>
                {
                    lock (rtreeLock) // Ensure thread-safe access to the R-Tree
                    {
                        nearbyProgramIndices.Add(args.Id);
                    }
                });

                // Variable to store the total influence weight for this curve
                double totalInfluence = 0;

                // Iterate through nearby program indices to calculate influence
                foreach (int programIndex in nearbyProgramIndices)
                {
                    HIVE_Physics_Program program = programs[programIndex];
                    Point3d programLocation = program._Location;
                    double normalizedSociability = Math.Max(0, Math.Min(1, program._Sociability)); // Ensure sociability is clamped to [0, 1]

                    // Calculate the closest point on the curve to the program
                    if (curve.ClosestPoint(programLocation, out double t))
                    {
                        Point3d closestPoint = curve.PointAt(t);
                        // Worked case: distance 1, baseSigma 1 and sociability 0.5 give sigma 1.5
                        // and a Gaussian of exp(−1/4.5)≈0.80. With sociabilityWeightFactor 0.4 the
                        // weighted contribution is 0.80×1.2≈0.96.
                        double distanceToClosestPoint = programLocation.DistanceTo(closestPoint);

                        // Check if the program is within the influence radius
                        if (distanceToClosestPoint <= influenceRadius)
                        {
                            // Sigma is directly scaled by sociability to control narrowing/widening of the Gaussian function
                            double sigma = baseSigma * (1.0 + normalizedSociability); // Larger sigma for high sociability, smaller for low sociability

                            // Gaussian influence based on distance and sigma
                            double gaussianInfluence = Math.Exp(-(distanceToClosestPoint * distanceToClosestPoint) / (2 * sigma * sigma));

                            // Sociability contributes to the scaling of attraction strength
                            double weightedInfluence = gaussianInfluence * (1.0 + sociabilityWeightFactor * normalizedSociability);

                            // Accumulate the influence from this program
                            totalInfluence += weightedInfluence;
                        }
                    }
                }

                // Precompute the tuple key
                Tuple<Point3d, Point3d> edgeKey = new Tuple<Point3d, Point3d>(curve.PointAtStart, curve.PointAtEnd);
                // The key follows the curve's own start and end, which exist in _EdgeWeights
                // because each curve was built from a pair that AddEdge registered.
                double originalWeight = _EdgeWeights[edgeKey]; // Retrieve the precomputed edge weight

                // Smooth and normalize influence
                double influenceFactor = originalWeight;
                if (totalInfluence > 0) // Affect the weights only if influence exists
                {
                    // A logistic curve centred on smoothingOffset. A total of 3 with offset 3
                    // gives 0.5 and smoothed 0.5, so with factor 0.4 influenceFactor becomes 0.8
                    // of the original weight.
                    double clampedInfluence = 1.0 / (1.0 + Math.Exp(-totalInfluence + smoothingOffset));
                    double smoothedInfluence = 1.0 - clampedInfluence;

                    // Apply sociability-weighted influence
                    influenceFactor = originalWeight * (1.0 - smoothedInfluence * sociabilityWeightFactor);
                }

                // Normalize by reducing weights for the rest of the network
                double normalizedWeight = originalWeight * (1.0 - sociabilityWeightFactor);

                // Ensure normalized weight is never negative or zero
                if (normalizedWeight <= 0)
                {
                    // A factor of 1 or more would make the floor weight zero or negative, so it is
                    // replaced by 0.1.
                    normalizedWeight = 0.1;
                }
                lock (_EdgeWeights)
                {
                    // The larger of the two wins: in the example above, max(0.8, 0.6) times the
                    // original. Only the start-to-end key changes, and the reverse key changes
                    // only if some curve runs the other way.
                    _EdgeWeights[edgeKey] = Math.Max(influenceFactor, normalizedWeight);
                }
            });
            // Parallel.For returns after all iterations finish, so the tree is no longer in use
            // here.
            rtree.Dispose();
        }

        /// <summary>
        /// Looks up the weight in the given direction first and falls back to the reverse key. It
        /// throws if neither order is stored.
        /// </summary>
        internal double GetEdgeWeight(Point3d startPt, Point3d endPt)
        {
            Tuple<Point3d, Point3d> edge = new Tuple<Point3d, Point3d>(startPt, endPt);
            if (!_EdgeWeights.ContainsKey(edge))
            {
                Tuple<Point3d, Point3d> edge2 = new Tuple<Point3d, Point3d>(endPt, startPt);
                if (!_EdgeWeights.ContainsKey(edge2))
                {
                    throw new InvalidOperationException("Edge not found in the graph.");
                }
                return _EdgeWeights[edge2];
            }
            return _EdgeWeights[edge];
        }


        /// <summary>
        /// Returns the stored adjacency list itself, so a caller that modifies it changes the
        /// graph.
        /// </summary>
        internal List<Point3d> GetNeighbors(Point3d node)
        {
            if (!_AdjMatrix.ContainsKey(node))
            {
                throw new InvalidOperationException("Node not found in the graph.");
            }

            return _AdjMatrix[node];
        }

        /// <summary>
        /// Linear scan for the unsettled node with the smallest distance; ties go to the first key
        /// enumerated. The strict comparison means a node still at MaxValue is never picked.
        /// </summary>
        private Point3d GetClosestUnvisitedNode(Dictionary<Point3d, double> distances, HashSet<Point3d> visited)
        {
            Point3d closestNode = Point3d.Unset; // unset when no unvisited node can be reached
            double minDistance = double.MaxValue;
            foreach (var node in distances.Keys)
            {
                if (!visited.Contains(node) && distances[node] < minDistance)
                {
                    closestNode = node;
                    minDistance = distances[node];
                }
            }
            return closestNode;
        }

        public override string ToString()
        {
            return "H.I.V.E. Path Network";
        }

    }
}

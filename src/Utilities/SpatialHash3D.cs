/*
 * Insert files each agent under the cell of its location at that moment, and Query scans the cells
 * overlapped by the cube of side twice the radius around the agent, keeping those within the
 * radius by exact distance. Cells are not updated when agents move, so a caller must Clear and
 * Insert again for Query to see moved agents.
 */
using HIVE.CustomObjectClasses;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace HIVE.Utilities
{
    // A uniform grid of cubic cells hashing agents by their current location, for neighbour queries
    public class SpatialHash3D
    {
        private readonly double _CellSize;
        /// <summary>
        /// Only cells that have received an agent have a list; Query skips absent keys.
        /// </summary>
        private readonly Dictionary<long, List<HIVE_Physics_AgentInstance>> _Cells = new Dictionary<long, List<HIVE_Physics_AgentInstance>>();

        internal SpatialHash3D(double cellSize)
        {
            _CellSize = cellSize;
        }

        internal void Clear()
        {
            _Cells.Clear();
        }

        internal void Insert(HIVE_Physics_AgentInstance agent)
        {
            Point3d location = agent._CurrentLocation;
            long key = GetKey(CellIndex(location.X), CellIndex(location.Y), CellIndex(location.Z));
            if (!_Cells.TryGetValue(key, out List<HIVE_Physics_AgentInstance> cell))
            {
                cell = new List<HIVE_Physics_AgentInstance>();
                _Cells.Add(key, cell);
            }
            cell.Add(agent);
        }

        // Returns the other agents within the radius of the agent
        internal List<HIVE_Physics_AgentInstance> Query(HIVE_Physics_AgentInstance agent, double radius)
        {
            List<HIVE_Physics_AgentInstance> neighbors = new List<HIVE_Physics_AgentInstance>();
            Point3d location = agent._CurrentLocation;

            // With a cell size of 2, x = 3.5 and radius 1, the range is CellIndex(2.5) = 1 to
            // CellIndex(4.5) = 2, so two cells are scanned on x.
            int minX = CellIndex(location.X - radius), maxX = CellIndex(location.X + radius);
            int minY = CellIndex(location.Y - radius), maxY = CellIndex(location.Y + radius);
            int minZ = CellIndex(location.Z - radius), maxZ = CellIndex(location.Z + radius);

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    for (int z = minZ; z <= maxZ; z++)
                    {
                        if (!_Cells.TryGetValue(GetKey(x, y, z), out List<HIVE_Physics_AgentInstance> cell)) continue;

                        foreach (HIVE_Physics_AgentInstance other in cell)
                        {
                            // The reference check leaves the agent itself out; the test is
                            // inclusive, so an agent exactly at the radius counts.
                            if (other != agent && location.DistanceTo(other._CurrentLocation) <= radius)
                            {
                                neighbors.Add(other);
                            }
                        }
                    }
                }
            }
            return neighbors;
        }

        /// <summary>
        /// Math.Floor rather than a plain cast, so -0.5 with a cell size of 2 falls in cell -1
        /// instead of sharing cell 0 with 0.5.
        /// </summary>
        private int CellIndex(double coordinate) => (int)Math.Floor(coordinate / _CellSize);

        // Packs the three cell indices into one key, 21 bits each
        private static long GetKey(int x, int y, int z) => ((long)(x & 0x1FFFFF) << 42) | ((long)(y & 0x1FFFFF) << 21) | (long)(z & 0x1FFFFF);
    }
}

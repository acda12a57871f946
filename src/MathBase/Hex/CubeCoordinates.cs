using System;
using System.Collections.Generic;
using UnityEngine;

namespace MathBase.Hex
{
    /// <summary>
    /// Cube coordinates in the (x, z, y) layout Convert uses; the three components sum to zero.
    /// </summary>
    public class CubeCoordinates
    {
        public delegate bool ObstacleDelegate(int3 center, int radius, int3 cubeCoord, object[] args);

        static readonly int[][] directions =
        {
            new int[] { 1, -1, 0 }, new int[] { 1, 0, -1 }, new int[] { 0, 1, -1 },
            new int[] { -1, 1, 0 }, new int[] { -1, 0, 1 }, new int[] { 0, -1, 1 }
        };

        /// <summary>
        /// Rounds fractional cube coordinates to the nearest hex.
        /// </summary>
        public static int3 HexRound(Vector3 cube)
        {
            int rx = Mathf.RoundToInt(cube.x);
            int ry = Mathf.RoundToInt(cube.y);
            int rz = Mathf.RoundToInt(cube.z);

            float dx = Mathf.Abs(rx - cube.x);
            float dy = Mathf.Abs(ry - cube.y);
            float dz = Mathf.Abs(rz - cube.z);

            // The component that moved most in rounding is rebuilt from the other two, so the sum
            // stays zero.
            if (dx > dy && dx > dz) rx = -ry - rz;
            else if (dy > dz) ry = -rx - rz;
            else rz = -rx - ry;

            return new int3(rx, ry, rz);
        }

        public static int Distance(int3 a, int3 b)
        {
            return (Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y) + Math.Abs(a.z - b.z)) / 2;
        }

        /// <summary>
        /// Cells reached from center by neighbour steps, at most radius away, never through a cell
        /// isObstacle marks (args go to it as they are). Only cells whose direction from center, in
        /// the CubeToWorld plane, lies within halfAngle radians of angle count, so (0, PI) is the
        /// full circle; includeObstacles also returns the obstacle cells met at the edge.
        /// </summary>
        public static int3[] FieldOfView(int3 center, float angle, float halfAngle, int radius, bool includeObstacles,
                                         ObstacleDelegate isObstacle, params object[] args)
        {
            List<int3> field = new List<int3>();
            HashSet<int3> seen = new HashSet<int3>();
            Queue<int3> open = new Queue<int3>();
            Vector2 origin = Convert.CubeToWorld(center, 1);

            seen.Add(center);
            open.Enqueue(center);

            while (open.Count > 0)
            {
                int3 cell = open.Dequeue();

                if (isObstacle(center, radius, cell, args))
                {
                    if (includeObstacles) field.Add(cell);
                    continue;
                }

                field.Add(cell);

                for (int i = 0; i < directions.Length; i++)
                {
                    int3 next = new int3(cell.x + directions[i][0], cell.y + directions[i][1], cell.z + directions[i][2]);

                    if (Distance(center, next) > radius || !seen.Add(next)) continue;

                    Vector2 d = Convert.CubeToWorld(next, 1) - origin;
                    double off = Math.IEEERemainder(Math.Atan2(d.y, d.x) - angle, 2 * Math.PI);

                    if (Math.Abs(off) <= halfAngle + 1e-4) open.Enqueue(next);
                }
            }

            return field.ToArray();
        }
    }
}

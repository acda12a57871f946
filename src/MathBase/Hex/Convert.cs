/*
 * Converts hex-grid coordinates between offset, cube, axial and 2D world forms for a flat-top
 * layout in which odd columns are shifted by half a hex. Cube values are built as (x, z, y): the
 * second component holds the axial row and the third holds -x-row, so CubeToAxial and the world
 * formulas read only the first two components. WorldToCube inverts AxialToWorld and rounds through
 * CubeCoordinates.HexRound.
 */
using UnityEngine;

namespace MathBase.Hex
{
    public class Convert
    {
        public static int3 OffsetToCube(int2 offsetCoord)
        {
            int x = offsetCoord.x;
            // Subtracting x & 1 before halving keeps the division exact for negative columns too;
            // offset (3, 2) gives x 3, row 2 - 1 = 1 and cube (3, 1, -4), which CubeToOffset maps
            // back to (3, 2).
            int z = offsetCoord.y - ((offsetCoord.x - (offsetCoord.x & 1)) / 2);
            int y = -x - z;

            return new int3(x, z, y);
        }

        public static int2 CubeToOffset(int3 cubeCoord)
        {
            return new int2(cubeCoord.x, cubeCoord.y + ((cubeCoord.x - (cubeCoord.x & 1)) / 2));
        }

        public static int2 CubeToAxial(int3 cubeCoord)
        {
            return new int2(cubeCoord.x, cubeCoord.y);
        }

        public static Vector2 CubeToAxial(Vector3 cubeCoord)
        {
            return new Vector2(cubeCoord.x, cubeCoord.y);
        }

        public static int3 AxialToCube(int2 axialCoord)
        {
            int x = axialCoord.x;
            int z = axialCoord.y;
            int y = -x - z;

            return new int3(x, z, y);
        }

        public static Vector3 AxialToCube(Vector2 axialCoord)
        {
            float x = axialCoord.x;
            float z = axialCoord.y;
            float y = -x - z;

            return new Vector3(x, z, y);
        }

        public static Vector2 AxialToWorld(int2 axialCoord, float size)
        {
            // Columns sit 1.5·size apart and rows √3·size apart, with each column shifted by half
            // a row per step of x; axial (2, 1) with size 1 gives (3, about 3.46).
            return new Vector2(1.5f * size * axialCoord.x, Mathf.Sqrt(3) * size * (axialCoord.x / 2f + axialCoord.y));
        }

        public static Vector2 CubeToWorld(int3 cubeCoord, float size)
        {
            return new Vector2(1.5f * size * cubeCoord.x, Mathf.Sqrt(3) * size * (cubeCoord.x / 2f + cubeCoord.y));
        }

        public static Vector2 OffsetToWorld(int2 offsetCoord, float size)
        {
            return new Vector2(1.5f * size * offsetCoord.x,
                               Mathf.Sqrt(3) * size *
                               (offsetCoord.y + (offsetCoord.x & 1) / 2.0f));
        }

        public static int3 WorldToCube(Vector2 worldCoord, float size)
        {
            // This is the inverse of the AxialToWorld matrix: world (3, 3.46) with size 1 returns
            // axial (2, 1) before rounding.
            Vector2 axial = new Vector2((2f / 3f * worldCoord.x) / size,
                                         (-1f / 3f * worldCoord.x + Mathf.Sqrt(3) / 3 * worldCoord.y) / size);

            return CubeCoordinates.HexRound(AxialToCube(axial));
        }
    }
}

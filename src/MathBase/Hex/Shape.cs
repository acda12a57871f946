/*
 * Maps hex corner and edge indices to angles in radians and back, places vertices around a center,
 * and gives hex dimensions from the corner radius size. Angles count from the +z axis toward +x,
 * because GetVertex uses sine for x and cosine for z.
 */
using UnityEngine;

namespace MathBase.Hex
{
    public class Shape
    {
        /// <summary>
        /// Zero rotation = flat top hexagon.
        /// </summary>
        public static float CornerToAngle(int corner)
        {
            return ((Mathf.PI / 3.0f) * (corner + 0.5f));
        }

        public static float EdgeToAngle(int edge)
        {
            return ((Mathf.PI / 3.0f) * edge);
        }

        public static int AngleToCorner(float radians)
        {
            // This inverts CornerToAngle: π/2 gives 1.5 - 0.5 = 1, which is corner 1, and ClampMod
            // folds negative or large angles into 0 to 5.
            return Misc.ClampMod(Mathf.RoundToInt((3 * radians / Mathf.PI) - 0.5f), 6);
        }

        public static int AngleToEdge(float radians)
        {
            return Misc.ClampMod(Mathf.RoundToInt((3 * radians / Mathf.PI)), 6);
        }

        public static Vector3 GetVertex(Vector3 center, float angle, float size)
        {
            return new Vector3(center.x + size * Mathf.Sin(angle), center.y, center.z + size * Mathf.Cos(angle));
        }

        public static float Width(float size)
        {
            return size * 2;
        }

        public static float HorizontalDistance(float size)
        {
            // This gives 1.5·size, the column spacing Convert's world formulas use, while Height
            // gives √3·size, the row spacing.
            return Width(size) * 3.0f / 4.0f;
        }

        public static float Height(float size)
        {
            return Width(size) * Mathf.Sqrt(3) / 2.0f;
        }

        public static float VerticalDistance(float size)
        {
            return Height(size);
        }
    }
}

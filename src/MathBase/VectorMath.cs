/*
 * Builds 3×3 rotation matrices about the X, Y or Z axis from an angle in degrees and applies them
 * to Vector3 values as a matrix-times-column product. ApplyRotationMatrix is an extension method
 * that makes a new matrix on every call, and RotateY is a shorthand for the Y axis.
 */
using UnityEngine;

namespace MathBase
{
    public static class VectorMath
    {
        public enum Axis { X = 0, Y = 1, Z = 2 };

        public static float[][] RotationMatrix(float angle, Axis axis)
        {
            // The angle is converted from degrees once and used for both cos and sin.
            float radians = angle * Mathf.Deg2Rad;
            float cos = Mathf.Cos(radians);
            float sin = Mathf.Sin(radians);

            switch (axis)
            {
                case Axis.X:
                    {
                        return new float[][]
                    {
                        new float[] { 1, 0, 0 },
                        new float[] { 0, cos, -sin },
                        new float[] { 0, sin, cos }
                    };
                    }

                case Axis.Y:
                    {
                        return new float[][]
                    {
                        new float[] { cos, 0, sin },
                        new float[] { 0, 1, 0 },
                        new float[] { -sin, 0, cos }
                    };
                    }

                case Axis.Z:
                // Any value outside the enum, such as a cast integer, falls through to the Z
                // rotation.
                default:
                    {
                        return new float[][]
                    {
                        new float[] { cos, -sin, 0 },
                        new float[] { sin, cos, 0},
                        new float[] { 0, 0, 1 }
                    };
                    }
            }
        }

        public static Vector3 ApplyRotationMatrix(this Vector3 from, float angle, Axis axis)
        {
            float[][] matrix = RotationMatrix(angle, axis);

            // Each output component is one matrix row dotted with the input; rotating (1, 0, 0) by
            // 90 degrees about Y gives about (0, 0, -1), since cos comes out only near 0.
            return new Vector3
                (matrix[0][0] * from.x + matrix[0][1] * from.y + matrix[0][2] * from.z,
                 matrix[1][0] * from.x + matrix[1][1] * from.y + matrix[1][2] * from.z,
                 matrix[2][0] * from.x + matrix[2][1] * from.y + matrix[2][2] * from.z);
        }

        public static Vector3 RotateY(Vector3 from, float angle)
        {
            return ApplyRotationMatrix(from, angle, Axis.Y);
        }
    }
}

/*
 * Builds point sets along an Archimedean spiral and measures its arc length. Points spreads
 * samples evenly by angle, starting at the origin and ending at the full radius after the
 * requested turns; the Magnitude overloads give the closed-form length from the origin, or between
 * two angles as a difference of the two.
 */
using UnityEngine;

namespace MathBase
{
    public class ArchimedeanSpiral
    {
        public static Vector2[] Points(int pointsCount, float volutesCount, float radius)
        {
            // pointsCount must be at least 1, since the origin is stored before the loop runs.
            Vector2[] points = new Vector2[pointsCount];

            int count = 0;

            points[count++] = Vector2.zero;

            // This is the total sweep in degrees, and radialShiftPerAngle makes the radius grow
            // linearly so the last point lands exactly at radius; 4 points and 1 volute give 120
            // degree steps with radii radius/3, 2·radius/3 and radius.
            float angle = 360 * volutesCount;

            float radialShiftPerAngle = radius / angle;

            float angleStep = angle / (pointsCount - 1);

            float spiralAngle = 0.0f;

            for (int i = 1; i < pointsCount; i++)
            {
                spiralAngle += angleStep;

                points[count++] = new Vector2(radialShiftPerAngle * spiralAngle * Mathf.Cos(Mathf.Deg2Rad * spiralAngle),
                                              radialShiftPerAngle * spiralAngle * Mathf.Sin(Mathf.Deg2Rad * spiralAngle));
            }

            return points;
        }

        public static float Magnitude(float radialShiftPerAngle, float angle)
        {
            // This is the arc length of r = a·θ from 0 to angle, with angle read in radians:
            // a/2·(θ√(θ²+1) + ln(θ + √(θ²+1))).
            float sqrt = Mathf.Sqrt(angle * angle + 1);

            return radialShiftPerAngle / 2 * (angle * sqrt + Mathf.Log(angle + sqrt));
        }

        public static float Magnitude(float radialShiftPerAngle, float angleFrom, float angleTo)
        {
            return Magnitude(radialShiftPerAngle, angleTo) - Magnitude(radialShiftPerAngle, angleFrom);
        }
    }
}

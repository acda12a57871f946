/*
 * Collects helpers for Unix timestamps, range checks, modulo and angle wrapping, two procedural
 * fillers for a jagged int1 map, bubble sorts and Fisher–Yates shuffles. GenerateGroups carves
 * clusters by running CubeCoordinates.FieldOfView from random empty cells, with
 * DetectObstacleOnGenerateGroups as its obstacle test and the map state passed through an object
 * array. MakeFractal grows existing filled cells across a coarse-to-fine grid. Both fillers index
 * the map as [x][y] in offset coordinates and write into it in place, and each randomized method
 * makes its own MathBase.Random.
 */
using MathBase.Hex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MathBase
{
    public class Misc
    {
        const int fixIterationsLimiter = 1000;

        public static int unixTimestampInt32
        {
            get
            {
                // This gives whole seconds since the Unix epoch, truncated toward zero.
                return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            }
        }

        public static double unixTimestampDouble
        {
            get
            {
                return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            }
        }

        public static bool IsInRange(int value, int min, int max)
        {
            // The range is half-open, so max is excluded, unlike the float overload, which
            // includes both ends.
            return value >= min && value < max;
        }

        public static bool IsInRange(float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        public static int ClampMod(int value, int limit)
        {
            // For a positive limit, this adds enough multiples of limit to make the value
            // non-negative before taking the remainder, giving 0 to limit-1: -7 with 6 adds 12 and
            // yields 5, and 7 adds nothing and yields 1.
            return (value + limit * ((-value / limit) + 1)) % limit;
        }

        public static float ClampAngle180(float angle)
        {
            // The remainder keeps the sign of the input, so values beyond 180 in size move one
            // turn toward zero: 270 becomes -90 and -270 becomes 90, and the result lies in -180
            // to 180.
            angle = angle % 360.0f;

            float sign = Mathf.Sign(angle);
            float absAngle = angle * sign;

            if (absAngle <= 180) return angle;
            return (absAngle - 360) * sign;
        }

        public static float ClampAngle360(float angle)
        {
            angle %= 360;

            // Negative remainders are shifted up one turn, so -90 becomes 270.
            if (angle < 0) return angle + 360;

            return angle;
        }

        static bool DetectObstacleOnGenerateGroups(int3 center, int radius, int3 cubeCoord, object[] args)
        {
            // The args order is fixed by the call in GenerateGroups: map, empty tag, map size,
            // jitter bound and random source.
            int1[][] map = (int1[][])args[0];
            int emptyTag = (int)args[1];
            int2 mapSize = (int2)args[2];
            int radiusVariance = (int)args[3];
            MathBase.Random rnd = (MathBase.Random)args[4];

            int2 offsetCoord = Hex.Convert.CubeToOffset(cubeCoord);

            // A cell counts as blocked when it lies off the map, is already non-empty, or is at
            // least the radius minus a fresh random jitter from the center; the jitter falls in 0
            // to radiusVariance-1 and makes each group's edge irregular.
            if (!IsInRange(offsetCoord.x, 0, mapSize.x) || !IsInRange(offsetCoord.y, 0, mapSize.y) || map[offsetCoord.x][offsetCoord.y] != emptyTag
                || CubeCoordinates.Distance(center, cubeCoord) >= (radius - rnd.Range(0, radiusVariance))) return true;

            return false;
        }

        public static void GenerateGroups(int1[][] map, int2 size, int emptyValue, int fillValue, int limitSquare, int radiusMin, int radiusMax, int radiusDifference)
        {
            MathBase.Random rnd = new MathBase.Random();
            int filledCount = 0;

            const int fractionCount = 3;

            int fractionTarget = 0;

            // The sign is dropped so the jitter bound is a non-negative span.
            radiusDifference = radiusDifference < 0 ? radiusDifference * -1 : radiusDifference;

            // Candidate seeds are only the cells that are empty at the start, and cells are taken
            // out of this list as groups fill them.
            List<int2> emptyCells = new List<int2>();

            for (int i = 0; i < size.x; i++)
            {
                for (int j = 0; j < size.y; j++)
                {
                    if (map[i][j] != emptyValue) continue;
                    emptyCells.Add(new int2(i, j));
                }
            }

            for(int fraction = 0; fraction < fractionCount; fraction++)
            {
                // limitSquare is split in three with integer division, so 100 gives targets 33, 66
                // and 99, and the remainder is never counted.
                fractionTarget = (fraction + 1) * (limitSquare / fractionCount);

                // The radius shrinks linearly from radiusMax to radiusMin across the fractions, so
                // early groups are large and later ones small; min 2 and max 6 give 6, 4 and 2.
                int currentRadiusMax = Mathf.Clamp(radiusMax - fraction * (radiusMax - radiusMin) / (fractionCount - 1), radiusMin, radiusMax);

                // Each pass seeds one group, and the loop ends once the fraction's target is met
                // or no candidates remain.
                while (filledCount < fractionTarget && emptyCells.Count > 0)
                {
                    int2 vertex = emptyCells[rnd.Range(0, emptyCells.Count)];
                    int3 cube = Hex.Convert.OffsetToCube(vertex);

                    // The jitter bound is capped at the current radius so the radius minus the
                    // jitter stays at least 1.
                    int3[] field = CubeCoordinates.FieldOfView(cube, 0, Mathf.PI, currentRadiusMax, false,
                                                               DetectObstacleOnGenerateGroups, 
                                                               map, emptyValue, size, radiusDifference > currentRadiusMax ? currentRadiusMax : radiusDifference, rnd);

                    for (int i = 0; i < field.Length; i++)
                    {
                        int2 cell = Hex.Convert.CubeToOffset(field[i]);

                        emptyCells.Remove(cell);

                        map[cell.x][cell.y] = new int1(fillValue);

                        // filledCount stops at the target, so a group that spills past it still
                        // fills all its cells, but the excess is not counted.
                        if (filledCount < fractionTarget)
                            filledCount++;
                    }
                }
            }
        }

        static void MakeFractal(int step, int1[][] map, int2 size, int fillValue, int emptyValue, int limit,
                               ref int count)
        {
            MathBase.Random rnd = new MathBase.Random();
            bool limitReached = false;

            // Each level visits grid points that are step apart, and an empty point copies a
            // filled neighbour chosen at random at +0 or +step on each axis, wrapping at the map
            // edges; this spreads filled areas from the coarse grid down to single cells.
            for (int x = 0; x < size.x; x += step)
            {
                for (int y = 0; y < size.y; y += step)
                {
                    if (map[x][y] != emptyValue) continue;

                    int newX = (x + (rnd.Range(0f, 1f) < 0.5f ? 0 : step));
                    int newY = (y + (rnd.Range(0f, 1f) < 0.5f ? 0 : step));

                    newX %= size.x;
                    newY %= size.y;

                    // When both offsets are 0, the chosen cell is the empty cell itself, which is
                    // skipped here.
                    if (map[newX][newY] != fillValue) continue;

                    map[x][y] = map[newX][newY];
                    count++;

                    if (count >= limit)
                    {
                        limitReached = true;
                        break;
                    }
                }

                if (limitReached) break;
            }

            // The step is halved until it reaches 1 (for example 8, 4, 2, 1), and recursion stops
            // early once count, which is shared with the caller by reference, reaches limit.
            if (step > 1 && count < limit)
                MakeFractal(step >> 1, map, size, fillValue, emptyValue, limit, ref count);
        }

        public static void MakeFractal(int step, int1[][] map, int2 size, int fillValue, int emptyValue, int limit)
        {
            int count = 0;

            // Existing filled cells count toward limit, so limit is a total rather than the number
            // of new cells, and with no filled cells at all nothing can spread.
            for (int x = 0; x < size.x; x++)
                for (int y = 0; y < size.y; y++)
                    if (map[x][y] == fillValue)
                        count++;

            if (count < limit) MakeFractal(step, map, size, fillValue, emptyValue, limit, ref count);
        }

        public static void BubbleSort(List<int> list, bool byIncreasing)
        {
            if (list.Count < 2) return;

            bool swapped = true;

            // Full passes repeat until one makes no swap, and equal values are never swapped, so
            // the sort is stable.
            while (swapped)
            {
                swapped = false;

                for (int i = 1; i < list.Count; i++)
                {
                    if ((byIncreasing && list[i] < list[i - 1])
                        || (!byIncreasing && list[i] > list[i - 1]))
                    {
                        int tmp = list[i];
                        list[i] = list[i - 1];
                        list[i - 1] = tmp;

                        swapped = true;
                    }
                }
            }
        }

        public static void BubbleSort(List<int> list, List<int> associated, bool byIncreasing)
        {
            if (list.Count < 2) return;

            bool swapped = true;

            while (swapped)
            {
                swapped = false;

                for (int i = 1; i < list.Count; i++)
                {
                    // associated is permuted in lockstep with list and must be at least as long as
                    // it.
                    if ((byIncreasing && list[i] < list[i - 1])
                        || (!byIncreasing && list[i] > list[i - 1]))
                    {
                        int tmp = list[i];
                        list[i] = list[i - 1];
                        list[i - 1] = tmp;

                        tmp = associated[i];
                        associated[i] = associated[i - 1];
                        associated[i - 1] = tmp;

                        swapped = true;
                    }
                }
            }
        }

        public static void Shuffle(int[] arr)
        {
            MathBase.Random rnd = new MathBase.Random();

            // This is a Fisher–Yates shuffle: the upper bound of Range is exclusive, so j lies in
            // 0 to i, including i itself.
            for (int i = arr.Length - 1; i > 0; i--)
            {
                int j = rnd.Range(0, i + 1);

                int tmp = arr[i];
                arr[i] = arr[j];
                arr[j] = tmp;
            }
        }

        public static void Shuffle(List<int> list)
        {
            MathBase.Random rnd = new MathBase.Random();

            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rnd.Range(0, i + 1);

                int tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        public static void Shuffle(List<int> list, List<int> associated)
        {
            // With no associated list, this falls back to the single-list shuffle.
            if (associated == null)
            {
                Shuffle(list);
                return;
            }

            MathBase.Random rnd = new MathBase.Random();

            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rnd.Range(0, i + 1);

                int tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;

                tmp = associated[i];
                associated[i] = associated[j];
                associated[j] = tmp;
            }
        }

        public static int[] ShuffleSequence(int start, int end)
        {
            // Bounds are inclusive and may come in either order, so (5, 2) yields the four values
            // 2 to 5 in random order.
            if (start > end)
            {
                int tmp = start;
                start = end;
                end = tmp;
            }

            int count = end - start + 1;

            int[] arr = new int[count];

            for (int i = 0; i < count; i++)
                arr[i] = start + i;

            Shuffle(arr);

            return arr;
        }
    }
}

/*
 * Unit tests for the MathBase helpers: hex coordinate conversions and hex shape geometry, a
 * field-of-view flood over cube coordinates, Archimedean spiral points and arc length, shuffles,
 * sorts and angle wraps, random grid growth, the int1 wrapper, and binary save and load of grids.
 * The Near overloads compare floats within an absolute 1e-3, component by component for vectors.
 * Map and Count build and tally grids indexed as map[x][y]. The serialization test works in its
 * own temporary directory and deletes it in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MathBase;
using UnityEngine;
using Xunit;
using Cube = MathBase.Hex.CubeCoordinates;
using HexConvert = MathBase.Hex.Convert;
using Shape = MathBase.Hex.Shape;

public class MathBaseTests
{
    static void Near(float expected, float actual) { Assert.InRange(actual, expected - 1e-3f, expected + 1e-3f); }
    static void Near(Vector2 e, Vector2 a) { Near(e.x, a.x); Near(e.y, a.y); }
    static void Near(Vector3 e, Vector3 a) { Near(e.x, a.x); Near(e.y, a.y); Near(e.z, a.z); }
    /// <summary>
    /// C passes its three arguments to int3 in the order given, so C(2, -1, -1) is new int3(2, -1,
    /// -1).
    /// </summary>
    static int3 C(int x, int z, int y) { return new int3(x, z, y); }

    [Fact]
    public void HexConversionsRoundTripThroughCubeAxialAndWorld()
    {
        // The offsets mix even and odd, positive and negative values, so every conversion is
        // checked on both signs.
        foreach (var o in new[] { new int2(0, 0), new int2(3, 2), new int2(4, 1), new int2(-3, -2), new int2(-4, 5) })
        {
            int3 c = HexConvert.OffsetToCube(o);
            // Valid cube coordinates always sum to zero.
            Assert.Equal(0, c.x + c.y + c.z);
            Assert.Equal(o, HexConvert.CubeToOffset(c));
            Assert.Equal(c, HexConvert.AxialToCube(HexConvert.CubeToAxial(c)));
            Near(HexConvert.CubeToWorld(c, 2f), HexConvert.OffsetToWorld(o, 2f));
            Near(HexConvert.CubeToWorld(c, 2f), HexConvert.AxialToWorld(HexConvert.CubeToAxial(c), 2f));
            // The world point is nudged by (0.3, -0.4) at size 2 and must still round back to the
            // same cell, so WorldToCube snaps to the nearest cell rather than needing an exact
            // centre.
            Assert.Equal(c, HexConvert.WorldToCube(HexConvert.OffsetToWorld(o, 2f) + new Vector2(0.3f, -0.4f), 2f));
        }
        // The expected distances equal half the summed absolute differences: (2+1+1)/2 = 2 here
        // and (2+3+1)/2 = 3 on the next line.
        Assert.Equal(2, Cube.Distance(C(0, 0, 0), C(2, -1, -1)));
        Assert.Equal(3, Cube.Distance(C(1, -1, 0), C(-1, 2, -1)));
    }

    [Fact]
    public void HexRoundRebuildsWhicheverComponentRoundedFurthest()
    {
        // (0.45, 0.35, -0.8) rounds to (0, 0, -1), which sums to -1; the rounding errors are 0.45,
        // 0.35 and 0.2, so the first component is rebuilt as -(0 + -1) = 1.
        Assert.Equal(C(1, 0, -1), Cube.HexRound(new Vector3(0.45f, 0.35f, -0.8f)));
        // Swapping the first two values moves the largest error to the second component, which
        // becomes 1.
        Assert.Equal(C(0, 1, -1), Cube.HexRound(new Vector3(0.35f, 0.45f, -0.8f)));
        // (-0.8, 0.35, 0.45) rounds to (-1, 0, 0); the third component has the largest error
        // (0.45) and is rebuilt as 1.
        Assert.Equal(C(-1, 0, 1), Cube.HexRound(new Vector3(-0.8f, 0.35f, 0.45f)));
    }

    [Fact]
    public void HexShapeAnglesSizesAndVertices()
    {
        for (int i = 0; i < 6; i++)
        {
            // For each of the six indices, converting to an angle and back must return the same
            // index.
            Assert.Equal(i, Shape.AngleToCorner(Shape.CornerToAngle(i)));
            Assert.Equal(i, Shape.AngleToEdge(Shape.EdgeToAngle(i)));
        }
        // A negative angle wraps around: -π/3 maps to edge 5.
        Assert.Equal(5, Shape.AngleToEdge(-Mathf.PI / 3));
        // Adding two full turns (4π) must not change the corner found.
        Assert.Equal(2, Shape.AngleToCorner(Shape.CornerToAngle(2) + 4 * Mathf.PI));
        Near(4f, Shape.Width(2f));
        // At size 1 the column spacing is 1.5 and the row spacing is √3, about 1.7320508.
        Near(1.5f, Shape.HorizontalDistance(1f));
        Near(1.7320508f, Shape.VerticalDistance(1f));
        // Columns of the world layout sit HorizontalDistance apart, rows VerticalDistance apart.
        Near(new Vector2(Shape.HorizontalDistance(1f), Shape.VerticalDistance(1f) / 2),
             HexConvert.OffsetToWorld(new int2(1, 0), 1f));
        // At angle 0 with radius 2 the vertex moves +2 along z, and at π/2 it moves +2 along x; y
        // stays 2, so vertices lie in the x–z plane.
        Near(new Vector3(1, 2, 5), Shape.GetVertex(new Vector3(1, 2, 3), 0f, 2f));
        Near(new Vector3(3, 2, 3), Shape.GetVertex(new Vector3(1, 2, 3), Mathf.PI / 2, 2f));
    }

    [Fact]
    public void HexVerticesHoldSixCornersAndACenter()
    {
        var v = new HexVertices();
        v.SetVertex(5, 42);
        v.SetCenterVertex(7);
        // Corner slots that were never set read -1.
        Assert.Equal(new[] { -1, -1, -1, -1, -1, 42 }, Enumerable.Range(0, 6).Select(v.GetVertex));
        Assert.Equal(7, v.GetCenterVertex());
        // Only indices 0 to 5 are valid corners; 6 and -1 both throw.
        Assert.Throws<System.IndexOutOfRangeException>(() => v.GetVertex(6));
        Assert.Throws<System.IndexOutOfRangeException>(() => v.SetVertex(-1, 0));
    }

    [Fact]
    public void FieldOfViewFloodsTheRadiusAndForwardsArgs()
    {
        int3 center = C(3, -1, -2);
        // The arguments are centre, direction 0, half-angle π (the full circle), radius 2, no
        // obstacle cells in the result, the delegate, and then extra arguments that are passed
        // unchanged to every delegate call.
        var field = Cube.FieldOfView(center, 0, Mathf.PI, 2, false, (c, r, cube, args) =>
        {
            Assert.Equal(center, c);
            Assert.Equal(2, r);
            Assert.Equal(new object[] { "map", 9 }, args);
            return false;
        }, "map", 9);
        // A radius of 2 holds 1 + 6 + 12 = 19 cells, with no duplicates.
        Assert.Equal(19, field.Length);
        Assert.Equal(19, field.Distinct().Count());
        Assert.All(field, f => Assert.InRange(Cube.Distance(center, f), 0, 2));
    }

    [Fact]
    public void FieldOfViewStopsAtObstaclesAndReturnsThemOnlyWhenAsked()
    {
        // Every neighbour of the centre counts as an obstacle, which walls the centre in
        // completely.
        Cube.ObstacleDelegate ring = (c, r, cube, args) => Cube.Distance(c, cube) == 1;
        // With false, obstacle cells are left out and nothing past them is reached, so only the
        // centre remains.
        Assert.Equal(new[] { C(0, 0, 0) }, Cube.FieldOfView(C(0, 0, 0), 0, Mathf.PI, 3, false, ring));
        var withWalls = Cube.FieldOfView(C(0, 0, 0), 0, Mathf.PI, 3, true, ring);
        // With true, the six walls join the centre (1 + 6 = 7), and still nothing beyond distance
        // 1 appears.
        Assert.Equal(7, withWalls.Length);
        Assert.All(withWalls, f => Assert.InRange(Cube.Distance(C(0, 0, 0), f), 0, 1));
    }

    [Fact]
    public void FieldOfViewConeWrapsAroundPi()
    {
        // Pointing at -x with a half-angle of about 34 degrees: the cells at 150, 180 and 210 degrees.
        var field = Cube.FieldOfView(C(0, 0, 0), Mathf.PI, 0.6f, 2, false, (c, r, cube, args) => false);
        // All six cells have x <= 0, and the cone reaches the distance-2 cell C(-2, 1, 1).
        Assert.Equal(6, field.Length);
        Assert.All(field, f => Assert.True(f.x <= 0));
        Assert.Contains(C(-2, 1, 1), field);
    }

    [Fact]
    public void SpiralPointsAndArcLength()
    {
        // The expected points lie a quarter turn apart, with the radius growing by 2.5 at each
        // step until it reaches 10 after one full turn.
        Vector2[] p = ArchimedeanSpiral.Points(5, 1f, 10f);
        Assert.Equal(5, p.Length);
        Near(Vector2.zero, p[0]);
        Near(new Vector2(0, 2.5f), p[1]);
        Near(new Vector2(-5, 0), p[2]);
        Near(new Vector2(10, 0), p[4]);

        // Closed form against the summed chords of r = a * theta from 0 to 2 pi.
        float a = 0.5f, len = 0f;
        Vector2 prev = Vector2.zero;
        // 10000 chords approximate the length of r = 0.5θ from 0 to 2π; the closed form must match
        // within 1e-2.
        for (int i = 1; i <= 10000; i++)
        {
            float t = 2 * Mathf.PI * i / 10000;
            var q = new Vector2(a * t * Mathf.Cos(t), a * t * Mathf.Sin(t));
            len += Mathf.Sqrt((q - prev).sqrMagnitude);
            prev = q;
        }
        Assert.InRange(ArchimedeanSpiral.Magnitude(a, 2 * Mathf.PI), len - 1e-2f, len + 1e-2f);
        // The two-bound overload must equal the difference of the one-bound values, here from θ =
        // 1 to θ = 2.
        Near(ArchimedeanSpiral.Magnitude(a, 2f) - ArchimedeanSpiral.Magnitude(a, 1f), ArchimedeanSpiral.Magnitude(a, 1f, 2f));
    }

    [Fact]
    public void ShufflesKeepTheValuesAndTheirPartners()
    {
        // ShuffleSequence(5, 3) yields a permutation of 3, 4 and 5.
        var seq = Misc.ShuffleSequence(5, 3);
        Assert.Equal(new[] { 3, 4, 5 }, seq.OrderBy(x => x));
        var list = new List<int> { 1, 2, 3, 4, 5, 6 };
        var partners = list.Select(x => x * 10).ToList();
        // Partners are swapped in step with the list, so each partner stays ten times its value. A
        // null partner list is accepted on the next call.
        Misc.Shuffle(list, partners);
        Assert.Equal(list.Select(x => x * 10), partners);
        Misc.Shuffle(list, null);
        Assert.Equal(Enumerable.Range(1, 6), list.OrderBy(x => x));
    }

    [Fact]
    public void ShuffleReachesEveryOrder()
    {
        var seen = new HashSet<string>();
        // Up to 600 tries to see all 3! = 6 orders; the loop stops as soon as all six have
        // appeared.
        for (int i = 0; i < 600 && seen.Count < 6; i++)
        {
            var arr = new[] { 1, 2, 3 };
            Misc.Shuffle(arr);
            seen.Add(string.Join(",", arr));
        }
        Assert.Equal(6, seen.Count);
    }

    [Fact]
    public void SortsAndWrapsFollowTheirRanges()
    {
        var list = new List<int> { 3, 1, 2, 1 };
        var partners = new List<int> { 30, 10, 20, 11 };
        // A descending sort with partners: the two 1s keep partners 10 then 11, so equal keys keep
        // their order.
        Misc.BubbleSort(list, partners, false);
        Assert.Equal(new[] { 3, 2, 1, 1 }, list);
        Assert.Equal(new[] { 30, 20, 10, 11 }, partners);
        Misc.BubbleSort(list, true);
        Assert.Equal(new[] { 1, 1, 2, 3 }, list);

        // ClampMod with 6 maps -1→5, 7→1, -6→0, -13→5 and 12→0, so results always fall in 0..5.
        Assert.Equal(new[] { 5, 1, 0, 5, 0 }, new[] { -1, 7, -6, -13, 12 }.Select(v => Misc.ClampMod(v, 6)));
        // 540 wraps to 180 rather than -180, so ClampAngle180 returns values in (-180, 180];
        // ClampAngle360 maps -90 to 270 and 725 to 5.
        Assert.Equal(new[] { -90f, 170f, 180f, 10f }, new[] { 270f, -190f, 540f, 370f }.Select(Misc.ClampAngle180));
        Assert.Equal(new[] { 270f, 5f }, new[] { -90f, 725f }.Select(Misc.ClampAngle360));
        // The int overload excludes the upper bound, while the float overload includes it.
        Assert.False(Misc.IsInRange(5, 0, 5));
        Assert.True(Misc.IsInRange(5f, 0f, 5f));
    }

    /// <summary>
    /// Builds w columns of height h, with map[x][y] = value(x, y).
    /// </summary>
    static int1[][] Map(int w, int h, System.Func<int, int, int> value)
    {
        return Enumerable.Range(0, w).Select(x => Enumerable.Range(0, h).Select(y => new int1(value(x, y))).ToArray()).ToArray();
    }

    static int Count(int1[][] map, int value)
    {
        return map.Sum(col => col.Count(c => c.x == value));
    }

    [Fact]
    public void GenerateGroupsFillsEmptyCellsOnlyUpToTheTarget()
    {
        // Column 0 is taken (2); the rest is empty (0).
        var map = Map(8, 8, (x, y) => x == 0 ? 2 : 0);
        // Only the 56 empty cells may turn into 1: column 0 keeps its eight 2s, at least 30 cells
        // become 1, and all 64 cells stay 0, 1 or 2.
        Misc.GenerateGroups(map, new int2(8, 8), 0, 1, 30, 1, 3, 1);
        Assert.Equal(8, Count(map, 2));
        Assert.All(map[0], c => Assert.Equal(2, c.x));
        Assert.InRange(Count(map, 1), 30, 56);
        Assert.Equal(64, Count(map, 0) + Count(map, 1) + Count(map, 2));
    }

    [Fact]
    public void MakeFractalNeverGrowsPastTheLimit()
    {
        // Growth is random, so it is checked over five runs.
        for (int run = 0; run < 5; run++)
        {
            var map = Map(8, 8, (x, y) => x < 4 ? 1 : 0);
            // The left half already holds 32 cells of 1, which equals the limit, so nothing is
            // added.
            Misc.MakeFractal(1, map, new int2(8, 8), 1, 0, 32);
            Assert.Equal(32, Count(map, 1));

            map = Map(8, 8, (x, y) => x < 4 ? 1 : 0);
            // With a limit of 40, growth may add up to 8 cells, and every cell remains either 0 or
            // 1.
            Misc.MakeFractal(4, map, new int2(8, 8), 1, 0, 40);
            Assert.InRange(Count(map, 1), 32, 40);
            Assert.Equal(64, Count(map, 0) + Count(map, 1));
        }
    }

    [Fact]
    public void Int1ArithmeticAndComparisons()
    {
        var a = new int1(-7);
        // -7 / 2 gives -3, truncated toward zero; the comparisons below also accept plain ints on
        // the right.
        Assert.Equal(new int1(-3), a / 2);
        Assert.Equal(new int1(-14), a * 2);
        Assert.Equal(new int1(-4), a + new int1(3));
        Assert.Equal(new int1(-10), a - new int1(3));
        Assert.True(a < new int1(0) && a <= -7 && a >= -7 && a > -8 && a == -7 && a != 7);
        Assert.Throws<System.DivideByZeroException>(() => a / 0);
        // The comparer treats two int1 values of 4 as one key.
        Assert.Single(new HashSet<int1>(new[] { new int1(4), new int1(4) }, new int1.EqualityComparer_Int1()));
    }

    [Fact]
    public void Int1NullComparisons()
    {
        // int1 can hold null; every ordering comparison involving null is false, except
        // null-to-null equality and <=, >=.
        int1 none = null, one = new int1(1);
        Assert.True(none == null && none <= null && none >= null);
        Assert.False(none > null || none < null);
        Assert.False(one == none || one > none || one < none || one >= none || one <= none);
        Assert.True(one != none);
        // Equals is false for null and for a value of another type, even one that prints the same.
        Assert.False(one.Equals(null) || one.Equals("1"));
    }

    [Fact]
    public void IntGridsSaveAndLoadThroughAFile()
    {
        // A fresh GUID-named directory keeps runs from colliding.
        string dir = Path.Combine(Path.GetTempPath(), "mathbase-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string file = Path.Combine(dir, "grid.bin");
            int1[][][] grid3 = Enumerable.Range(0, 2).Select(i => Map(3, 4, (j, k) => i * 100 + j * 10 + k)).ToArray();
            int1[][] grid2 = Map(2, 3, (j, k) => j - k);
            using (var w = new BinaryWriter(File.Create(file)))
            {
                CustomSerialization.WriteBytes(w, grid3, true, true, true);
                CustomSerialization.WriteBytes(w, grid2, false, true);
                CustomSerialization.WriteBytes(w, new int2(5, -6));
                CustomSerialization.WriteBytes(w, new int3(7, 8, -15));
            }

            // The read targets are pre-sized to the written shapes and filled in place through
            // ref.
            int1[][][] back3 = Enumerable.Range(0, 2).Select(i => Map(3, 4, (j, k) => 0)).ToArray();
            int1[][] back2 = Map(2, 3, (j, k) => 0);
            int2 v2 = new int2(0, 0);
            int3 v3 = new int3(0, 0, 0);
            using (var r = new BinaryReader(File.OpenRead(file)))
            {
                CustomSerialization.ReadArrayOfInt1(r, ref back3, 0, 0, 0);
                CustomSerialization.ReadArrayOfInt1(r, ref back2, 2, 0);
                CustomSerialization.ReadInt2(r, ref v2);
                CustomSerialization.ReadInt3(r, ref v3);
                // The reads must consume exactly the bytes written, in the same order as the
                // writes.
                Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
            }
            Assert.Equal(grid3, back3);
            Assert.Equal(grid2, back2);
            Assert.Equal(new int2(5, -6), v2);
            Assert.Equal(new int3(7, 8, -15), v3);

            // A file cut short fails instead of loading a partial grid silently.
            File.WriteAllBytes(file, File.ReadAllBytes(file).Take(20).ToArray());
            using (var r = new BinaryReader(File.OpenRead(file)))
                Assert.Throws<EndOfStreamException>(() => CustomSerialization.ReadArrayOfInt1(r, ref back3, 0, 0, 0));
        }
        finally
        {
            // Runs even when an assertion fails, so no temporary files are left behind.
            Directory.Delete(dir, true);
        }
    }
}

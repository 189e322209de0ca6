/*
 * Tests shared library helpers: polygon triangulation, a sine and cosine approximation, byte-order
 * reversal, earliest-wins selection, two Newtonsoft.Json converters, and how a Primitives child's
 * transform follows its parent. Each test stands alone, and Area is the only helper shared among
 * them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using sollavex.Millefoglie;
using Xunit;

namespace Poison.Tests
{
    /// <summary>
    /// A minimal hierarchy for SubtypesConverter, in which Type carries the name of the concrete
    /// class to build.
    /// </summary>
    public abstract class LibShape { public string Type { get; set; } }
    public class LibCircle : LibShape { public float R { get; set; } }

    public class LibraryMathTests
    {
        /// <summary>
        /// The shoelace formula gives the signed area of the points in order; its sign follows the
        /// winding, so callers take Math.Abs. For the hexagon below the cross terms sum to 38,
        /// giving an area of 19.
        /// </summary>
        static float Area(params Vector2[] p) =>
            Enumerable.Range(0, p.Length).Sum(i => p[i].X * p[(i + 1) % p.Length].Y - p[(i + 1) % p.Length].X * p[i].Y) / 2;

        [Fact]
        public void Triangulator_ConcavePolygon()
        {
            // An arrow-like hexagon with two reflex corners, away from the origin.
            var poly = new[] { new Vector2(1, 1), new Vector2(7, 1), new Vector2(5, 3), new Vector2(7, 6), new Vector2(4, 4), new Vector2(1, 6) };
            var idx = poly.Triangulate();
            // n vertices give n - 2 triangles of three indices each, so 12 indices here.
            Assert.Equal((poly.Length - 2) * 3, idx.Length);
            // The absolute areas of the triangles must add up to the polygon's 19, to three
            // decimals.
            var sum = idx.Chunk(3).Sum(t => Math.Abs(Area(poly[t[0]], poly[t[1]], poly[t[2]])));
            Assert.Equal(Math.Abs(Area(poly)), sum, 3);
        }

        [Fact]
        public void CalcSinCos_MatchesMath()
        {
            // This covers several periods on either side of zero in steps of 0.05, and each result
            // must stay within 2e-4 of Math.Sin or Math.Cos.
            for (var a = -20f; a <= 20f; a += 0.05f)
            {
                var (sin, cos) = MathUtils.CalcSinCos(a);
                Assert.Equal(Math.Sin(a), sin, 2e-4);
                Assert.Equal(Math.Cos(a), cos, 2e-4);
            }
        }

        [Fact]
        public void BitReverse_SwapsByteOrder()
        {
            // Reverse swaps the order of bytes at each width, not the order of bits.
            Assert.Equal(0x0807060504030201UL, 0x0102030405060708UL.Reverse());
            Assert.Equal(0x04030201U, 0x01020304U.Reverse());
            Assert.Equal((ushort)0x3412, ((ushort)0x1234).Reverse());
        }

        [Fact]
        public void MinOneMaxOne_EarliestWinsTies()
        {
            // The lengths tie: "a" and "c" are both 1, and "bb" and "dd" are both 2. The first
            // item in the sequence wins each tie.
            var items = new[] { "bb", "a", "c", "dd" };
            Assert.Equal("a", items.MinOne(s => s.Length));
            Assert.Equal("bb", items.MaxOne(s => s.Length));
            // An empty sequence yields null rather than throwing.
            Assert.Null(new string[0].MinOne(s => s.Length));
            Assert.Null(new string[0].MaxOne(s => s.Length));
        }

        [Fact]
        public void Vector2Converter_ReadsCommaString_ReadsWhatItWrites()
        {
            var converter = new Vector2Converter();
            // The converter reads a JSON string of the form "x,y", and it must read back whatever
            // it writes.
            Assert.Equal(new Vector2(1.5f, -2f), JsonConvert.DeserializeObject<Vector2>("\"1.5,-2\"", converter));
            Assert.Equal(new Vector2(0.25f, 3f), JsonConvert.DeserializeObject<Vector2>(JsonConvert.SerializeObject(new Vector2(0.25f, 3f), converter), converter));
        }

        [Fact]
        public void Geometry_ChildReadBeforeItsParent_FollowsTheParentsMoves()
        {
            Primitives parent = new Primitives(), child = new Primitives();
            parent.AddChild(child);
            // Multiplying SelfTransform by InheritedTransform, in XNA's row-vector order, takes
            // the child's local origin into world space.
            Vector2 ChildOrigin() => Vector2.Transform(Vector2.Zero, child.SelfTransform * child.InheritedTransform);
            // The child is read first, as the renderer does for a lower ZOrder.
            parent.Position = new Vector2(10, 0);
            // Nothing has read the parent's transform yet, but the child already sees the parent's
            // move.
            Assert.Equal(new Vector2(10, 0), ChildOrigin());
            parent.Position = new Vector2(30, 5);
            Assert.Equal(new Vector2(30, 5), ChildOrigin());
            // Reading the parent in between must not leave the child stuck on that value after the
            // next move.
            Assert.Equal(new Vector2(30, 5), Vector2.Transform(Vector2.Zero, parent.SelfTransform));
            parent.Position = new Vector2(40, 5);
            Assert.Equal(new Vector2(40, 5), ChildOrigin());
        }

        [Fact]
        public void SubtypesConverter_PicksSubtypeByType()
        {
            // Type names LibCircle, so the converter builds that subtype and fills R from the same
            // object.
            var shape = JsonConvert.DeserializeObject<LibShape>("{\"Type\":\"LibCircle\",\"R\":2.5}", new SubtypesConverter<LibShape>());
            Assert.Equal(2.5f, Assert.IsType<LibCircle>(shape).R);
        }

        [Fact]
        public void SubtypesConverter_UnknownSubtypeGivesNull()
        {
            // No subtype called LibSquare exists, so the result is null rather than an exception.
            Assert.Null(JsonConvert.DeserializeObject<LibShape>("{\"Type\":\"LibSquare\"}", new SubtypesConverter<LibShape>()));
        }
    }
}

using Microsoft.Xna.Framework;
using System;

namespace sollavex.Millefoglie
{
    /// <summary>
    /// Provides a method for filling a <see cref="Vector2"/> array with triangle indexes.
    /// </summary>
    public static class Triangulator
    {
        /// <summary>
        /// Fills the <see cref="Geometry.Indices"/> array with the indexes of the <see cref="Geometry.Vertices"/>.
        /// </summary>
        /// <param name="geometry">The <see cref="Geometry"/> that contains the points.</param>
        public static void Triangulate(this Geometry geometry)
        {
            // The index buffer is reused when it already holds (Vertices.Length - 2) * 3 entries,
            // so a buffer larger than needed keeps stale values after the written part.
            geometry.Indices = InitArrays(geometry.Indices, geometry.Vertices.Length);
            Triangulate(geometry.Vertices, geometry.Indices);
        }

        /// <summary>
        /// Returns the indexes of the <paramref name="vertices"/>.
        /// </summary>
        /// <param name="vertices">The ordered points of the area.</param>
        /// <returns>The indexes of the <paramref name="vertices"/>.</returns>
        public static int[] Triangulate(this Vector2[] vertices)
        {
            var indices = InitArrays(null, vertices.Length);
            Triangulate(vertices, indices);
            return indices;
        }

        /// <summary>
        /// Shared static scratch state: only one triangulation may run at a time, and each public
        /// entry point must reset it through InitArrays before triangulating.
        /// </summary>
        static bool[] Used = new bool[0];
        static int IndicesCount = 0;

        /// <summary>
        /// Inits the resources for the callback.
        /// </summary>
        /// <param name="indices">The array of indexes to fill.</param>
        /// <param name="verticesCount">The number of points.</param>
        /// <returns>An <see cref="int"/> array for containing the triangle indexes.</returns>
        static int[] InitArrays(int[] indices, int verticesCount)
        {
            // Resetting the write cursor and the Used flags is what lets the next triangulation
            // start from a clean polygon.
            IndicesCount = 0;

            Utils.EnsureArrayCapacity(ref Used, verticesCount);
            Array.Fill(Used, false);
            // A simple polygon of n points gives n - 2 triangles, for example 5 points need 3
            // triangles and 9 indexes.
            var triangles = verticesCount - 2;
            // A null array counts as length zero, so it is always replaced.
            if ((indices?.Length ?? 0) < triangles * 3)
            {
                indices = new int[triangles * 3];
            }
            return indices;
        }

        /// <summary>
        /// Triangulizes the <paramref name="vertices"/> and fills <paramref name="indices"/>.
        /// </summary>
        /// <param name="vertices">The ordered points of the area.</param>
        /// <param name="indices">The array of indexes to fill.</param>
        private static void Triangulate(Vector2[] vertices, int[] indices)
        {
            // Each pass clips one ear and marks one vertex Used, so after n - 2 passes only two
            // vertices remain unused.
            var count = vertices.Length - 2;
            for (int i = 0; i < count; ++i)
            {
                // The unused vertex farthest from the origin is taken as the starting candidate,
                // and the sign of its corner becomes the reference orientation for every later
                // candidate in this pass.
                var f = GetFarthestIndex(vertices);
                var (v1, v2) = GetNeighbors(f, vertices.Length);
                // The sign of this cross product gives the winding at the starting vertex. A
                // candidate corner is accepted only if its sign matches this one.
                float cross = ZCross(vertices[v1] - vertices[f], vertices[v2] - vertices[f]);
                Triangulate(vertices, indices, f, v1, v2, cross);
            }
        }

        /// <summary>
        /// Triangulizes the <paramref name="vertices"/> and fills <paramref name="indices"/>.
        /// </summary>
        /// <param name="vertices">The ordered points of the area.</param>
        /// <param name="indices">The array of indexes to fill.</param>
        /// <param name="f">The index of the current vertex of the three.</param>
        /// <param name="v1">The previous index of the three.</param>
        /// <param name="v2">The next index of the three.</param>
        /// <param name="cross">The cross product of (<paramref name="v1"/> - <paramref name="f"/>) and (<paramref name="v2"/> - <paramref name="f"/>).</param>
        private static void Triangulate(Vector2[] vertices, int[] indices, int f, int v1, int v2, float cross = 0f)
        {
            // On the first call this equals cross. After MoveNext it belongs to the shifted triple
            // and is compared against the reference sign.
            var cross2 = ZCross(vertices[v1] - vertices[f], vertices[v2] - vertices[f]);
            // A zero cross product counts as matching either sign, so collinear (degenerate)
            // corners are accepted.
            var isSameSing = (cross >= 0f && cross2 >= 0f) || (cross <= 0f && cross2 <= 0f);
            if (CheckNoInnerPoint(vertices, f, v1, v2) && isSameSing)
            {
                // Every emitted triangle is ordered as centre vertex, previous neighbour, next
                // neighbour.
                indices[IndicesCount++] = f;
                indices[IndicesCount++] = v1;
                indices[IndicesCount++] = v2;
                // Only the centre vertex is clipped. Its two neighbours stay available for later
                // triangles.
                Used[f] = true;
            }
            else
            {
                (f, v1, v2) = MoveNext(f, v2, vertices.Length);
                // Recursion depth grows with the number of rejected candidates, and the reference
                // cross sign is passed along unchanged.
                Triangulate(vertices, indices, f, v1, v2, cross);
            }
        }

        /// <summary>
        /// Calculates the index of the unused point of <paramref name="vertices"/> farthest from the origin.
        /// </summary>
        /// <param name="vertices">The ordered points of the area.</param>
        /// <returns>The index of the farthest unused point from the <paramref name="vertices"/>.</returns>
        private static int GetFarthestIndex(Vector2[] vertices)
        {
            // Returns -1 if every vertex is Used, or if all unused vertices lie exactly at the
            // origin, because the comparison is strict.
            int res = -1;
            float length = 0f;
            for (int i = 0; i < vertices.Length; ++i)
            {
                if (Used[i])
                {
                    continue;
                }
                var vertex = vertices[i];
                // Squared length is enough for the comparison and avoids a square root. On a tie,
                // the lowest index wins.
                if (length < vertex.LengthSquared())
                {
                    res = i;
                    length = vertex.LengthSquared();
                }
            }
            return res;
        }

        /// <summary>
        /// Calculates the next index starting from <paramref name="v2"/>.
        /// </summary>
        /// <param name="f">The index of the current vertex.</param>
        /// <param name="v2">The index of the next vertex.</param>
        /// <param name="length">The number of vertices.</param>
        /// <returns>A tuple containing the <paramref name="v2"/>, <paramref name="f"/> and the next index.</returns>
        private static (int, int, int) MoveNext(int f, int v2, int length)
        {
            // The loop scans up to two full laps with wraparound, so v2 itself can be returned if
            // it is the only unused index.
            for (int i = v2 + 1; i <= length * 2; ++i)
            {
                var next = i % length;
                if (Used[next])
                {
                    continue;
                }
                return (v2, f, next);
            }
            return (-1, -1, -1);
        }

        /// <summary>
        /// Calculates the previous and next index starting from <paramref name="f"/> skipping <see cref="Used"/> ones.
        /// </summary>
        /// <param name="f">The index of the current vertex.</param>
        /// <param name="length">The number of vertices.</param>
        /// <returns>A tuple containing the previous and next index.</returns>
        private static (int, int) GetNeighbors(int f, int length)
        {
            var v1 = -1;
            var v2 = -1;
            #region previous
            // i goes down to -length so that (i + length) % length wraps without ever going
            // negative.
            for (int i = f - 1; i >= -length; --i)
            {
                var previous = (i + length) % length;
                if (Used[previous])
                {
                    continue;
                }
                v1 = previous;
                break;
            }
            #endregion
            #region next
            for (int i = f + 1; i <= length * 2; ++i)
            {
                var next = i % length;
                if (Used[next])
                {
                    continue;
                }
                v2 = next;
                break;
            }
            #endregion
            return (v1, v2);
        }

        /// <summary>
        /// Checks if a polygon with the three points <paramref name="a"/>, <paramref name="b"/> and <paramref name="c"/> has no points inside.
        /// </summary>
        /// <param name="vertices">The array of points to analyze.</param>
        /// <param name="a">The first point.</param>
        /// <param name="b">The second point.</param>
        /// <param name="c">The last point.</param>
        /// <returns><c>true</c> if no point is inside the specified polygon, <c>false</c> otherwise.</returns>
        private static bool CheckNoInnerPoint(Vector2[] vertices, int a, int b, int c)
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                // Used vertices are already clipped away, so they cannot block a candidate ear.
                if ((i != a)
                    && (i != b)
                    && (i != c)
                    && !Used[i]
                    && IsInner(vertices[a], vertices[b], vertices[c], vertices[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if a point <paramref name="p"/> is inside a polygon made by points: <paramref name="a"/>, <paramref name="b"/> and <paramref name="c"/>.
        /// </summary>
        /// <param name="a">The first vertex as (X, Y).</param>
        /// <param name="b">The second vertex as (X, Y).</param>
        /// <param name="c">The last vertex as (X, Y).</param>
        /// <param name="p">The point as (X, Y).</param>
        /// <returns><c>true</c> if <paramref name="p"/> is inside or on the border of the polygon, <c>false</c> otherwise.</returns>
        private static bool IsInner(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
        {
            var cross1 = ZCross(b - a, p - b);
            var cross2 = ZCross(c - b, p - c);
            var cross3 = ZCross(a - c, p - a);
            // Matching signs on all three edges mean p is inside for either winding, and a zero
            // sign means points on an edge also count as inside.
            return (cross1 >= 0 && cross2 >= 0 && cross3 >= 0) || (cross1 <= 0 && cross2 <= 0 && cross3 <= 0);
        }

        /// <summary>
        /// Returns the Z-Axis cross product between two verctor2. That is: v1 x v2.
        /// </summary>
        /// <param name="v1">The first <see cref="Vector2"/>.</param>
        /// <param name="v2">The second <see cref="Vector2"/>.</param>
        /// <returns>The z-axis cross product of the specified <see cref="Vector2"/>.</returns>
        private static float ZCross(Vector2 v1, Vector2 v2) => v1.X * v2.Y - v1.Y * v2.X;
    }
}

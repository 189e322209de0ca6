using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using nkast.Aether.Physics2D.Common;
using nkast.Aether.Physics2D.Dynamics;
using sollavex.Millefoglie;

namespace Poison.Tests
{
    /// <summary>
    /// A real stage (Stage0) with a test arena of its own far to the right of the stage's terrain:
    /// a floor (top y 620, x 20000..22000) with a wall at its left end, and two raised platforms
    /// (top y 400, x 22400..22800 and 23200..23600), each with a wall at its left end and a ledge at
    /// its right end. The player stands on the floor at x 20300.
    /// </summary>
    internal static class EnemyArena
    {
        public const float Floor = 620, PlayerX = 20300;
        private static readonly FieldInfo DropOwner = typeof(EnemyDrop).GetField("Enemy", BindingFlags.NonPublic | BindingFlags.Instance);

        public static PoisonSideScroller Open(GameHarness h)
        {
            var ss = new PoisonSideScroller(h.Game, h.Game.ContentManager, 0, 0);
            Block(ss, 19900, 0, 100, 720);
            Block(ss, 20000, Floor, 2000, 100);
            foreach (var x in new[] { 22400f, 23200f })
            {
                Block(ss, x, 400, 400, 40);
                Block(ss, x - 100, 200, 100, 240);
            }
            ss.Player.Body.Position = new Vector2(PlayerX, Floor - 60) / ss.Scale;
            h.Game.CurrentScene = ss;
            h.Step(5);
            return ss;
        }

        /// <summary>A terrain piece built as TerrainLoader builds one: a static closed chain.</summary>
        public static void Block(SideScroller ss, float x, float y, float w, float h)
        {
            var corners = new[] { new Vector2(-w, -h), new Vector2(w, -h), new Vector2(w, h), new Vector2(-w, h) }.Select(c => c / 2).ToArray();
            var geometry = new Primitives { Vertices = corners, UVs = new Vector2[4], Color = Color.DimGray };
            Triangulator.Triangulate(geometry);
            var terrain = new Terrain(ss) { Geometry = geometry };
            terrain.Body = new Body { BodyType = BodyType.Static, Tag = terrain, Position = new Vector2(x + w / 2, y + h / 2) / ss.Scale };
            terrain.Body.CreateChainShape(new Vertices(corners.Append(corners[0]).Select(c => c / ss.Scale))).Friction = 0.1f;
            ss.AddEntity(terrain);
        }

        /// <summary>Builds a kind as the stage does and adds it; with no y it stands on the floor.</summary>
        public static T Spawn<T>(PoisonSideScroller ss, string name, float x, float? y = null) where T : StandingEntity
        {
            var e = StandingEntityFactory.Create(ss.ContentManager, ss, new EnemyLocation { Name = name, Position = new Vector2(x, 0) });
            e.Body.Position = new Vector2(x, y ?? Floor - e.Info.Size.Y / 2) / ss.Scale;
            ss.AddEntity(e);
            return (T)e;
        }

        /// <summary>The white quad Abnormality fades in and out for the flash.</summary>
        public static Primitives FlashScreen(PoisonSideScroller ss) =>
            (Primitives)typeof(Abnormality).GetProperty("Screen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ss.Abnormality);

        public static Vector2 Px(Entity e) => e.Body.Position * e.SideScroller.Scale;

        public static List<EnemyDrop> Drops(SideScroller ss, Enemy owner) =>
            ss.Entities.OfType<EnemyDrop>().Where(d => DropOwner.GetValue(d) == owner).ToList();

        /// <summary>Direction of a velocity in whole degrees, 0 = right, 90 = down.</summary>
        public static int Degrees(Vector2 v) => ((int)MathF.Round(MathHelper.ToDegrees(MathF.Atan2(v.Y, v.X))) + 360) % 360;
    }
}

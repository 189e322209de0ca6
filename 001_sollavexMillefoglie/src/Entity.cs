/*
 * Pairs a drawable Geometry in pixel space with a physics Body in world units, linked through the
 * owning SideScroller's Scale. On each OnDraw the body position is multiplied by Scale, shifted by
 * Offset and written onto the geometry. The extension methods build both halves from pixel
 * coordinates and divide positions and sizes by Scale before handing them to the physics engine.
 * Every body they make gets fixed rotation, linear damping 2, restitution 0.01 and zero friction.
 */
using Microsoft.Xna.Framework;
using nkast.Aether.Physics2D.Dynamics;
using nkast.Aether.Physics2D.Common;
using System;

namespace sollavex.Millefoglie
{
    public abstract class Entity
    {
        /// <summary>
        /// Owning scene. Its Scale converts between pixels and physics units, so the extension
        /// methods and OnDraw both depend on it.
        /// </summary>
        public SideScroller SideScroller { get; internal set; }

        /// <summary>
        /// Drawn shape in pixels. The extension methods centre it on the origin, and OnDraw
        /// overwrites its Position each time it runs.
        /// </summary>
        public Geometry Geometry { get; set; }
        public Body Body { get; set; }
        public Vector2 Offset { get; set; }
    


        public Entity(SideScroller sideScroller)
        {
            SideScroller = sideScroller;
        }
    


        public virtual void OnAdded() { }
        public virtual void Update(float interval) { }
        public virtual void OnDraw(float interval)
        {
            // Example: with Scale 100, a body at (2.5, 1) and Offset (0, -10), the geometry lands
            // at (250, 90). If Geometry or Body is still null, this throws.
            Geometry.Position = (Body.Position * SideScroller.Scale) + Offset;
        }
    }



    public static class EntityExtentions
    {
        static Geometry CreateRectangle(Vector2 size, Color color)
        {
            var geometry = new Primitives()
            {
                Vertices = new Vector2[4]
                {
                    new Vector2(-size.X / 2, -size.Y / 2),
                    new Vector2(+size.X / 2, -size.Y / 2),
                    new Vector2(+size.X / 2, +size.Y / 2),
                    new Vector2(-size.X / 2, +size.Y / 2)
                },
                UVs = new Vector2[4],
                Color = color,
            };
            Triangulator.Triangulate(geometry);

            return geometry;
        }



        [Obsolete]
        public static void SetAsRectangle(this Entity entity, Vector2 position, Vector2 size, Color color, BodyType bodyType)
        {
            // Refuses an entity that already has either half, so an existing body or geometry is
            // never silently replaced.
            if (entity.Geometry != null || entity.Body != null)
            {
                throw new InvalidOperationException("this Entity is already set.");
            }



            entity.Geometry = CreateRectangle(size, color);

            // Body position is the pixel position divided by Scale, and FixedRotation keeps the
            // box from turning under contacts.
            entity.Body = new Body()
            {
                Position = position / entity.SideScroller.Scale,
                BodyType = bodyType,
                FixedRotation = true,
                LinearDamping = 2,
            };

            // Box size is given in physics units, with density 1 and no local offset: size (200,
            // 50) at Scale 100 gives a 2 by 0.5 box.
            var fixture = entity.Body.CreateRectangle(size.X / entity.SideScroller.Scale, size.Y / entity.SideScroller.Scale, 1, new Vector2());
            fixture.Restitution = 0.01f;
            fixture.Friction = 0f;
        }



        [Obsolete]
        public static void SetAsEllipse(this Entity entity, Vector2 position, Vector2 size, Color color, BodyType bodyType)
        {
            // Unlike the other builders, this one fills in only the missing half and never throws,
            // so a Geometry or Body set beforehand is kept as it is.
            if(entity.Geometry == null)
            {
                entity.Geometry = CreateRectangle(size, color);
            }

            if(entity.Body == null)
            {
                entity.Body = new Body()
                {
                    Position = position / entity.SideScroller.Scale,
                    BodyType = bodyType,
                    FixedRotation = true,
                    LinearDamping = 2,
                };

                // CreateEllipse takes radii, hence the halving: size (100, 60) at Scale 100 gives
                // radii 0.5 and 0.3, traced with 8 edges at density 1.
                var fixture = entity.Body.CreateEllipse(size.X / 2 / entity.SideScroller.Scale, size.Y / 2 / entity.SideScroller.Scale, 8, 1);
                fixture.Restitution = 0.01f;
                fixture.Friction = 0f;
            }
        }



        [Obsolete]
        public static void SetAsPolygonChain(this Entity entity, Vector2 position, Vector2[] vertices, Color color, BodyType bodyType)
        {
            if (entity.Geometry != null || entity.Body != null)
            {
                throw new InvalidOperationException("this Entity is already set.");
            }


            // The vertex average becomes the local origin. The shape is drawn and simulated around
            // that point, and the position argument decides where that point lands.
            var CenterPoint = new Vector2();
            foreach (var vertex in vertices)
            {
                CenterPoint += vertex;
            }
            CenterPoint /= vertices.Length;
            var truthVertices = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                truthVertices[i] = vertices[i] - CenterPoint;
            }


            entity.Geometry = new Primitives()
            {
                Vertices = truthVertices,
                UVs = new Vector2[vertices.Length],
                Color = color,
            };
            Triangulator.Triangulate(entity.Geometry);


            // The array is one slot longer than the input because the wrapping index copies the
            // first vertex into the last slot, which closes the chain. Three vertices give four
            // points, the fourth equal to the first.
            Vector2[] vs = new Vector2[vertices.Length + 1];
            entity.Body = new Body()
            {
                Position = position / entity.SideScroller.Scale,
                BodyType = bodyType,
                FixedRotation = true,
                LinearDamping = 2,
            };
            for (int i = 0; i < vertices.Length + 1; i++)
            {
                vs[i] = (vertices[i % vertices.Length] - CenterPoint) / entity.SideScroller.Scale;
            }
            Vertices vts = new Vertices(vs);
            var fixture = entity.Body.CreateChainShape(vts);
            fixture.Restitution = 0.01f;
            fixture.Friction = 0f;
        }



        [Obsolete]
        public static void SetAsDividedPolygon(this Entity entity, Vector2 position, Vector2[] vertices, Color color, BodyType bodyType)
        {
            if (entity.Geometry != null || entity.Body != null)
            {
                throw new InvalidOperationException("this Entity is already set.");
            }



            var CenterPoint = new Vector2();
            foreach(var vertex in vertices)
            {
                CenterPoint += vertex;
            }
            CenterPoint /= vertices.Length;
            var truthVertices = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                truthVertices[i] = vertices[i] - CenterPoint;
            }


            // The triangle indices serve twice: as the draw indices of the geometry and, below, as
            // the source of the physics fixtures.
            var indices = Triangulator.Triangulate(truthVertices);
            entity.Geometry = new Primitives()
            {
                Vertices = truthVertices,
                UVs = new Vector2[vertices.Length],
                Indices = indices,
                Color = color,
            };

            entity.Body = new Body()
            {
                Position = position / entity.SideScroller.Scale,
                BodyType = bodyType,
                FixedRotation = true,
                LinearDamping = 2,
            };
            // Each index triple is one triangle and becomes its own convex polygon fixture with
            // density 1, so a concave outline still collides as a solid. A triangulation of six
            // indices yields two fixtures.
            for(int i=0; i< indices.Length/3; i++)
            {
                var vtx = new Vector2[]
                {
                    (vertices[indices[(i * 3) + 0]] - CenterPoint)/entity.SideScroller.Scale,
                    (vertices[indices[(i * 3) + 1]] - CenterPoint)/entity.SideScroller.Scale,
                    (vertices[indices[(i * 3) + 2]] - CenterPoint)/entity.SideScroller.Scale
                };
                var fixture = entity.Body.CreatePolygon(new Vertices(vtx), 1);
                fixture.Restitution = 0.01f;
                fixture.Friction = 0f;
            }
        }
    }
}

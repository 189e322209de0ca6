/*
 * Turns an SVG asset into Terrain entities. A path with a fill becomes a textured shape and a path
 * with a stroke becomes a static chain body, both placed around the average of the path's points.
 * Initialize must run first because it sets the static scene, content manager and parameter table
 * that Load and its helpers read. That table maps a fill colour to a texture name, and loaded
 * textures are cached by name across calls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using nkast.Aether.Physics2D.Common;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using nkast.Aether.Physics2D.Dynamics;

namespace sollavex.Millefoglie
{
#pragma warning disable CS8618 // null 非許容のフィールドを初期化していない可能性があります。
    /// <summary>
    /// One entry of Data\Terrain.json, keyed there by fill colour. Texture names an asset under
    /// Texture\Terrain.
    /// </summary>
    public class TerrainParameter
    {
        [JsonProperty("texture")] public string Texture { get; set; }
    }
#pragma warning restore CS8618 // null 非許容のフィールドを初期化していない可能性があります。

    public static class TerrainLoader
    {
        public static SideScroller SideScroller { get; private set; }
        public static MultiContentManager ContentManager { get; private set; }
        public static Dictionary<string, TerrainParameter> Parameters { get; private set; }
        public static Dictionary<string, Texture2D> Textures { get; private set; }


        public static void Initialize(MultiContentManager contentManager, SideScroller sideScroller)
        {
            ContentManager = contentManager;
            var Directories = contentManager.ContentDirectories;
            SideScroller = sideScroller;

            // Load Parameters
            Parameters = JsonConvert.DeserializeObject<Dictionary<string, TerrainParameter>>(Directories.ReadAllText($"Data\\Terrain.json"));

            // Create Textures Dictionary
            Textures = new Dictionary<string, Texture2D>();
        }


        // 点の平均を返す
        private static Vector2 CalcCenter(Vector2[] vertices)
        {
            // A closed path repeats its first point at the end, and leaving that copy out keeps it
            // from weighting the average. The square (0,0),(2,0),(2,2),(0,2),(0,0) gives (1,1)
            // instead of (0.8,0.8).
            if (vertices[0] == vertices[^1])
            {
                var v = new Vector2();
                for (int i = 0; i < vertices.Length - 1; i++)
                {
                    v += vertices[i];
                }
                v /= vertices.Length - 1;
                return v;
            }
            else
            {
                var v = new Vector2();
                for (int i = 0; i < vertices.Length; i++)
                {
                    v += vertices[i];
                }
                v /= vertices.Length;
                return v;
            }
        }


        public static IEnumerable<Terrain> Load(string assetName)
        {
            var output = new List<Terrain>();

            // Loading SVG data
            var paths = SVGParser.Load(ContentManager, assetName);

            // Making Entity
            foreach (var path in paths)
            {
                // Every path yields one Terrain, even a path with neither fill nor stroke.
                var terrain = new Terrain(SideScroller);

                if (path.Fill != null)
                {
                    // Throws KeyNotFoundException when the fill colour has no entry in
                    // Terrain.json.
                    var param = Parameters[path.FillColor];
                    // The closing duplicate point is dropped, leaving an open outline for
                    // CreatePolygon.
                    var flattenPoints = path.Fill[^1] == path.Fill[0] ? path.Fill[..^1].ToArray() : path.Fill;
                    CreatePolygon(terrain, flattenPoints, param);
                }
                if (path.Stroke != null)
                {
                    CreatePolygonChainBody(terrain, path.Stroke);
                }

                output.Add(terrain);
            }

            return output;
        }


        private static void CreatePolygonChainBody(Terrain terrain, Vector2[] vertices)
        {
            // The body is later placed at this pixel centre divided by Scale, which puts the
            // recentred chain back where the SVG drew it: a centre of (300, 200) at Scale 100
            // gives (3, 2). Tag lets collision code get from the body back to the Terrain.
            var CenterPoint = CalcCenter(vertices);


            // generate truthVertices
            Vector2[] truthVertices;
            // A closed input already ends where it starts, while an open one gets one extra point
            // wrapped from the first, so the chain closes either way. Points are recentred and
            // divided by Scale.
            if (vertices[0] == vertices[^1])
            {
                truthVertices = new Vector2[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    truthVertices[i] = (vertices[i] - CenterPoint) / SideScroller.Scale;
                }
            }
            else
            {
                truthVertices = new Vector2[vertices.Length + 1];
                for (int i = 0; i < vertices.Length + 1; i++)
                {
                    truthVertices[i] = (vertices[i % vertices.Length] - CenterPoint) / SideScroller.Scale;
                }
            }


            // create Body
            terrain.Body = new Body()
            {
                Position = CenterPoint / SideScroller.Scale,
                BodyType = BodyType.Static,
                Tag = terrain,
            };
            var vts = new Vertices(truthVertices);
            var fixture = terrain.Body.CreateChainShape(vts);
            fixture.Restitution = 0.0f;
            fixture.Friction = 0.1f;
            terrain.Body.Mass = 10000;
        }


        private static void CreatePolygon(Terrain terrain, Vector2[] vertices, TerrainParameter param)
        {
            var CenterPoint = CalcCenter(vertices);


            // generate truthVertices
            Vector2[] truthVertices;
            // Uses the same closed/open test as CalcCenter, so the polygon has no repeated point.
            // Vertices stay in pixels, relative to the centre stored in Position.
            if(vertices[0] == vertices[^1])
            {
                truthVertices = new Vector2[vertices.Length - 1];
                for (int i = 0; i < vertices.Length - 1; i++)
                {
                    truthVertices[i] = vertices[i] - CenterPoint;
                }
            }
            else
            {
                truthVertices = new Vector2[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    truthVertices[i] = vertices[i] - CenterPoint;
                }
            }
        


            // load texture and calculate div
            var texture = GetTexture(param.Texture);
            // UVs divide the untranslated pixel coordinates by the texture size, so texture
            // coordinates follow scene position rather than the shape. A 64x64 texture maps the
            // point (128, 32) to UV (2, 0.5).
            var texConvVec = texture.Bounds.Size.ToVector2();
            var UVs = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                UVs[i] = vertices[i] / texConvVec;
            }


            // create Geometry
            terrain.Geometry = new Primitives()
            {
                Vertices = truthVertices,
                Position = CenterPoint,
                Texture = texture,
                UVs = UVs,
                Color = new Color(255, 255, 255),
            };
            Triangulator.Triangulate(terrain.Geometry);
        }


        static Texture2D GetTexture(string assetName)
        {
            // Each texture is loaded once per asset name and then served from the cache until the
            // next Initialize.
            if (Textures.TryGetValue(assetName, out var value)) return value;

            var texture = ContentManager.Load<Texture2D>($"Texture\\Terrain\\{assetName}");
            Textures[assetName] = texture;
            return texture;
        }
    }




}

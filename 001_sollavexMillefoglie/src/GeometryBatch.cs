/*
 * Describes one batch of triangles drawn with a single texture, found by index offset and triangle
 * count.
 */
using Microsoft.Xna.Framework.Graphics;

namespace sollavex.Millefoglie
{
    internal struct GeometryBatch
    {
        public Texture2D Texture;      //テクスチャー
        public int TriangleCount;      //三角ポリゴン数
        public int IndexOffet;         //インデックスオフセット
    }
}

/*
 * Quad sprite that shows one rectangle of a texture atlas. Setting the atlas, key or a flip flag
 * rebuilds four pixel-sized vertices and their UVs from the rectangle stored under the key.
 * Setting Atlas also assigns the base Texture, which re-files the sprite in its renderer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace sollavex.Millefoglie
{
    public class AtlasSprite : Geometry
    {
        private TextureAtlas _Atlas;
        private string _key;
        private bool _HorizontalFlip;
        private bool _VerticalFlip;

        public TextureAtlas Atlas
        {
            get { return _Atlas; }
            set
            {
                if (_Atlas == value) return;
                _Atlas = value;
                Texture = _Atlas.Texture;
                UpdateVertices();
            }
        }

        /// <summary>
        /// Key for mapping target.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set
            {
                if (_key == value)
                {
                    return;
                }
                _key = value;
                UpdateVertices();
            }
        }

        public bool HorizontalFlip
        {
            get { return _HorizontalFlip; }
            set
            {
                if (_HorizontalFlip == value)
                {
                    return;
                }
                _HorizontalFlip = value;
                UpdateVertices();
            }
        }

        public bool VerticalFlip
        {
            get { return _VerticalFlip; }
            set
            {
                if (_VerticalFlip == value)
                {
                    return;
                }
                _VerticalFlip = value;
                UpdateVertices();
            }
        }

        private void UpdateVertices()
        {
            // Without an atlas, or with a key the atlas lacks, the previous vertices and UVs stay
            // as they are.
            if (Atlas is null || !Atlas.ContainsKey(Key))
            {
                return;
            }
            var target = Atlas[Key];

            Vertices[0] = new Vector2(0, 0);
            Vertices[1] = new Vector2(target.Width, 0);
            Vertices[2] = new Vector2(target.Width, target.Height);
            Vertices[3] = new Vector2(0, target.Height);

            // Here width and height hold the right and bottom edges in pixels, not sizes, and
            // flipping swaps each pair of edges. Example: with a 256x256 texture and rectangle
            // (64,0,32,32), u runs from 0.25 to 0.375 and v from 0 to 0.125. With HorizontalFlip
            // the left UV becomes 0.375 and the right 0.25.
            var size = Texture.Bounds.Size.ToVector2();
            int x = HorizontalFlip ? target.X + target.Width : target.X;
            int width = HorizontalFlip ? target.X : target.X + target.Width;
            int y = VerticalFlip ? target.Y + target.Height : target.Y;
            int height = VerticalFlip ? target.Y : target.Y + target.Height;
            UVs[0] = new Vector2(x, y) / size;
            UVs[1] = new Vector2(width, y) / size;
            UVs[2] = new Vector2(width, height) / size;
            UVs[3] = new Vector2(x, height) / size;
        }

        public AtlasSprite()
        {
            // Two triangles, 0-1-2 and 0-2-3, cover the quad whose corners UpdateVertices sets
            // clockwise from the top-left.
            Indices = new int[] { 0, 1, 2, 0, 2, 3 };
            Vertices = new Vector2[4];
            UVs = new Vector2[4];
        }

    }
}

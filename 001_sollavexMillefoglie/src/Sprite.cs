/*
 * Quad that shows a whole texture at its pixel size. Setting Texture or a flip flag rebuilds the
 * four vertices and sets each UV coordinate to 0 or 1. The base Texture setter handles re-filing
 * in the renderer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace sollavex.Millefoglie
{
    // 面倒だから一時的にUVをコントロールできなくしましたとさ
    public class Sprite : Geometry
    {
        private bool _HorizontalFlip;
        private bool _VerticalFlip;

        public new Texture2D Texture
        {
            get { return base.Texture; }
            set
            {
                // Unlike the flip setters, this rebuilds even when the same texture is assigned
                // again; the base setter still skips re-filing in that case.
                base.Texture = value;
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
            if (this.Texture is null)
            {
                return;
            }
            // Example: a 64x32 texture gives corners (0,0), (64,0), (64,32) and (0,32).
            var width = Texture.Width;
            var height = Texture.Height;

            Vertices[0] = new Vector2(0, 0);
            Vertices[1] = new Vector2(width, 0);
            Vertices[2] = new Vector2(width, height);
            Vertices[3] = new Vector2(0, height);

            // Flipping swaps the 0 and 1 ends. With HorizontalFlip the top-left vertex samples u 1
            // and the top-right u 0, mirroring the image.
            var x = HorizontalFlip ? 1 : 0;
            var xx = HorizontalFlip ? 0 : 1;
            var y = VerticalFlip ? 1 : 0;
            var yy = VerticalFlip ? 0 : 1;
            UVs[0] = new Vector2(x, y);
            UVs[1] = new Vector2(xx, y);
            UVs[2] = new Vector2(xx, yy);
            UVs[3] = new Vector2(x, yy);
        }

        public Sprite()
        {
            Indices = new int[] { 0, 1, 2, 0, 2, 3 };
            Vertices = new Vector2[4];
            // Unflipped UVs are set here because the vertices stay at zero until a texture is
            // assigned.
            UVs = new Vector2[]
            {
                new Vector2(0, 0),
                new Vector2(1, 0),
                new Vector2(1, 1),
                new Vector2(0, 1),
            };
        }

    }
}

/*
 * Builds a textured quad for one sprite. Setting Source rebuilds four corner vertices sized to the
 * source rectangle, and four UVs that map that rectangle onto the texture. The constructor fixes
 * the two triangles drawn over those corners.
 */
using Microsoft.Xna.Framework;
using System;

namespace sollavex.Millefoglie.Animation
{
  public class Sprite : Geometry
  {
    public string Name { get; internal set; }
    public int Index { get; internal set; }

    private Rectangle _Source;
    internal Rectangle Source
    {
      get => _Source;
      set
      {
        // UVs are recomputed only when Source changes, and they read Texture.Bounds, so Texture
        // must be assigned before Source.
        if (_Source == value) return;
        _Source = value;
        UpdateVertices();
      }
    }

    private void UpdateVertices()
    {
      // Assume Center at Left-Top
      Vertices[0] = new Vector2(0, 0);
      Vertices[1] = new Vector2(Source.Width, 0);
      Vertices[2] = new Vector2(Source.Width, Source.Height);
      Vertices[3] = new Vector2(0, Source.Height);

      var canvas = Texture.Bounds.Size.ToVector2();
      var left = Source.X;
      var right = Source.X + Source.Width;
      var top = Source.Y;
      var bottom = Source.Y + Source.Height;

      // Example: source (32,0,32,16) on a 128x64 texture gives left 0.25, right 0.5, top 0 and
      // bottom 0.25.
      UVs[0] = new Vector2(left, top) / canvas;
      UVs[1] = new Vector2(right, top) / canvas;
      UVs[2] = new Vector2(right, bottom) / canvas;
      UVs[3] = new Vector2(left, bottom) / canvas;
    }

    public Sprite() : base()
    {
      // The two triangles are top-left, top-right, bottom-right and top-left, bottom-right,
      // bottom-left.
      Indices = new[] { 0, 1, 2, 0, 2, 3 };
      Vertices = new Vector2[4];
      UVs = new Vector2[4];
    }
  }
}

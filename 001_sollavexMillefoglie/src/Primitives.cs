/*
 * Geometry whose caller supplies the index, vertex and UV arrays directly, because the base
 * class's internal arrays are made public here. Assigning the same array instance again is
 * ignored. Edits made to an array's contents in place show on the next draw, since the renderer
 * copies from these arrays every frame.
 */
using Microsoft.Xna.Framework;

namespace sollavex.Millefoglie
{
    public class Primitives : Geometry
    {
        public new int[] Indices
        {
            get { return base.Indices; }
            set
            {
                if (base.Indices == value) return;
                base.Indices = value;
            }
        }

        public new Vector2[] Vertices
        {
            get { return base.Vertices; }
            set
            {
                if (base.Vertices == value) return;
                base.Vertices = value;
            }
        }

        public new Vector2[] UVs
        {
            get { return base.UVs; }
            set
            {
                if (base.UVs == value) return;
                base.UVs = value;
            }
        }

    }
}

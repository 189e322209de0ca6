/*
 * Entity with no behaviour of its own; TerrainLoader fills its Body and Geometry.
 */
using Microsoft.Xna.Framework;
using nkast.Aether.Physics2D.Dynamics;
using nkast.Aether.Physics2D.Common;

namespace sollavex.Millefoglie
{
    public class Terrain : Entity
    {
        public Terrain(SideScroller sideScroller) : base(sideScroller) { }
    }
}

using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Dynamics;
using tainicom.Aether.Physics2D.Common;

namespace sollavex.Millefoglie
{
    /// <summary>
    /// Static level piece built by TerrainLoader.
    /// </summary>
    public class Terrain : Entity
    {
        public Terrain(SideScroller sideScroller) : base(sideScroller) { }
    }
}

/*
 * A StaticEnemy kind with no behavior of its own; it only forwards the constructor arguments.
 */
using sollavex.Millefoglie;

namespace Poison
{
    class Slime : StaticEnemy
    {
        public Slime(SideScroller sideScroller, StaticEnemyInfo info, Geometry geometry) : base(sideScroller, info, geometry)
        {
        }
    }
}

/*
 * A StaticEnemy kind with no behavior of its own; it only forwards the constructor arguments.
 */
using sollavex.Millefoglie;

namespace Poison
{
    class Wasp : StaticEnemy
    {
        public Wasp(SideScroller sideScroller, StaticEnemyInfo info, Geometry geometry) : base(sideScroller, info, geometry)
        {
        }
    }
}

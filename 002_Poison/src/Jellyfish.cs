/*
 * A StaticEnemy that runs the base update and then calls MoveToPlayer with 100 on every Update.
 */
using sollavex.Millefoglie;

namespace Poison
{
    class Jellyfish : StaticEnemy
    {
        public Jellyfish(SideScroller sideScroller, StaticEnemyInfo info, Geometry geometry) : base(sideScroller, info, geometry)
        {
        }

        public override void Update(float interval)
        {
            base.Update(interval);

            this.MoveToPlayer(100);
        }
    }
}

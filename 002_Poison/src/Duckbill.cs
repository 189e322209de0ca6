/*
 * Enemy that, after the base update, pushes itself toward the player whenever the player is within
 * 200 pixels.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using Microsoft.Xna.Framework;

namespace Poison
{
    /// <summary>
    /// このクラスは、シルクカワウソの抜け殻を表します。
    /// </summary>
    class Duckbill : AnimatedEnemy
    {
        public Duckbill(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation) { }
        public override void Update(float interval)
        {
            base.Update(interval);
            this.MoveToPlayer(200);
        }
    }
}

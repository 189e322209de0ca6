/*
 * Enemy with no behaviour of its own; it animates, dies and fades through AnimatedEnemy.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    /// <summary>
    /// このクラスは、フグを表します。
    /// </summary>
    class Fugu : AnimatedEnemy
    {
        public Fugu(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation) { }
    }
}

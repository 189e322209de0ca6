/*
 * Enemy that starts its Attack_1 clip within 350 pixels of the player and chases within 700. It
 * keeps chasing while attacking.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;

namespace Poison
{
    /// <summary>
    /// このクラスは、蛸削りを表します。
    /// </summary>
    class Tako : AnimatedEnemy
    {
        public Tako(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation) { }
        public override void Update(float interval)
        {
            this.NearAttack(350, "Attack_1");
            this.MoveToPlayer(700);
            base.Update(interval);
        }
    }
}

/*
 * Patrolling enemy whose close-range clip is named Run, the same state the patrol sets. Getting
 * within 150 pixels therefore only restarts that clip and never pauses movement.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using Microsoft.Xna.Framework;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    /// <summary>
    /// このクラスは、オオウナギを表します。
    /// </summary>
    class SeaSerpent : AnimatedEnemy
    {
        public Reciprocater Reciprocater { get; set; }

        public SeaSerpent(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation)
        {
            Reciprocater = new Reciprocater(this);
            Reciprocater.AddSensors();

        }
        public override void Update(float interval)
        {
            // "Run" does not start with "Attack", so Reciprocater keeps pushing during it.
            this.NearAttack(150, "Run");
            Reciprocater.OnUpdate();
            base.Update(interval);
        }
    }
}

/*
 * Patrolling enemy that switches to Attack1 when the player comes within 200 pixels. Its patrol
 * pauses during the attack, because Reciprocater skips states starting with "Attack".
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using Microsoft.Xna.Framework;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    /// <summary>
    /// このクラスは、ドラゴンをデフォルメして再構築した空想実在生物を表します。
    /// </summary>
    class Scorpion : AnimatedEnemy
    {
        public Reciprocater Reciprocater { get; set; }

        public Scorpion(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation)
        {
            Reciprocater = new Reciprocater(this);
            Reciprocater.AddSensors();

        }
        public override void Update(float interval)
        {
            // NearAttack runs first so the patrol sees this frame's state.
            this.NearAttack(200, "Attack1");
            Reciprocater.OnUpdate();
            base.Update(interval);
        }
    }
}

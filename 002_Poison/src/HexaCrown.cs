/*
 * Enemy that, while alive, fires an aimed bullet at the player every 10 seconds and a ring of 12
 * every 5 seconds. Each shot starts an attack animation, and the state returns to Idle once that
 * clip has played.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using System;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    /// <summary>
    /// このクラスは、ヘキサイコを表します。
    /// </summary>
    class HexaCrown : AnimatedEnemy
    {
        public TextureAtlas BulletTextureAtlas { get; private set; }

        public HexaCrown(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation)
        {
            var game = (SideScroller.Game as PoisonGame);
            BulletTextureAtlas = new TextureAtlas(game.ContentManager, "RiceBullet");
        }
        public float Elapsed { get; private set; }
        public int LastShoot { get; private set; }
        public int LastRadiate { get; private set; }

        public override void Update(float interval)
        {
            base.Update(interval);
            //Wastedの敵は攻撃を行わないで終了
            if (State == "Wasted")
            {
                return;
            }
            // Elapsed advances only while alive, so the schedule pauses at death.
            Elapsed += interval;
            if (LastShoot < Elapsed)
            {
                LastShoot += 10;
                var playerSideScroller = this.SideScroller as PoisonSideScroller;
                this.Shoot(BulletTextureAtlas, "N_Rice_75_0", playerSideScroller.Player, speed: 200);
                State = "Attack1";
                AnimationFrame = 0;
            }
            // At 0, 10, 20 s both fire in one update; the ring runs second, so Attack2 is the clip
            // shown.
            if (LastRadiate < Elapsed)
            {
                LastRadiate += 5;
                this.Radiate(BulletTextureAtlas, "N_Rice_75_3", 12, 20, 200);
                State = "Attack2";
                AnimationFrame = 0;
            }
            // Length × 2 − 1 is the last counter value of the clip, given two draws per animation
            // frame.
            if (State.StartsWith("Attack") && AnimationFrame > Animation.Length(State) * 2 - 1)
            {
                State = "Idle";
            }
        }
    }
}

/*
 * Enemy that, while alive, fires an aimed bullet at the player every 5 seconds, the first on its
 * first update. Each shot plays Attack2, and the state returns to Idle once the clip has finished.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using System;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    /// <summary>
    /// このクラスは、シンユーチュウカソウを表します。
    /// </summary>
    class Snake : AnimatedEnemy
    {
        public TextureAtlas BulletTextureAtlas { get; private set; }

        public Snake(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation)
        {
            var game = (SideScroller.Game as PoisonGame);
            BulletTextureAtlas = new TextureAtlas(game.ContentManager, "RiceBullet");
        }
        public float Elapsed { get; private set; }
        public int LastShoot { get; private set; }

        public override void Update(float interval)
        {
            base.Update(interval);
            //Wastedの敵は攻撃を行わないで終了
            if (State == "Wasted")
            {
                return;
            }
            // Elapsed advances only while alive, pausing the schedule at death.
            Elapsed += interval;
            if (LastShoot < Elapsed)
            {
                // Adding 5 keeps shots at 5 s, 10 s and so on, at most one per update.
                LastShoot += 5;
                var playerSideScroller = this.SideScroller as PoisonSideScroller;
                this.Shoot(BulletTextureAtlas, "N_Rice_75_0", playerSideScroller.Player, speed: 200);
                State = "Attack2";
                AnimationFrame = 0;
            }
            // Length × 2 − 1 is the last counter value of the clip.
            if (State.StartsWith("Attack") && AnimationFrame > Animation.Length(State) * 2 - 1)
            {
                State = "Idle";
            }
        }
    }
}

/*
 * Enemy that fires a ring of 8 rice bullets every 7 seconds, the first volley on its first update.
 * Its timer keeps a running schedule instead of restarting after each shot.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    /// <summary>
    /// このクラスは、アオムシを表します。
    /// </summary>
    class Caterpillar : AnimatedEnemy
    {
        public TextureAtlas BulletTextureAtlas { get; private set; }

        public Caterpillar(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation)
        {
            var game = (SideScroller.Game as PoisonGame);
            BulletTextureAtlas = new TextureAtlas(game.ContentManager, "RiceBullet");
        }
        public float Elapsed { get; private set; }
        public int LastShoot { get; private set; }

        public override void Update(float interval)
        {
            base.Update(interval);
            Elapsed += interval; 
            // LastShoot starts at 0, so the first update fires. Adding 7 keeps volleys at 7 s, 14
            // s and so on of elapsed time, at most one per update.
            if (LastShoot < Elapsed)
            {
                LastShoot += 7;
                this.Radiate(BulletTextureAtlas, "N_Rice_75_10", 8, 20, 200);
            }
        }
    }
}

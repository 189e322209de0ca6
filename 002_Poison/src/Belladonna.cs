/*
 * Enemy that, on its first death, fires a ring of 12 rice bullets 20 pixels out from its centre at
 * speed 200 before the normal death handling.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    /// <summary>
    /// このクラスは、ベラドンナを表します。
    /// </summary>
    class Belladonna : AnimatedEnemy
    {
        public TextureAtlas BulletTextureAtlas { get; private set; }

        public Belladonna(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation)
        {
            var game = (SideScroller.Game as PoisonGame);
            BulletTextureAtlas = new TextureAtlas(game.ContentManager, "RiceBullet");
        }
        protected override void OnKilled()
        {
            // Dead is still false here only on the killing hit, so the ring fires once.
            if (!Dead)
            {
                this.Radiate(BulletTextureAtlas, "N_Rice_75_4", 12, 20, 200);
            }
            base.OnKilled();
        }
    }
}

/*
 * Enemy that, on its first death, fires a ring of 12 rice bullets 20 pixels out at speed 200,
 * using a different bullet image from Belladonna.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    /// <summary>
    /// このクラスは、コンバンを表します。
    /// </summary>
    class Cowbane : AnimatedEnemy
    {
        public TextureAtlas BulletTextureAtlas { get; private set; }

        public Cowbane(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation)
        {
            var game = (SideScroller.Game as PoisonGame);
            BulletTextureAtlas = new TextureAtlas(game.ContentManager, "RiceBullet");
        }
        protected override void OnKilled()
        {
            if (!Dead)
            {
                // Runs only on the killing hit, because Dead is set by base.OnKilled afterwards.
                this.Radiate(BulletTextureAtlas, "N_Rice_75_0", 12, 20, 200);
            }
            base.OnKilled();
        }
    }
}

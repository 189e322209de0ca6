/*
 * Stationary enemy that launches a wasp projectile at the player every 5 seconds, the first on its
 * first update. Each wasp is a new sprite of the loaded texture, centred and drawn at three times
 * its size.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using Sprite = sollavex.Millefoglie.Sprite;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    /// <summary>
    /// このクラスは、バッハチの巣を表します。
    /// </summary>
    class WaspNest : AnimatedEnemy
    {
        public Texture2D WaspTexture { get; private set; }
        public WaspNest(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info, animation)
        {
            WaspTexture = sideScroller.Game.Content.Load<Texture2D>("Texture\\Wasp");
        }
        public override void OnAdded()
        {
            base.OnAdded();
            // Set after base.OnAdded so the body stays fixed and unaffected by gravity.
            Body.IgnoreGravity = true;
            Body.BodyType = BodyType.Static;
        }
        public float Elapsed { get; private set; }
        public int LastShoot { get; private set; }

        public override void Update(float interval)
        {
            base.Update(interval);
            Elapsed += interval;
            if (LastShoot < Elapsed)
            {
                LastShoot += 5;
                // Each drop gets its own sprite, centred on the texture's middle so it rotates and
                // sits around its position.
                var sprite = new Sprite() { Texture = WaspTexture, Center = WaspTexture.Bounds.Size.ToVector2() / 2, Scale = new Vector2(3, 3) };
                var playerSideScroller = this.SideScroller as PoisonSideScroller;
                this.Shoot(sprite, playerSideScroller.Player, 200);
            }
        }
    }
}

/*
 * Projectile that flies on a dynamic physics body with a small sensor circle and turns its sprite
 * to face its velocity. On touching anything except the player, it damages an enemy it hits by 1
 * and removes itself.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using System;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    class Drop : Entity
    {
        private Player Player;
        private Fixture Sensor;
        private OnCollisionEventHandler collideHander;
        public Drop(SideScroller sideScroller, Player player, TextureAtlas playerTextureAtlas) : base(sideScroller)
        {
            Player = player;
            Geometry = new AtlasSprite()
            {
                Atlas = playerTextureAtlas,
                Key = "drop",
                Center = playerTextureAtlas["drop"].Size.ToVector2() / 2
            };
            Body = new Body()
            {
                BodyType = BodyType.Dynamic,
                FixedRotation = true,
                LinearDamping = 0.5f,
                IsBullet = true,
                Tag = this
            };
            // A radius of 10 pixels converted to physics units by the scroller's scale.
            Sensor = Body.CreateCircle(10 / SideScroller.Scale, 0.1f);
            Sensor.IsSensor = true;
            // The delegate is kept in a field so the same instance can be unsubscribed after the
            // hit.
            collideHander = OnCollide;
            Sensor.OnCollision += collideHander;
        }
        public override void OnDraw(float interval)
        {
            var v = Body.LinearVelocity;
            // Velocity angle from Atan2, turned back a quarter turn to match the sprite's
            // orientation.
            Geometry.Rotate = MathF.Atan2(v.Y, v.X) - MathF.PI / 2;
            base.OnDraw(interval);
        }
        private bool OnCollide(Fixture f1, Fixture f2, nkast.Aether.Physics2D.Dynamics.Contacts.Contact c)
        {
            // Picks whichever of the two fixtures does not belong to this drop.
            var t = (f1.Body.Tag == this ? f2.Body : f1.Body).Tag;
            if (t is Player)
            {
                // Passing through the player leaves the drop alive.
                return true;
            }
            if (t is Enemy e)
            {
                e.AddDamage(1, Body);
            }
            // Terrain or any other tagged body also ends the drop; only enemies take damage.
            SideScroller.RemoveEntity(this);
            Sensor.OnCollision -= collideHander;
            return true;
        }
    }
}

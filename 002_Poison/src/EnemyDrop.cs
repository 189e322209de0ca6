/*
 * An enemy's projectile: a gravity-free, undamped bullet body with one small sensor circle, so it
 * flies straight at whatever velocity is set on it while its sprite turns to face that velocity on
 * each draw. Its first contact with anything but an Enemy or another EnemyDrop ends it, costing a
 * Player one point of damage before it leaves the scene.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using nkast.Aether.Physics2D.Common;
using nkast.Aether.Physics2D.Dynamics;
using nkast.Aether.Physics2D.Dynamics.Contacts;

namespace Poison
{
    class EnemyDrop : Entity
    {
        Enemy Enemy;

        Fixture Sensor;
        /// <summary>
        /// Kept so the same delegate added to the sensor can be detached in OnCollide.
        /// </summary>
        OnCollisionEventHandler collideHander;

        public EnemyDrop(SideScroller sideScroller, Enemy enemy, TextureAtlas textureAtlas, string key)
            : base(sideScroller)
        {
            Enemy = enemy;

            Geometry = new AtlasSprite()
            {
                Atlas = textureAtlas,
                Key = key,
                Center = textureAtlas[key].Size.ToVector2() / 2
            };

            Body = new Body()
            {
                BodyType = BodyType.Dynamic,
                FixedRotation = true,
                LinearDamping = 0,
                IsBullet = true,
                Tag = this,
                IgnoreGravity = true
            };

            // The radius is 10 pixels, converted to world units by dividing by SideScroller.Scale.
            Sensor = Body.CreateCircle(10f / SideScroller.Scale, 0.1f);
            Sensor.IsSensor = true;

            collideHander = OnCollide;

            Sensor.OnCollision += collideHander;
        }

        public EnemyDrop(SideScroller sideScroller, Enemy enemy, Geometry geometry)
            : base(sideScroller)
        {
            Enemy = enemy;

            Geometry = geometry;

            Body = new Body()
            {
                BodyType = BodyType.Dynamic,
                FixedRotation = true,
                LinearDamping = 0,
                IsBullet = true,
                Tag = this,
                IgnoreGravity = true
            };

            Sensor = Body.CreateCircle(10f / SideScroller.Scale, 0.1f);
            Sensor.IsSensor = true;

            collideHander = OnCollide;

            Sensor.OnCollision += collideHander;
        }

        public override void OnDraw(float interval)
        {
            var v = Body.LinearVelocity;
            // Heading of the velocity minus a quarter turn: velocity (0, 3) gives rotation 0, and
            // velocity (4, 0) gives -π/2.
            Geometry.Rotate = MathF.Atan2(v.Y, v.X) - MathF.PI / 2;

            base.OnDraw(interval);
        }

        private bool OnCollide(Fixture f1, Fixture f2, Contact c)
        {
            var target = f1.Body.Tag == this ? f2.Body : f1.Body;
            var go = target.Tag;

            // Returning true on a sensor exerts no force, so enemies and other drops are simply
            // passed through.
            if (go is Enemy || go is EnemyDrop)
            {
                return true;
            }

            if (go is Player player)
            {
                player.AddDamage(1, Body);
            }

            // Bodies with a null Tag fail both type tests above and also end the drop.
            SideScroller.RemoveEntity(this);
            Sensor.OnCollision -= collideHander;

            return true;
        }
    }
}

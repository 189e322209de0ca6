/*
 * Makes an animated enemy patrol back and forth. AddSensors attaches four terrain-counting sensor
 * fixtures to the enemy's body: rectangles under the left and right edges and circles at the
 * sides. It must run before OnUpdate. Each OnUpdate then pushes the enemy along its facing and
 * turns it when a side sensor touches terrain or a foot sensor loses the ground.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using System;
using nkast.Aether.Physics2D.Dynamics;
using nkast.Aether.Physics2D.Dynamics.Contacts;

namespace Poison
{
    /// <summary>
    /// このクラスは、StandingEntityを往復させる振る舞いを表します。
    /// </summary>
    class Reciprocater
    {
        public AnimatedEnemy Enemy { get; private set; }
        /// <summary>
        /// Foot sensors detect ground under each edge; side sensors detect walls at mid-height.
        /// </summary>
        CountSensor CountFootLeft { get; set; }
        CountSensor CountFootRight { get; set; }
        CountSensor CountSideLeft { get; set; }
        CountSensor CountSideRight { get; set; }

        /// <summary>
        /// <see cref="Reciprocater"/>の新しいインスタンスを作成します。
        /// </summary>
        /// <param name="enemy">動かす対象</param>
        public Reciprocater(AnimatedEnemy enemy)
        {
            Enemy = enemy;
        }
        /// <summary>
        /// <see cref="Reciprocater"/>の幅調整のためのセンサーを追加します。
        /// </summary>
        public void AddSensors()
        {
            var ss = Enemy.SideScroller;
            var size = Enemy.Info.Size / ss.Scale;
            // Offsets are body-local: half the size left or right and half down puts each foot
            // rectangle, 20 × 50 pixels, at a lower corner.
            CountFootLeft = new CountSensor(Enemy, size * new Vector2(-0.5f, 0.5f), new Vector2(20, 50) / ss.Scale);
            CountFootRight = new CountSensor(Enemy, size * new Vector2(0.5f, 0.5f), new Vector2(20, 50) / ss.Scale);
            CountSideLeft = new CountSensor(Enemy, size * new Vector2(-0.5f, 0));
            CountSideRight = new CountSensor(Enemy, size * new Vector2(0.5f, 0));
        }
        /// <summary>
        /// <see cref="Reciprocater"/>の <see cref="Enemy"/>の振る舞いを更新します。このメソッドはループの中で使用してください。
        /// </summary>
        public void OnUpdate()
        {
            //死んでいるときと落下しているときは飛んではいけない
            if (Enemy.State == "Wasted" || !Enemy.IsStanding)
            {
                // The force below is not applied while dead or airborne.
                return;
            }
            //攻撃中は飛んではいけない
            if (Enemy.State.StartsWith("Attack"))
            {
                return;
            }
            // HorizontalFlip true pushes toward +X, false toward −X, with an equal negative-Y
            // part; unlike MoveToPlayer the force is not scaled by mass.
            Enemy.Body.ApplyForce(Enemy.Info.RunForce * new Vector2((Enemy.HorizontalFlip ? 1 : -1), -1));
            Enemy.State = "Run";
            // Left is tested before right, so when both sides are blocked the enemy ends facing
            // −X.
            if (CountSideLeft.Count > 0 || CountFootLeft.Count == 0)
            {
                Enemy.HorizontalFlip = true;
            }
            if (CountSideRight.Count > 0 || CountFootRight.Count == 0)
            {
                Enemy.HorizontalFlip = false;
            }
        }
        /// <summary>
        /// Counts the terrain fixtures currently overlapping one sensor: begin-contact adds one and
        /// separation subtracts one, so Count &gt; 0 means touching terrain.
        /// </summary>
        class CountSensor
        {
            public StandingEntity Entity { get; private set; }
            public int Count { get; private set; }
            public CountSensor(StandingEntity entity, Vector2 offset)
            {
                var ss = entity.SideScroller;
                Entity = entity;
                // Circle of 10 pixels' radius converted to physics units.
                var fixture = Entity.Body.CreateCircle(10 / ss.Scale, 0.1f, offset);
                fixture.IsSensor = true;
                fixture.Friction = 0;
                fixture.Restitution = 0;
                fixture.OnCollision += OnCollide;
                fixture.OnSeparation += OnSeparate;
            }
            public CountSensor(StandingEntity entity, Vector2 offset, Vector2 size)
            {
                Entity = entity;
                var fixture = Entity.Body.CreateRectangle(size.X, size.Y, 0.1f, offset);
                fixture.IsSensor = true;
                fixture.Friction = 0;
                fixture.Restitution = 0;
                fixture.OnCollision += OnCollide;
                fixture.OnSeparation += OnSeparate;
            }
            private void OnSeparate(Fixture f1, Fixture f2, Contact c)
            {
                // Only bodies tagged as Terrain change the count, matching the increment in
                // OnCollide.
                if ((f1.Body == Entity.Body ? f2.Body : f1.Body).Tag is Terrain)
                {
                    Count--;
                }
            }
            private bool OnCollide(Fixture f1, Fixture f2, Contact c)
            {
                if ((f1.Body == Entity.Body ? f2.Body : f1.Body).Tag is Terrain)
                {
                    Count++;
                }
                // Returning true keeps the contact so that its separation is reported later.
                return true;
            }
        }
    }
}

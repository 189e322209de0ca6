using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using nkast.Aether.Physics2D.Dynamics;
using nkast.Aether.Physics2D.Dynamics.Contacts;

namespace Poison
{
    class Medicine : StandingEntity
    {
        public Medicine(SideScroller sideScroller, StaticEnemyInfo info, Geometry geometry)
            : base(sideScroller, info)
        {
            Geometry = geometry;
            // As in StaticEnemy, the info offset is the sprite's centre and replaces the entity offset.
            Geometry.Center = info.Offset;
            Offset = Vector2.Zero;
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // The handler is attached here rather than in the constructor, after the base has
            // added the body.
            Body.OnCollision += OnCollide;
        }

        private bool OnCollide(Fixture f1, Fixture f2, Contact c)
        {
            var target = f1.Body == Body ? f2.Body : f1.Body;
            var go = target.Tag;

            // Only the player consumes medicine: it is removed, health returns to the configured
            // maximum and every abnormal status is cleared. The handler is then detached so that a
            // second fixture pair in the same step cannot remove it again.
            if (go is Player player)
            {
                SideScroller.RemoveEntity(this);
                Body.OnCollision -= OnCollide;
                player.HP = player.Info.MaxHP;
                (SideScroller as PoisonSideScroller).Abnormality.Reset();
            }

            return true;
        }
    }
}

/*
 * Base for enemies drawn by a single given geometry. The constructor sets the geometry's Center to
 * the info's Offset, and OnDraw fades a dead enemy out and then removes it from the side scroller.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;

namespace Poison
{
    abstract class StaticEnemy : Enemy
    {
        protected StaticEnemy(SideScroller sideScroller, StaticEnemyInfo info, Geometry geometry) : base(sideScroller, info)
        {
            this.Geometry = geometry;
            this.Geometry.Center = info.Offset;
            this.Offset = Vector2.Zero;
        }

        public override void OnDraw(float interval)
        {
            base.OnDraw(interval);

            // Alpha drops by 5 per draw, so a Fade of 255 lasts 51 draws; IsRemoved keeps the
            // removal from repeating.
            if (this.Dead)
            {
                if (this.Fade > 0)
                {
                    this.Fade -= 5;
                    this.Geometry.Color = new Color(255, 255, 255, this.Fade);
                }
                else
                {
                    if (!this.IsRemoved)
                    {
                        this.IsRemoved = true;
                        this.SideScroller.RemoveEntity(this);
                    }
                }
            }
        }
    }
}

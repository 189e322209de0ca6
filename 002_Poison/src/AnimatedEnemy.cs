/*
 * Base for enemies drawn with an SS6 animation whose root sprite serves as the entity's geometry.
 * OnDraw advances a frame counter that the animation reads at half rate, so each animation frame
 * lasts two draws. After a kill the Wasted clip, or Idle when there is none, plays once. The
 * sprites then fade by 5 alpha per draw, and the enemy removes itself from the scroller once.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace Poison
{
    abstract class AnimatedEnemy : Enemy
    {
        public SS6Animation Animation { get; private set; }
        public string State { get; set; } = "Idle";
        public int AnimationFrame { get; set; }
        public bool HorizontalFlip { get; set; }

        protected AnimatedEnemy(SideScroller sideScroller, StandingEntityInfo info, SS6Animation animation) : base(sideScroller, info)
        {
            Animation = animation;
            Animation.Scale = info.Scale;
            Geometry = Animation.RootSprite;
        }
        public override void OnAdded()
        {
            foreach (var sprite in Animation.Sprites)
            {
                // Every sprite of the rig is added, not only the root, so all parts are drawn.
                SideScroller.GeometryBatchRenderer.AddGeometry(sprite);
            }
            base.OnAdded();
        }
        public override void OnDraw(float interval)
        {
            if (State != "Wasted")
            {
                AnimationFrame++;
            }
            else if (AnimationFrame < Animation.Length(Animation.Contains("Wasted") ? "Wasted" : "Idle") * 2 - 1)
            {
                // Stops on the clip's last frame: a 10-frame clip runs the counter to 19, and 19 /
                // 2 shows frame 9.
                AnimationFrame++;
            }
            else if (Fade > 0)
            {
                // Starting from 255, the fade takes 51 draws to reach 0.
                Fade -= 5;
                foreach (var sprite in Animation.Sprites)
                {
                    sprite.Color = new Color(255, 255, 255, Fade);
                }
            }
            else if (!IsRemoved)
            {
                // Set before removal so later draws do not remove the entity again.
                IsRemoved = true;
                SideScroller.RemoveEntity(this);
            }
            if (State == "Wasted" && !Animation.Contains("Wasted"))
            {
                Animation.Update("Idle", AnimationFrame / 2, HorizontalFlip);
            }
            else
            {
                Animation.Update(State, AnimationFrame / 2, HorizontalFlip);
            }
            base.OnDraw(interval);
        }
        public override void Update(float interval)
        {
            base.Update(interval);
        }
        protected override void OnKilled()
        {
            // Dead is still false on the first kill because base.OnKilled sets it afterwards.
            if (!Dead)
            {
                State = "Wasted";
                AnimationFrame = 0;
            }
            base.OnKilled();
        }
    }
}

/*
 * A sprite that falls into view from above with a bounce, advancing one step per OnDraw call, and
 * sets Dropped once Progress passes Length. Its y position is Ease(Progress / Length) * 606 - 400,
 * so it travels from -400 down to 206. OnUpdate is empty here for subclasses to fill.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;

namespace Poison
{
    class Overlay : AtlasSprite
    {
        protected const int Length = 90;

        public int Progress { get; protected set; }

        public bool Dropped { get; private set; }

        public GeometryBatchRenderer Renderer { get; private set; }

        public Overlay(GeometryBatchRenderer renderer, TextureAtlas atlas, string key)
        {
            this.Renderer = renderer;
            this.Atlas = atlas;
            this.Key = key;
            this.Position = new Vector2(0, -500);
            this.ZOrder = 10000;
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnDraw()
        {
            if (this.Progress <= Length)
            {
                this.Progress++;
                this.Position = new Vector2(0, (Ease(this.Progress / (float)Length) * 606 - 400));
            }
            else
            {
                this.Dropped = true;
            }
        }

        /// <summary>
        /// Four parabolic arcs that reach 1 and dip back to 3/4, 15/16 and 63/64: a bounce-out
        /// curve that ends at 1 when x = 1. For example, x = 0.5 gives about 0.766, so y is about
        /// 64.
        /// </summary>
        protected float Ease(float x)
        {
            if (x < 4 / 11f)
            {
                return (121 / 16f) * x * x;
            }
            else if (x < 8 / 11f)
            {
                x -= 6 / 11f;
                return (121 / 16f) * x * x + 3 / 4f;
            }
            else if (x < 10 / 11f)
            {
                x -= 9 / 11f;
                return (121 / 16f) * x * x + 15 / 16f;
            }
            else
            {
                x -= 21 / 22f;
                return (121 / 16f) * x * x + 63 / 64f;
            }
        }
    }
}

/*
 * Keeps countdown timers for the poison, freeze, inverted and flash debuffs of one
 * PoisonSideScroller and draws the flash as a white overlay over the whole window. The Start
 * methods arm a timer, OnUpdate must run every frame with the elapsed seconds to count the timers
 * down, fade the overlay and deal poison damage, and Reset zeroes the timers and hides the
 * overlay. Freeze and inverted are only counted here; whoever reads them decides their effect.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework.Graphics;

namespace Poison
{
    /// <summary>
    /// このクラスはPoisonSideScrollerの状態異常処理をまとめます。主には画面上のデバフ効果
    /// </summary>
    class Abnormality
    {
        public float FreezeRestTime { get; private set; }
        public float PoisonRestTime { get; private set; }
        public int PosionNext { get; private set; }
        public float InvertedRestTime { get; private set; }
        public float FlashRestTime { get; private set; }
        public float FlashLength { get; private set; }
        /// <summary>
        /// Window-sized quad registered with the UI renderer; only its alpha channel changes,
        /// starting at 0 so it is invisible.
        /// </summary>
        Primitives Screen { get; set; }
        PoisonSideScroller SideScroller { get; set; }

        public Abnormality(PoisonSideScroller ss)
        {
            SideScroller = ss;
            var size = ss.Game.Window.ClientBounds.Size.ToVector2();
            Screen = new Primitives()
            {
                Vertices = new Microsoft.Xna.Framework.Vector2[]
                {
                    new Microsoft.Xna.Framework.Vector2(0,0),
                    new Microsoft.Xna.Framework.Vector2(size.X,0),
                    new Microsoft.Xna.Framework.Vector2(size.X,size.Y),
                    new Microsoft.Xna.Framework.Vector2(0,size.Y)
                },
                UVs = new Microsoft.Xna.Framework.Vector2[4],
                Color = new Microsoft.Xna.Framework.Color(255, 255, 255, 0)
            };
            Triangulator.Triangulate(Screen);
            ss.GameUIRenderer.AddGeometry(Screen);
        }
        public void OnUpdate(float interval)
        {
            // Timers keep falling below zero; every check compares against zero instead of
            // clamping.
            FreezeRestTime -= interval;
            PoisonRestTime -= interval;
            InvertedRestTime -= interval;
            FlashRestTime -= interval;
            if (FlashRestTime > 0)
            {
                // Fade-out in the last second: alpha follows the remaining time, e.g. 0.5 s left
                // gives 150 × 0.5 = 75.
                if (FlashRestTime < 1)
                {
                    Screen.Color = new Microsoft.Xna.Framework.Color(255, 255, 255, (int)(150 * FlashRestTime));
                }
                // Fade-in in the first second: length 3 with 2.5 s left gives 150 × 0.5 = 75.
                // Below a 2 s length both branches hold and this one wins; in between, alpha keeps
                // its last value.
                if (FlashLength - 1 < FlashRestTime)
                {
                    Screen.Color = new Microsoft.Xna.Framework.Color(255, 255, 255, (int)(150 * (FlashLength - FlashRestTime)));
                }
            }
            // One damage point each time the remaining time drops below the next whole second:
            // StartPoison(3.5) hits at 3, 2 and 1 s left, at most once per call.
            if (PoisonRestTime > 0 && PoisonRestTime < PosionNext)
            {
                PosionNext--;
                (SideScroller.Player as Player).AddDamage(1, null);
            }
        }
        public void StartFlash(float length)
        {
            FlashLength = FlashRestTime = length;
        }
        public void StartFreeze(float length)
        {
            FreezeRestTime = length;
        }
        public void StartInverted(float length)
        {
            InvertedRestTime = length;
        }
        public void StartPoison(float length)
        {
            PoisonRestTime = length;
            PosionNext = (int)length;
        }
        public void Reset()
        {
            FreezeRestTime = 0;
            PoisonRestTime = 0;
            InvertedRestTime = 0;
            FlashRestTime = 0;
            Screen.Color = new Microsoft.Xna.Framework.Color(255, 255, 255, 0);
        }
    }
}

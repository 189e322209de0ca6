/*
 * A pause menu that drops in like any Overlay, lets the player pick resume, restart or return to
 * title, and rises back out before resuming the side scroller. Key serves both as the shown image
 * and as the menu state. "Pause" offers three choices, while the confirmation images "Pause_Again"
 * and "Pause_Title" offer two, each with its own cursor position table. OnUpdate moves the cursor
 * and applies choices. OnDraw runs the drop while not Dropped; once choosing resume has pushed
 * Progress past 91, it plays the drop in reverse and then calls SideScroller.Resume.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Poison
{
    class PauseOverlay : Overlay
    {
        public AtlasSprite Cursor { get; private set; }

        public PoisonSideScroller SideScroller { get; private set; }

        public int CurrentPos { get; private set; }

        /// <summary>
        /// Cursor spots for the three-choice "Pause" image, indexed by CurrentPos 0 to 2.
        /// </summary>
        private Vector2[] CursorPositions3 = new Vector2[]
        {
            new Vector2(183, 210),
            new Vector2(490, 210),
            new Vector2(806, 210),
        };

        /// <summary>
        /// Cursor spots for the two-choice confirmation images, indexed by CurrentPos 0 and 1.
        /// </summary>
        private Vector2[] CursorPositions2 = new Vector2[]
        {
            new Vector2(432, 210),
            new Vector2(640, 210),
        };

        public PauseOverlay(PoisonSideScroller sideScroller, GeometryBatchRenderer renderer, TextureAtlas atlas) : base(renderer, atlas, "Pause")
        {
            this.SideScroller = sideScroller;

            // The cursor is registered with the renderer and made a child of the overlay; ZOrder
            // 10001 keeps it above the overlay's 10000.
            this.Cursor = new AtlasSprite
            {
                Atlas = this.Atlas,
                Key = "Pause_Icon",
                ZOrder = 10001,
            };
            this.Renderer.AddGeometry(this.Cursor);
            this.AddChild(this.Cursor);
        }

        public override void OnDraw()
        {
            if (!this.Dropped)
            {
                base.OnDraw();
            }
            else
            {
                // After the drop, Progress stays at 91 until choosing the first option bumps it to
                // 92. From then on, each draw raises Progress and feeds 2 - Progress / Length into
                // Ease, so the bounce plays backwards; at 180 this gives Ease(0) and y = -400.
                if (91 < this.Progress && this.Progress <= 180)
                {
                    this.Progress++;
                    this.Position = new Vector2(0, Ease(2 - (this.Progress / (float)Length)) * 606 - 400);
                }
                else if (181 <= this.Progress)
                {
                    // Once the rise ends at 181, control returns to the side scroller; this check
                    // repeats on every later draw call.
                    this.SideScroller.Resume();
                }
            }
        }

        public override void OnUpdate()
        {
            var game = this.SideScroller.Game as PoisonGame;
            var inputManager = game.InputManager;

            // Input is refreshed and acted on only while no transition is running, so presses are
            // ignored once a restart or title change has started.
            if (!game.Transition.IsTransiting)
            {
                inputManager.OnUpdate();
            }

            if (!game.Transition.IsTransiting)
            {
                // Because of the else-if chain, a Key changed in this branch is handled only from
                // the next update, so the same press cannot also confirm inside the new image.
                if (this.Key == "Pause")
                {
                    if (inputManager.GetState(Keys.Left, JoystickAxis.PositiveX, -1) == ButtonState.Trigger && CurrentPos > 0)
                    {
                        this.CurrentPos--;
                    }

                    if (inputManager.GetState(Keys.Right, JoystickAxis.PositiveX, 1) == ButtonState.Trigger && CurrentPos < 2)
                    {
                        this.CurrentPos++;
                    }

                    // The cursor is re-placed on every update even if nothing moved; CurrentPos is
                    // always 0 to 2 in this state.
                    this.Cursor.Position = this.CursorPositions3[this.CurrentPos];

                    if (inputManager.GetState(Keys.Space, JoystickButton.B) == ButtonState.Trigger)
                    {
                        if (CurrentPos == 0)
                        {
                            // Resume: moving Progress off 91 is what lets OnDraw start the reverse
                            // animation.
                            this.Progress++;
                        }
                        else if (CurrentPos == 1)
                        {
                            // Switching Key shows a confirmation image, and the cursor starts on
                            // slot 1, which leads back to this menu.
                            this.Key = "Pause_Again";
                            this.CurrentPos = 1;
                        }
                        else if (CurrentPos == 2)
                        {
                            this.Key = "Pause_Title";
                            this.CurrentPos = 1;
                        }
                    }
                }
                else if (this.Key == "Pause_Again")
                {
                    if (inputManager.GetState(Keys.Left, JoystickAxis.PositiveX, -1) == ButtonState.Trigger && CurrentPos > 0)
                    {
                        this.CurrentPos--;
                    }

                    if (inputManager.GetState(Keys.Right, JoystickAxis.PositiveX, 1) == ButtonState.Trigger && CurrentPos < 1)
                    {
                        this.CurrentPos++;
                    }

                    this.Cursor.Position = this.CursorPositions2[this.CurrentPos];

                    if (inputManager.GetState(Keys.Space, JoystickButton.B) == ButtonState.Trigger)
                    {
                        // Confirming fades the music and replaces the scene, through the
                        // transition, with a new PoisonSideScroller created with arguments 0 and
                        // 0.
                        if (CurrentPos == 0)
                        {
                            game.BGMPlayer.BeginFadeOut();

                            var scene = new PoisonSideScroller(game, game.ContentManager, 0, 0);
                            game.ChangeScene(scene);
                        }
                        else if (CurrentPos == 1)
                        {
                            // Slot 1 returns to the three-choice menu with the cursor on its first
                            // choice.
                            this.Key = "Pause";
                            this.CurrentPos = 0;
                        }
                    }
                }
                else if (this.Key == "Pause_Title")
                {
                    if (inputManager.GetState(Keys.Left, JoystickAxis.PositiveX, -1) == ButtonState.Trigger && CurrentPos > 0)
                    {
                        this.CurrentPos--;
                    }

                    if (inputManager.GetState(Keys.Right, JoystickAxis.PositiveX, 1) == ButtonState.Trigger && CurrentPos < 1)
                    {
                        this.CurrentPos++;
                    }

                    this.Cursor.Position = this.CursorPositions2[this.CurrentPos];

                    if (inputManager.GetState(Keys.Space, JoystickButton.B) == ButtonState.Trigger)
                    {
                        // Confirming fades the music and switches to the title scene through the
                        // transition.
                        if (CurrentPos == 0)
                        {
                            game.BGMPlayer.BeginFadeOut();
                            game.ChangeScene(new Title(game, game.ContentManager, false));
                        }
                        else if (CurrentPos == 1)
                        {
                            this.Key = "Pause";
                            this.CurrentPos = 0;
                        }
                    }
                }
            }

            base.OnUpdate();
        }
    }
}

/*
 * Shows a scrollable gallery of character cards read from Book.json, three at a time, along with
 * arrow sprites, a title, a back label and each card's name and description text. The constructor
 * builds every sprite once and registers it with the scene's GeometryBatchRenderer. OnDraw then
 * reads input, moves the cards according to Current, lets the base scene draw the geometry, and
 * draws the text with its own SpriteBatch on top. The card layout pass and the text pass both
 * compute positions from Current with the same formula, so each text stays on its card.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Poison
{
    class Book : Scene
    {
        /// <summary>
        /// The arrow sprites are kept as fields so OnDraw can rescale and dim them each frame; the
        /// other decorative sprites need no later access.
        /// </summary>
        private AtlasSprite TriangleLeft { get; set; }

        private AtlasSprite TriangleRight { get; set; }

        private AtlasSprite[] Cards { get; set; }

        private BookCard[] Data { get; set; }

        /// <summary>
        /// Index of the leftmost visible card; it starts at 0, and OnDraw moves it one step at a
        /// time between 0 and 17, showing cards Current to Current + 2.
        /// </summary>
        private int Current { get; set; }

        public SpriteFont FontName { get; private set; }

        public SpriteFont FontDescription { get; private set; }

        public SpriteBatch FontRenderer { get; private set; }

        public Book(Game game, MultiContentManager contentManager) : base(game, contentManager)
        {
            var book = new TextureAtlas(contentManager, "PoisonBook");
            var character = new TextureAtlas(contentManager, "PoisonBookCharacters");

            // The background is at ZOrder -10, cards use 1 and characters use 2, so each character
            // is drawn over its window.
            var back = new AtlasSprite
            {
                Atlas = book,
                Key = "PT_Book_Bg",
                ZOrder = -10,
            };
            this.GeometryBatchRenderer.AddGeometry(back);

            var title = new AtlasSprite
            {
                Atlas = book,
                Key = "PT_Book_Title",
                Position = new Vector2(228, 25),
            };
            this.GeometryBatchRenderer.AddGeometry(title);

            var exit = new AtlasSprite
            {
                Atlas = book,
                Key = "PT_Book_Back",
                Position = new Vector2(239, 671),
            };
            this.GeometryBatchRenderer.AddGeometry(exit);

            this.TriangleLeft = new AtlasSprite
            {
                Atlas = book,
                Key = "PT_Book_Left",
                Position = new Vector2(31, 324),
            };
            this.GeometryBatchRenderer.AddGeometry(this.TriangleLeft);

            this.TriangleRight = new AtlasSprite
            {
                Atlas = book,
                Key = "PT_Book_Right",
                Position = new Vector2(1189, 324),
            };
            this.GeometryBatchRenderer.AddGeometry(this.TriangleRight);

            // Each entry of the JSON array becomes one BookCard and one card window; an array with
            // no entries leaves the gallery empty.
            var dataContent = contentManager.ContentDirectories.ReadAllText("Data\\Book.json");
            this.Data = JsonConvert.DeserializeObject<BookCard[]>(dataContent);

            this.Cards = new AtlasSprite[this.Data.Length];

            for (int i = 0; i < this.Data.Length; i++)
            {
                // Alpha 153 makes the window about 60% opaque (153 / 255 = 0.6). The starting x
                // spaces cards 350 px apart from 116, so card 2 starts at 816, the same layout
                // OnDraw produces while Current is 0.
                this.Cards[i] = new AtlasSprite
                {
                    Atlas = book,
                    Key = "PT_Book_Window",
                    ZOrder = 1,
                    Color = new Color(255, 255, 255, 153),
                    Position = new Vector2(116 + 350 * i, 162)
                };

                // The character image is looked up in the character atlas by the entry's key and
                // scaled uniformly by the entry's scale, which is 1 when the JSON omits it.
                var character2 = new AtlasSprite
                {
                    Atlas = character,
                    Key = this.Data[i].Key,
                    Position = new Vector2(168, 151),
                    Scale = Vector2.One * this.Data[i].Scale,
                    ZOrder = 2,
                };
                // Center is set to half the atlas region's size, so a 200x300 region gives (100,
                // 150), the middle of the image.
                character2.Center = character[character2.Key].Size.ToVector2() / 2f;

                // OnDraw repositions only the cards, so the character relies on this parent link
                // to follow its card; it is still added to the renderer separately so that it gets
                // drawn.
                this.Cards[i].AddChild(character2);
                this.GeometryBatchRenderer.AddGeometry(this.Cards[i]);
                this.GeometryBatchRenderer.AddGeometry(character2);
            }

            this.FontName = contentManager.Load<SpriteFont>("Font\\roundedM+1c-Bold-24BookName");
            this.FontDescription = contentManager.Load<SpriteFont>("Font\\roundedM+1c-Bold-24BookDescription");

            // A separate SpriteBatch for the name and description text, which OnDraw uses after
            // the geometry has been drawn.
            this.FontRenderer = new SpriteBatch(this.Game.GraphicsDevice);
        }

        /// <summary>
        /// Input handling and card layout both run here, once per drawn frame.
        /// </summary>
        public override void OnDraw(float interval)
        {
            var game = this.Game as PoisonGame;
            var inputManager = game.InputManager;

            // The input manager's state is refreshed only while no scene transition is running.
            if (!game.Transition.IsTransiting)
            {
                inputManager.OnUpdate();
            }

            // Space or joystick B returns to the title screen, with the swap handled by
            // PoisonGame.ChangeScene and its transition.
            if (!game.Transition.IsTransiting && inputManager.GetState(Keys.Space, JoystickButton.B) == ButtonState.Trigger)
            {
                game.ChangeScene(new Title(this.Game, game.ContentManager, true));
            }

            // The left state is read once and reused below for the arrow's scale. A Trigger moves
            // back by one card, and the guard stops Current from dropping below 0.
            var left = inputManager.GetState(Keys.Left, JoystickAxis.PositiveX, -1);
            if (left == ButtonState.Trigger && Current > 0)
            {
                Current--;
            }

            var right = inputManager.GetState(Keys.Right, JoystickAxis.PositiveX, 1);
            // Current stops at 17, so the rightmost view shows cards 17 to 19.
            if (right == ButtonState.Trigger && Current < 17)
            {
                Current++;
            }

            // Each arrow is drawn 10% larger while its direction reports Released. Multiplying its
            // color by 0.7 darkens and fades it once Current reaches the end that arrow points to.
            this.TriangleLeft.Scale = Vector2.One * (left == ButtonState.Released ? 1.1f : 1);
            this.TriangleLeft.Color = new Color(255, 255, 255, 255) * (Current > 0 ? 1 : 0.7f);

            this.TriangleRight.Scale = Vector2.One * (right == ButtonState.Released ? 1.1f : 1); ;
            this.TriangleRight.Color = new Color(255, 255, 255, 255) * (Current < 17 ? 1 : 0.7f);

            for (int i = 0; i < Cards.Length; i++)
            {
                // j is the card's slot relative to Current; only slots 0 to 2 stay on screen and
                // the rest are parked at y = -1000. For example, Current = 4 with i = 5 gives j =
                // 1, x = 466, y = 162, while i = 3 gives j = -1 and is hidden.
                int j = i - Current;

                float x = 116 + 350 * j;
                int y = 0 <= j && j <= 2 ? 162 : -1000;

                Cards[i].Position = new Vector2(x, y);
            }

            // The base scene draws the geometry first, so the text batch that follows appears on
            // top of the cards.
            base.OnDraw(interval);

            FontRenderer.Begin(SpriteSortMode.Deferred, null, null, null, null);

            for (int i = 0; i < Cards.Length; i++)
            {
                // Repeats the card layout formula so each card's text follows its window, hidden
                // cards included.
                int j = i - Current;

                float x = 116 + 350 * j;
                int y = 0 <= j && j <= 2 ? 162 : -1000;

                var position = new Vector2(x, y);

                // The name is centered on the point (169, 317) within the card by subtracting half
                // its measured size on both axes.
                var size = FontName.MeasureString(this.Data[i].Name) / 2f;
                FontRenderer.DrawString(FontName, this.Data[i].Name, new Vector2(169, 317) + position - size, new Color(70, 62, 54));

                // The description is centered only horizontally; the zero y factor keeps its top
                // at 363 plus the card's y, so extra lines grow downward.
                size = FontDescription.MeasureString(this.Data[i].Description) * new Vector2(0.5f, 0);
                FontRenderer.DrawString(FontDescription, this.Data[i].Description, new Vector2(169, 363) + position - size, new Color(70, 62, 54));
            }

            FontRenderer.End();

            // SpriteBatch replaces the device's rasterizer and blend states, so the states
            // PoisonGame.Draw sets are restored here for whatever draws after the scene, such as
            // the transition.
            Game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            Game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
        }
    }
}

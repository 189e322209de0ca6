/*
 * Runs one stage of the side-scroller. The constructor reads the stage file through StageInfo,
 * then builds the backdrops, terrain, player and enemies, and sets up a separate UI renderer for
 * the HP bar, status icons, stage name and score. OnUpdate polls input and acts on overlays; while
 * the stage is unpaused it also advances the base class and the status effects. OnDraw draws the
 * backdrops, the field and then the UI, eases the HP bar and score display toward their real
 * values, and opens the failure or clear overlay. The two methods share the Overlay property:
 * while it is set, no new overlay is opened, and once it reports Dropped, Space leaves for the
 * next stage or the title.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ButtonState = sollavex.Millefoglie.ButtonState;
using sollavex.Millefoglie;

namespace Poison
{
    internal class PoisonSideScroller : SideScroller
    {
        public MultiContentManager ContentManager { get; private set; }

        /// <summary>
        /// Draws the physics field; the constructor also assigns it to the base class's
        /// GeometryBatchRenderer.
        /// </summary>
        public GeometryBatchRenderer GameFieldRenderer { get; private set; }

        /// <summary>
        /// Draws the HP bar, status icons and overlays after the field, following the no-argument
        /// AsIsBasicEffect.Update rather than the camera position.
        /// </summary>
        public GeometryBatchRenderer GameUIRenderer { get; private set; }

        /// <summary>
        /// Dark quad laid over the emptied part of the HP bar; OnDraw moves its left edge.
        /// </summary>
        public Primitives HPBarMask { get; private set; }
 
        /// <summary>
        /// HP value the bar shows. It starts at 0 and moves toward the player's HP by at most 0.2
        /// per draw, so the bar fills at stage start and drains gradually.
        /// </summary>
        public float PlayerHPDelayed { get; private set; }

        public Overlay Overlay { get; private set; }

        internal Backdrop[] Backdrops { get; private set; }

        public TextureAtlas UIAtlas { get; private set; }

        public int StageIndex { get; private set; }

        public string StageName { get; private set; }

        public int Score { get; set; }

        /// <summary>
        /// Displayed score, counting up by one per draw until it reaches Score.
        /// </summary>
        public int ScoreDelayed { get; private set; }

        /// <summary>
        /// Enemy marked as boss in the stage file. If several are marked the last one wins, and it
        /// stays null if none is marked or the created entity is not an Enemy, so that stage cannot
        /// be cleared.
        /// </summary>
        public Enemy Boss { get; private set; }

        public SpriteFont Font { get; private set; }

        public SpriteBatch FontRenderer { get; private set; }

        public Abnormality Abnormality { get; private set; }

        public AtlasSprite IconFreeze { get; private set; }

        public AtlasSprite IconPoison { get; private set; }

        public AtlasSprite IconInverted { get; private set; }

        /// <summary>
        /// Set on the first draw, so the stage music starts when the scene is drawn rather than
        /// when it is built; OnUpdate builds the next stage before asking for the scene change.
        /// </summary>
        private bool IsBGMStarted { get; set; }

        private string BGMPath { get; set; }

        public SoundEffect SEPause { get; private set; }

        public SoundEffect SEFailed { get; private set; }

        public SoundEffect SESuccess { get; private set; }

        public PoisonSideScroller(Game game, MultiContentManager contentManager, int index, int score)
          : base(game, contentManager, 100, 9.8f)
        {
            ContentManager = contentManager;
            StageIndex = index;
            // Both start at the carried score so the counter does not replay points from earlier
            // stages.
            Score = (ScoreDelayed = score);

            var basicEffect = AsIsBasicEffect.Get(contentManager);
            GameFieldRenderer = new GeometryBatchRenderer(game, basicEffect);
            GeometryBatchRenderer = GameFieldRenderer;

            GameUIRenderer = new GeometryBatchRenderer(game, basicEffect);

            StageInfo info = StageInfo.Load(contentManager, String.Format("Stage{0}", index));
            StageName = info.Name;
            BGMPath = info.BGM;

            Backdrops = new Backdrop[info.Backdrops.Length];
            for(int i=0;i<info.Backdrops.Length;i++)
            {
                Backdrops[i] = new Backdrop(game, basicEffect, info.Backdrops[i]);
            }

            // Initialized before Load below, which reads the terrain named by the stage file.
            TerrainLoader.Initialize(contentManager, this);
            foreach(var terrain in TerrainLoader.Load(info.Terrains))
            {
                terrain.Geometry.ZOrder = -100;
                AddEntity(terrain, false);
            }

            //プレイヤーの作成
            PlayerInfo playerInfo = StandingEntityInfo.Load<PlayerInfo>(contentManager, "Tuna");
            Player = new Player(contentManager, this, playerInfo);
            // The stage file gives the start position in pixels; dividing by Scale converts it to
            // body units, the inverse of the multiplication in OnUpdate's fall check.
            Player.Body.Position = info.Initial/Scale;
            AddEntity(Player, true);
            
            foreach(var enemyInfo in info.Enemies)
            {
              StandingEntity enemy = StandingEntityFactory.Create(contentManager, this, enemyInfo);
              AddEntity(enemy, false);
              if(enemyInfo.IsBoss)
              {
                  Boss = enemy as Enemy;
              }
            }

            CreateUIParts();

            Abnormality = new Abnormality(this);

            SEPause = ContentManager.Load<SoundEffect>("SE\\Pause");
            SEFailed = ContentManager.Load<SoundEffect>("SE\\Failed");
            SESuccess  = ContentManager.Load<SoundEffect>("SE\\Success");
        }

        /// <summary>
        /// Builds the HP bar from a background, the bar and a mask, plus three status icons spaced
        /// 60 pixels apart, all on GameUIRenderer.
        /// </summary>
        private void CreateUIParts()
        {
            Font = ContentManager.Load<SpriteFont>(@"Font\roundedM+1c-Bold-24");
            FontRenderer = new SpriteBatch(Game.GraphicsDevice);
            UIAtlas = new TextureAtlas(ContentManager, "GameUI");

            AtlasSprite hpBarBg = new AtlasSprite() {
              Atlas = UIAtlas,
              Key = "PT_HP_Bar_Bg",
            };
            GameUIRenderer.AddGeometry(hpBarBg);

            AtlasSprite bar = new AtlasSprite() { 
              Atlas = UIAtlas,
              Key = "PT_HP_Bar_Only",
              Position = new Vector2(40,25)
            };
            GameUIRenderer.AddGeometry(bar);

            var hpBarMask = new Primitives();
            // Quad from x 40 to 530 and y 25 to 75, matching the bar's position; the 490-pixel
            // width is the span OnDraw scales by the HP ratio.
            hpBarMask.Vertices = new Vector2[] { 
              new Vector2(40,25),
              new Vector2(530,25),
              new Vector2(530,75),
              new Vector2(40,75)
            };
            // Zeroed UVs, one per vertex; the mask is coloured by Color.
            hpBarMask.UVs = new Vector2[4];
            hpBarMask.Color = new Color(70,62,54);
            HPBarMask = hpBarMask;
            // Triangulated once after Vertices is set; OnDraw later moves only vertices 0 and 3
            // horizontally, so the quad keeps its shape.
            Triangulator.Triangulate(HPBarMask);
            GameUIRenderer.AddGeometry(HPBarMask);

            IconPoison = new AtlasSprite()
            {
                Atlas = UIAtlas,
                Key = "PT_HP_Bar_Icon_Damage",
                Position = new Vector2(560, 30)
            };
            GameUIRenderer.AddGeometry(IconPoison);
            IconFreeze = new AtlasSprite()
            {
                Atlas = UIAtlas,
                Key = "PT_HP_Bar_Icon_Slow",
                Position = new Vector2(620, 30)
            };
            GameUIRenderer.AddGeometry(IconFreeze);
            IconInverted = new AtlasSprite()
            {
                Atlas = UIAtlas,
                Key = "PT_HP_Bar_Icon_Stop",
                Position = new Vector2(680, 30)
            };
            GameUIRenderer.AddGeometry(IconInverted);
        }

        /// <summary>
        /// Order matters: backdrops first, then the field, then the UI and text on top.
        /// </summary>
        public override void OnDraw(float interval) 
        {
            if (!IsBGMStarted) {
              (Game as PoisonGame).BGMPlayer.Play("Sound\\" + BGMPath + ".ogg");
              IsBGMStarted = true;
            }

            Rectangle gameWindowRect = Game.Window.ClientBounds;
            Vector2 windowSize = gameWindowRect.Size.ToVector2();

            // The camera follows the player horizontally, keeping them centred in the window; the
            // vertical offset stays 0.
            Vector2 cameraPosition = new Vector2(Player.Geometry.Position.X - windowSize.X / 2f, 0);
            foreach (Backdrop backdrop in Backdrops)
            {
                AsIsBasicEffect.Update(cameraPosition);
                backdrop.Update(cameraPosition);
                backdrop.Draw();
            }

            if(!IsPaused)
            {
                base.OnBeforeDraw(interval);
            }

            AsIsBasicEffect.Update(cameraPosition);
            GameFieldRenderer.Draw();

            Player player = Player as Player;

            //HP バー
            PlayerHPDelayed += MathHelper.Clamp(player.HP - PlayerHPDelayed, -0.2f, 0.2f);
            float ratio = (float)PlayerHPDelayed / player.Info.MaxHP;
            float ratioClamp = MathF.Max(ratio, 0);
            // Moves the mask's left edge. With MaxHP 10 and 5 shown it sits at 40 + 490 × 0.5 =
            // 285, covering the right half; a negative ratio is clamped so the edge never passes
            // 40.
            HPBarMask.Vertices[0] = new Vector2(40 + 490 * ratioClamp, 25);
            HPBarMask.Vertices[3] = new Vector2(40 + 490 * ratioClamp, 75);

            //ポーズかゲームオーバーかゲームクリア
            if(Overlay == null)
            {
              // Failure follows the shown HP, so this overlay appears only once the draining bar
              // reaches zero, not at the moment HP hits zero.
              if (ratio <= 0 && Overlay == null) {
                SEFailed.Play((Game as PoisonGame).SEVolume, 0f, 0);
                Overlay = new Overlay(GameUIRenderer, UIAtlas, "Failure");
                GameUIRenderer.AddGeometry(Overlay);
                IsPaused = true;
              }
              // Clear fires once the boss entity is removed; with no boss the null check yields
              // false.
              if (Boss?.IsRemoved ?? false) {
                SESuccess.Play((Game as PoisonGame).SEVolume, 0f, 0);
                Overlay = new Overlay(GameUIRenderer, UIAtlas, "GameClear");
                GameUIRenderer.AddGeometry(Overlay);
                IsPaused = true;
              }
            }
            else {
              Overlay.OnDraw();
            }

            // The icons stay in place and are shown or hidden through alpha: 255 while the effect
            // has time left, 0 otherwise.
            IconFreeze.Color = new Color(255,255,255, Abnormality.FreezeRestTime>0 ? 255 : 0);
            IconInverted.Color = new Color(255,255,255, Abnormality.InvertedRestTime>0 ? 255 : 0);
            IconPoison.Color = new Color(255,255,255, Abnormality.PoisonRestTime>0 ? 255 : 0);

            AsIsBasicEffect.Update();
            GameUIRenderer.Draw();


            //ステージ名表示
            FontRenderer.Begin();
            // Half the measured size is subtracted so the text is centred on the point.
            Vector2 halfSize = Font.MeasureString(StageName) / 2;
            FontRenderer.DrawString(Font, StageName, new Vector2(827, 50) - halfSize, new Color(70,62,54));
            
            //スコア表示
            if (ScoreDelayed < Score) {
              ScoreDelayed++;
            }
            // Padded to five digits, so 42 shows as 00042.
            String scoreString = ScoreDelayed.ToString("D5");
            halfSize = Font.MeasureString(scoreString) / 2;
            FontRenderer.DrawString(Font, scoreString, new Vector2(1085, 50) - halfSize, new Color(70,62,54));

            FontRenderer.End();
        }

        public override void OnUpdate(float interval)
        {
            // Runs even while paused, which is the state every overlay opens in.
            Overlay?.OnUpdate();

            PoisonGame game = Game as PoisonGame;
            var im = game.InputManager;
            // Input is not polled during a fade, so the state from before the fade stays in place
            // and cannot start a second scene change. It is polled before the entities update, so
            // after a fade the player acts on the new state, not on the one left from before it.
            if (!game.Transition.IsTransiting) {
              im.OnUpdate();
            }

            if(!IsPaused)
            {
                base.OnUpdate(interval);

                Player player = Player as Player;
                // The fall check works in pixels, so the body position is multiplied by Scale.
                // With a 720-pixel window and a 100-pixel-tall player, HP drops to 0 once the
                // position passes 770.
                float py = Player.Body.Position.Y * Scale;
                float wy = Game.Window.ClientBounds.Size.ToVector2().Y;
                float ph = player.Info.Size.Y;
                if (py > wy + ph / 2) {
                  player.HP = 0;
                }

                Abnormality.OnUpdate(interval);
            }

            //Escapeから一時停止
            if (Overlay == null && im.GetState(Keys.Escape, JoystickButton.Button6) == ButtonState.Released)
            {
                Overlay = new PauseOverlay(this, GameUIRenderer, UIAtlas);
                GameUIRenderer.AddGeometry(Overlay);
                IsPaused = true;
                SEPause.Play((Game as PoisonGame).SEVolume, 0f, 0);
            }

            // Space acts only after the overlay reports Dropped; the overlay's key decides the
            // destination, and the IsTransiting checks stop a second scene change being requested
            // during the fade.
            if (Overlay?.Dropped ?? false) {
              if (im.GetState(Keys.Space, JoystickButton.Button1) == ButtonState.Released) {

                if (Overlay.Key == "Failure" && !game.Transition.IsTransiting) {
                  game.BGMPlayer.BeginFadeOut();
                  game.ChangeScene(new Title(game, ContentManager));
                }

                if (Overlay.Key == "GameClear" && !game.Transition.IsTransiting) {
                  // Three stages are played in turn: from index 0 or 1 the next index is built
                  // with the running score, and clearing index 2 returns to the title.
                  if(StageIndex <= 1) {
                    var nextStage = new PoisonSideScroller(game, ContentManager, StageIndex + 1, Score);
                    game.BGMPlayer.BeginFadeOut();
                    game.ChangeScene(nextStage);
                  }
                  else {
                    game.BGMPlayer.BeginFadeOut();
                    game.ChangeScene(new Title(game, ContentManager));
                  }
                }
              }
            }
        }

        /// <summary>
        /// Clears the overlay and unpauses, which lets Escape open a new pause overlay again.
        /// </summary>
        public void Resume()
        {
            Overlay = null;
            IsPaused = false;
        }
    }
}

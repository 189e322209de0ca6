/*
 * Title screen that plays a timed intro and then waits for input. The constructor places every
 * animated sprite off screen or fully transparent and, unless keepBGM is set, starts the title
 * music and sound. OnDraw advances Elapsed and, by its value, slides in the portrait (0 to 0.8),
 * then the logo, version label and circle (0.8 to 1.6). After 2 it pulses the prompt and fades in
 * the balloon, while the star part of the logo rotates the whole time. Input is polled in OnDraw:
 * Space starts stage 0 with a score of 0 and fades out the music, and Enter opens the Book scene.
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
  internal class Title: Scene
  {
    private float Elapsed { get; set; }

    private AtlasSprite Portrait { get; set; }
    private AtlasSprite Logo0 { get; set; }
    private AtlasSprite Logo1 { get; set; }
    private AtlasSprite Logo2 { get; set; }
    private AtlasSprite Version { get; set; }
    private AtlasSprite Prompt { get; set; }
    private AtlasSprite Circle { get; set; }
    private AtlasSprite Ballon { get; set; }

    /// <summary>
    /// Resting positions the intro animates toward.
    /// </summary>
    private readonly Vector2 PortraitTargetPosition = new Vector2(675, 22);
    private readonly Vector2 LogoTargetPosition = new Vector2(74, 311);
    private readonly Vector2 VersionTargetPosition = new Vector2(230, 610);
    /// <summary>
    /// Logo2 uses it as its Center, and the intro adds it to that sprite's position to match.
    /// </summary>
    private readonly Vector2 StarCenter = new Vector2(113, 96);

    public SoundEffect SETitle { get; private set; }

    public Title(Game game, MultiContentManager contentManager, bool keepBGM = false)
      : base(game, contentManager)
    {
      var atlas = new TextureAtlas(contentManager ,"Title");

      var bg = new AtlasSprite() {
        Atlas = atlas,
        Key = "PT_Title_Bg",
        ZOrder = -10
      };
      GeometryBatchRenderer.AddGeometry(bg);

      // Starts at x 1500, where OnDraw's slide begins.
      Portrait = new AtlasSprite() {
        Atlas = atlas,
        Key =  "PT_Title_Tuna",
        Position =  new Vector2(1500, PortraitTargetPosition.Y)
      };
      GeometryBatchRenderer.AddGeometry(Portrait);

      Logo0 = new AtlasSprite() {
        Atlas = atlas,
        Key = "LogoParts-0",
        Position = new Vector2(-700, 311)
      };
      GeometryBatchRenderer.AddGeometry(Logo0);

      Logo1 = new AtlasSprite() {
        Atlas = atlas,
        Key = "LogoParts-1",
        Position = new Vector2(-700, 311)
      };
      GeometryBatchRenderer.AddGeometry(Logo1);

      Logo2 = new AtlasSprite() {
        Atlas = atlas,
        Key = "LogoParts-2",
        Center = StarCenter,
        Position = new Vector2(-700, 311),
        ZOrder = -1
      };
      GeometryBatchRenderer.AddGeometry(Logo2);

      Version = new AtlasSprite() {
        Atlas = atlas,
        Key = "PT_Title_C101Updated",
        Position = new Vector2(-700, 610)
      };
      GeometryBatchRenderer.AddGeometry(Version);

      Circle = new AtlasSprite() {
        Atlas = atlas,
        Key = "PT_Title_Circle",
        Position = new Vector2(0, -200)
      };
      GeometryBatchRenderer.AddGeometry(Circle);

      Prompt = new AtlasSprite() {
        Atlas = atlas,
        Key = "PT_Title_PRESS",
        Position = new Vector2(82, 657),
        Color = new Color(255,255,255,0)
      };
      GeometryBatchRenderer.AddGeometry(Prompt);

      Ballon = new AtlasSprite() {
        Atlas = atlas,
        Key = "PT_Title_Fukidashi",
        Position = new Vector2(388, 37),
        Color = new Color(255,255,255,0)
      };
      GeometryBatchRenderer.AddGeometry(Ballon);

      if (!keepBGM) {
        (game as PoisonGame).BGMPlayer.Play("Sound\\Title.ogg");
        SETitle = contentManager.Load<SoundEffect>("SE\\Title");
        SETitle.Play((Game as PoisonGame).SEVolume, 0f, 0);
      }
    }

    public override void OnDraw(float interval)
    {
      base.OnDraw(interval);

      Elapsed += interval;
      if (Elapsed < 0.8f) {
        // ratio runs from 1 down to 0 and is squared for easing. At Elapsed 0.4 it is 0.5, giving
        // an offset of 0.25 × 825 ≈ 206, so x ≈ 881.
        float ratio = (0.8f - Elapsed) / 0.8f;
        Portrait.Position = PortraitTargetPosition + new Vector2(ratio * ratio * (1500 - PortraitTargetPosition.X), 0);
      }
      if (0.8f <= Elapsed && Elapsed < 1.6f) {
        // Same easing for the logo and version label; the logo anchor starts 626 pixels left of
        // its target, and each logo part keeps a fixed offset from it.
        float ratio = (0.8f - (Elapsed - 0.8f)) / 0.8f;
        Vector2 logo = LogoTargetPosition - new Vector2(ratio * ratio * (700 - LogoTargetPosition.X), 0);
        Logo0.Position = logo + new Vector2(11, 42);
        Logo1.Position = logo + new Vector2(59, 146);
        Logo2.Position = logo + new Vector2(308, 10) + StarCenter;
        Version.Position = VersionTargetPosition - new Vector2(ratio * ratio * (700 - VersionTargetPosition.X), 0); ;
      }
      if (0.8f <= Elapsed && Elapsed < 1.6f) {
        // Not divided by 0.8, so ratio runs from 0.8 to 0 and the circle rises from y -128 to 0.
        float ratio = 0.8f - (Elapsed - 0.8f);
        Circle.Position = Vector2.Zero - new Vector2( 0, ratio*ratio*200);
      }
      if(Elapsed > 2) {
        // Prompt alpha is sin² and pulses between 0 and 255. The balloon gains 255 per unit of
        // Elapsed, so it is about 127 at 2.5 and fully opaque from 3.
        float ratio = MathF.Sin((Elapsed - 2) * 1.5f);
        var color = Prompt.Color;
        color.A = (byte)( (ratio*ratio) * 255);
        Prompt.Color = color;

        color = Ballon.Color;
        color.A = (byte)MathF.Min((Elapsed - 2) * 255, 255);
        Ballon.Color = color;
      }

      // Rotation grows with Elapsed for as long as the title is shown.
      Logo2.Rotate = Elapsed;


      PoisonGame game = Game as PoisonGame;
      var im = game.InputManager;
      if(!game.Transition.IsTransiting) {
        im.OnUpdate();
      }

      // Input is ignored until the intro has finished, so an early key press does not skip it,
      // and during a fade, when the state from before it is still in place.
      if(Elapsed > 2 && !game.Transition.IsTransiting) {
        //タイトル→ステージ1(ステージ0)
        if (im.GetState(Keys.Space, JoystickButton.Button1) == ButtonState.Released)
        {
          PoisonSideScroller easyGame = new PoisonSideScroller(Game, game.ContentManager, 0, 0);
          game.BGMPlayer.BeginFadeOut();
          game.ChangeScene(easyGame);
        }

        //タイトル→ブック
        if (im.GetState(Keys.Enter, JoystickButton.Button2) == ButtonState.Released)
        {
          // Changes scene without fading out the music.
          game.ChangeScene(new Book(Game, game.ContentManager));
        }
      }
    }
  }
}

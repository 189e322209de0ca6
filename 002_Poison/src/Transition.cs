/*
 * Fades a black full-window quad in and out around a scene change. StartTransition arms it with
 * Progress at -60, and each OnDraw adds 1. The alpha rises toward 255 until Progress reaches 0,
 * where CurrentScene is switched, then falls back to 0 at 60. While Progress is under 60,
 * IsTransiting is true and new requests are ignored.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using sollavex.Millefoglie;

namespace Poison
{
  internal class Transition
  {
    public PoisonGame Game { get; private set; }

    public GeometryBatchRenderer Renderer { get; private set; }

    public Primitives Screen { get; private set; }

    /// <summary>
    /// 60 means idle.
    /// </summary>
    public int Progress { get; private set; } = 60;

    public Scene NextScene { get; private set; }

    public bool IsTransiting { get { return Progress < 60; } }

    public Transition(PoisonGame game, MultiContentManager contentManager)
    {
      Game = game;
      var basicEffect = AsIsBasicEffect.Get(contentManager);
      Renderer = new GeometryBatchRenderer(game, basicEffect);
      var clientSize = game.Window.ClientBounds.Size.ToVector2();
      var screen = new Primitives();
      // Sized from the client bounds at construction.
      screen.Vertices = new Vector2[] {new Vector2(0, 0), new Vector2(clientSize.X, 0), new Vector2(clientSize.X, clientSize.Y), new Vector2(0, clientSize.Y) };
      screen.UVs = new Vector2[4];
      screen.Color = new Color(0,0,0,0);
      Screen = screen;
      Triangulator.Triangulate(Screen);
      Renderer.AddGeometry(Screen);
    }

    public void OnDraw(float interval)
    {
      if (NextScene == null) {
        return;
      }

      Progress++;

      if (Progress < 0) {
        // Example: at -30 the alpha is 255 × 0.5 ≈ 127.
        Screen.Color = new Color(0,0,0,(int)(255 * (1 + Progress / 60f)));
      }
      else if (Progress == 0) {
        Game.CurrentScene = NextScene;
      }
      else if(Progress > 0 ) {
        // At 30 it is again about 127; by 60 it is 0 and IsTransiting turns false.
        Screen.Color = new Color(0,0,0,(int)(255 * (1 - Progress / 60f)));
      }

      Game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
      // Non-premultiplied blending lets the quad's alpha show the scene through it.
      Game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
      AsIsBasicEffect.Update();
      Renderer.Draw();
    }

    public void StartTransition(Scene scene)
    {
      if (IsTransiting) {
        return;
      }
      NextScene = scene;
      Progress = -60;
    }
  }
}

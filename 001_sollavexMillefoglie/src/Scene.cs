using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace sollavex.Millefoglie
{
    /// <summary>
    /// Base scene. Drawing goes through one shared geometry batch renderer.
    /// </summary>
    public class Scene
    {
        public Game Game { get; private set; }
        public GeometryBatchRenderer GeometryBatchRenderer { get; protected set; }



        public Scene(Game game, MultiContentManager contentManager)
        {
            var effect = AsIsBasicEffect.Get(contentManager);
            Game = game;
            GeometryBatchRenderer = new GeometryBatchRenderer(game, effect);
        }
        


        public virtual void OnUpdate(float interval) { }
        /// <summary>
        /// The effect is updated before drawing, so the batch uses this frame's settings.
        /// </summary>
        public virtual void OnDraw(float interval)
        {
            // Drawing geometry groups(Draw methods are executed according to the same Z value regardless of the registration order)
            AsIsBasicEffect.Update();
            GeometryBatchRenderer.Draw();
        }
    }
}

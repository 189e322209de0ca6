/*
 * Loads one shared Effect on first request and writes a matrix into its "Transform" parameter. The
 * matrix maps pixel coordinates to clip space, with the origin at the viewport's top-left and y
 * pointing down. Get must run before either Update overload does anything, since both skip a null
 * instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace sollavex.Millefoglie
{
    public static class AsIsBasicEffect
    {
        private const string Path = "Shader\\Basic";

        private static Effect _Instance;

        /// <summary>
        /// Later calls return the cached effect and ignore the ContentManager they are given.
        /// </summary>
        public static Effect Get(ContentManager contentManager)
        {
            if (_Instance is null)
            {
                _Instance = BuiltinEffect.LoadEffect(contentManager, Path);
            }
            return _Instance;
        }

        public static void Update()
        {
            _Instance?.UpdateAsIsTransform();
        }

        public static void Update(Vector2 offset)
        {
            _Instance?.UpdateAsIsTransform(offset);
        }

    }

    internal static class BuiltinEffect
    {
        internal static Effect LoadEffect(ContentManager contentManager, string path)
        {
            return contentManager.Load<Effect>(path);
        }

        public static void UpdateAsIsTransform(this Effect effect)
        {
            var viewport = effect.GraphicsDevice.Viewport;
            // Example with an 800x600 viewport: pixel (400,300) scales to (1,-1), and the
            // translation below moves it to (0,0), the centre. Pixel (0,0) ends at (-1,1), the
            // top-left. The z scale of 0 flattens depth.
            var flipRight = Matrix.CreateScale(2.0f / viewport.Width, -2.0f / viewport.Height, 0.0f);
            var swapXY = Matrix.CreateTranslation(-1.0f, 1.0f, 0.0f);
            var asIs = flipRight * swapXY;
            effect.Parameters["Transform"].SetValue(asIs);
        }

        public static void UpdateAsIsTransform(this Effect effect, Vector2 offset)
        {
            var viewport = effect.GraphicsDevice.Viewport;

            // Subtracting offset first makes the point at offset land on the viewport's top-left
            // corner.
            var centerDrag = Matrix.CreateTranslation(-offset.X, -offset.Y, 0.0f);

            var flipRight = Matrix.CreateScale(2.0f / viewport.Width, -2.0f / viewport.Height, 0.0f);
            var swapXY = Matrix.CreateTranslation(-1.0f, 1.0f, 0.0f);

            var asIs = centerDrag * flipRight * swapXY;
            effect.Parameters["Transform"].SetValue(asIs);
        }

    }

}

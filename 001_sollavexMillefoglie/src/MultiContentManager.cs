/*
 * ContentManager that reads compiled .xnb assets through a ContentDirectories set instead of a
 * single content folder. ReplaceContentManager is the only way to create one. It installs the new
 * manager as game.Content and disposes the previous manager.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using System;
using System.IO;

namespace sollavex.Millefoglie
{
    public class MultiContentManager : ContentManager
    {
        public ContentDirectories ContentDirectories { get; set; }

        private bool disposed;

        private MultiContentManager(IServiceProvider serviceProvider, ContentDirectories contentDirectories) : base(serviceProvider)
        {
            ContentDirectories = contentDirectories;
        }

        public static MultiContentManager ReplaceContentManager(Game game, ContentDirectories contentDirectories)
        {
            var newManager = new MultiContentManager(game.Services, contentDirectories);
            Replace(game, newManager);

            return newManager;
        }

        private static void Replace(Game game, MultiContentManager newManager)
        {
            var oldManager = game.Content;
            game.Content = newManager;
            // The old manager is disposed only after the game already points at the new one.
            oldManager.Dispose();
        }

        // finalizer
        ~MultiContentManager()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Recorded so OpenStream refuses to work after disposal.
            disposed = true;
        }

        protected override Stream OpenStream(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
            {
                throw new ArgumentNullException(nameof(assetName));
            }
            if (this.disposed)
            {
                throw new ObjectDisposedException("ContentManager");
            }

            // Asset names arrive without an extension. For example, "Texture\\_NullTexture" is
            // looked up as "Texture\\_NullTexture.xnb" in the last directory that has it.
            var stream = ContentDirectories.OpenStream(assetName + ".xnb");
            if (stream is null)
            {
                // ContentLoadException is the type ContentManager.Load callers handle for a
                // missing asset.
                throw new ContentLoadException($"Asset '{assetName}' Not Found.");
            }

            return stream;
        }

    }
}

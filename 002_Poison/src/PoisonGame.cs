/*
 * Sets up and runs the game. It mounts three resource archives as content sources, reads optional
 * settings from config.json, and configures a 1280x720 window and the joystick backend. It also
 * creates the input manager, music player and SE volume that scenes read through this object. Each
 * frame, Update passes the elapsed seconds to CurrentScene.OnUpdate, while Draw clears the screen,
 * restores render states, draws the scene and then draws the Transition on top. Scenes request a
 * switch through ChangeScene, which passes the new scene to Transition instead of assigning
 * CurrentScene itself.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using System.IO;

namespace Poison
{
    public class PoisonGame : Game
    {
        public InputManager InputManager { get; private set; }

        public MultiContentManager ContentManager { get; private set; }

        private GraphicsDeviceManager GraphicsDeviceManager { get; set; }

        public Scene CurrentScene { get; set; }

        internal BGMPlayer BGMPlayer { get; private set; }

        public float SEVolume { get; private set; }

        internal Transition Transition { get; private set; }

        public PoisonGame()
        {
            this.Window.Title = "ぽいずん☆つなさん - Update 1";

            // The three archives are combined into one ContentDirectories, from which scenes read
            // both assets and data files such as Book.json.
            var directories = new IContentDirectory[]
            {
                new ZipDirectory("Resources0.dat", "Poison"),
                new ZipDirectory("Resources1.dat", "Poison"),
                new ZipDirectory("Resources2.dat", "Poison"),
            };

            GameConfig config = null;

            // Without config.json, the defaults in GameConfig apply.
            if (File.Exists("config.json"))
            {
                config = JsonConvert.DeserializeObject<GameConfig>(File.ReadAllText("config.json"));
            }
            else
            {
                config = new GameConfig();
            }

            var contentDirectories = new ContentDirectories(directories);

            // The content manager comes from MultiContentManager.ReplaceContentManager over the
            // archive directories, and scenes receive this instance.
            this.ContentManager = MultiContentManager.ReplaceContentManager(this, contentDirectories);

            this.GraphicsDeviceManager = new GraphicsDeviceManager(this)
            {
                SynchronizeWithVerticalRetrace = config.VSync,
                GraphicsProfile = GraphicsProfile.HiDef,
                PreferredBackBufferWidth = 1280,
                PreferredBackBufferHeight = 720,
            };
            this.GraphicsDeviceManager.ApplyChanges();

            // These states are set again at the start of every Draw, because SpriteBatch use
            // inside scenes replaces them.
            this.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            this.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            this.TargetElapsedTime = this.InactiveSleepTime = System.TimeSpan.FromMilliseconds(1);

            this.IsMouseVisible = true;

            JoystickManager joystickManager;

            // DirectInput is the GameConfig default; setting it to false selects XInput instead.
            if (!config.DirectInput)
            {
                joystickManager = new XInputManager();
            }
            else
            {
                joystickManager = new DirectInputManager(ContentManager);
            }

            this.InputManager = new InputManager(joystickManager);

            // Volumes are stored in tenths in the config and turned into factors here, so 7
            // becomes 0.7.
            this.BGMPlayer = new BGMPlayer(this.ContentManager, config.BGMVolume / 10.0f);
            this.SEVolume = config.SEVolume / 10.0f;
        }

        protected override void LoadContent()
        {
            // Transition has to exist before any scene calls ChangeScene, and Draw uses it every
            // frame.
            this.Transition = new Transition(this, this.ContentManager);

            this.CurrentScene = new Title(this, this.ContentManager, false);

            base.LoadContent();
        }

        protected override void Update(GameTime gameTime)
        {
            float interval = (float)gameTime.ElapsedGameTime.TotalSeconds;

            this.CurrentScene.OnUpdate(interval);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.Clear(Color.CornflowerBlue);

            this.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            this.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            float interval = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The transition is drawn after the scene so that it covers it.
            this.CurrentScene.OnDraw(interval);
            this.Transition.OnDraw(interval);

            base.Draw(gameTime);
        }

        public void ChangeScene(Scene scene)
        {
            this.Transition.StartTransition(scene);
        }
    }
}

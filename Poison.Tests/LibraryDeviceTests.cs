/*
 * Tests library parts that need a booted game: texture atlases, MultiContentManager's source order
 * and disposal, GeometryBatchRenderer's output, SS6 and SS5 animation loading, SVG path parsing,
 * Entity shape builders and pad input. Each instance boots a GameHarness and opens the game's own
 * Resources0.dat. Tests that need assets of their own write them under a temp "src" folder, then
 * InstallOwnZip zips it and installs a content manager reading the game archive first and the new
 * zip last, so the new entries win. Dispose closes both archives before disposing the game and
 * deleting the folder.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json;
using nkast.Aether.Physics2D.Collision.Shapes;
using nkast.Aether.Physics2D.Dynamics;
using SharpDX.DirectInput;
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using Xunit;
using BS = sollavex.Millefoglie.ButtonState;

namespace Poison.Tests
{
    /// <summary>Library jobs that need the game's graphics device, content or pad, on a booted game.</summary>
    public class LibraryDeviceTests : IDisposable
    {
        readonly GameHarness H = new GameHarness();
        readonly string Dir = Directory.CreateTempSubdirectory("libdevice").FullName;
        /// <summary>
        /// Opened directly so tests can read raw asset bytes from it.
        /// </summary>
        readonly ZipDirectory Res = new ZipDirectory(Path.Combine(AppContext.BaseDirectory, "Resources0.dat"), "Poison");
        /// <summary>
        /// Set only once InstallOwnZip runs, hence the null-conditional close.
        /// </summary>
        ZipDirectory Own;

        public void Dispose()
        {
            Res.Archive.Close();
            Own?.Archive.Close();
            H.Dispose();
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// A string is written as is; any other object is serialised with Json.NET first; both as
        /// UTF-8.
        /// </summary>
        void Write(string name, object json) => WriteBytes(name, System.Text.Encoding.UTF8.GetBytes(json as string ?? JsonConvert.SerializeObject(json)));

        void WriteBytes(string name, byte[] bytes)
        {
            // Everything goes under Dir/src, creating subfolders, so the zip made from it keeps
            // the same relative paths.
            var path = Path.Combine(Dir, "src", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>Zips what Write wrote (entries "Animation/x.json") and installs it over the game's archive.</summary>
        MultiContentManager InstallOwnZip()
        {
            var zip = Path.Combine(Dir, "own.zip");
            // CreateFromDirectory stores paths relative to src, giving entries such as
            // "Animation/x.json".
            System.IO.Compression.ZipFile.CreateFromDirectory(Path.Combine(Dir, "src"), zip);
            Own = new ZipDirectory(zip);
            return MultiContentManager.ReplaceContentManager(H.Game, new ContentDirectories(Res, Own));
        }

        [Fact]
        public void TextureAtlas_RegionsByName_ContainsKeyFalseForNullEmptyUnknown()
        {
            var atlas = new TextureAtlas(H.Game.ContentManager, "Title");
            // The atlas's texture is the very instance the content manager hands out for the same
            // asset.
            Assert.Same(H.Game.ContentManager.Load<Texture2D>("Texture\\Title"), atlas.Texture);
            Assert.Equal(new Rectangle(0, 0, 1280, 720), atlas["PT_Title_Bg"]);
            Assert.Equal(new Rectangle(0, 0, 480, 40), atlas["PT_Title_PRESS"]);
            Assert.Contains("LogoParts-2", atlas.Keys);
            Assert.True(atlas.ContainsKey("PT_Title_Tuna"));
            // Null, empty and unknown names all answer false rather than throwing.
            Assert.False(atlas.ContainsKey(null) || atlas.ContainsKey("") || atlas.ContainsKey("PT_Title_Nope"));
        }

        [Fact]
        public void ContentManager_OverrideOrder_MissingAsset_DisposedAfterReplace()
        {
            // The folder holds Title's bytes under the null texture's name; '/' names work in both sources.
            var folder = new FolderDirectory(Path.Combine(Dir, "src"));
            // Title's texture bytes go into the folder under _NullTexture's name, so the override
            // shows as Title's bounds.
            using (var s = Res.OpenRead("Texture\\Title.xnb")) { var m = new MemoryStream(); s.CopyTo(m); WriteBytes("Texture/_NullTexture.xnb", m.ToArray()); }

            // Archive first, folder last; the new manager also becomes Game.Content.
            var folderLast = MultiContentManager.ReplaceContentManager(H.Game, new ContentDirectories(Res, folder));
            Assert.Same(folderLast, H.Game.Content);
            var title = folderLast.Load<Texture2D>("Texture\\Title"); // '\' becomes '/' in the zip
            // The folder's _NullTexture wins, so it has Title's bounds.
            var overridden = folderLast.Load<Texture2D>("Texture/_NullTexture");
            Assert.Equal(title.Bounds, overridden.Bounds);
            // A name in neither source throws ContentLoadException.
            Assert.Throws<ContentLoadException>(() => folderLast.Load<Texture2D>("Texture/Nope"));

            // With the archive last its own _NullTexture wins, with bounds unlike Title's.
            var zipLast = MultiContentManager.ReplaceContentManager(H.Game, new ContentDirectories(folder, Res));
            Assert.NotEqual(title.Bounds, zipLast.Load<Texture2D>("Texture/_NullTexture").Bounds);
            // Replacing the manager disposed the old one along with the textures it loaded.
            Assert.True(overridden.IsDisposed);
            Assert.Throws<ObjectDisposedException>(() => folderLast.Load<Texture2D>("Texture\\Title"));
        }

        static Primitives Quad(Color color, int x, int y, int z)
        {
            // A 24×16 quad with its top-left at (x, y) and zero UVs.
            var p = new Primitives
            {
                Vertices = new[] { Vector2.Zero, new Vector2(24, 0), new Vector2(24, 16), new Vector2(0, 16) },
                UVs = new Vector2[4],
                Color = color,
                Position = new Vector2(x, y),
                ZOrder = z,
            };
            p.Triangulate();
            return p;
        }

        [Fact]
        public void BatchRenderer_DrawsColourAtTopLeftOrigin_ByZOrder_SkipsHidden()
        {
            var device = H.Game.GraphicsDevice;
            var renderer = new GeometryBatchRenderer(H.Game, AsIsBasicEffect.Get(H.Game.ContentManager));
            // Red covers x 8..31, y 4..19; green covers x 16..39, y 8..23; blue at x 44 is hidden.
            Primitives green = Quad(Color.Lime, 16, 8, 1), red = Quad(Color.Red, 8, 4, 0), blue = Quad(Color.Blue, 44, 4, 2);
            blue.IsDrawn = false;
            foreach (var q in new[] { green, red, blue }) renderer.AddGeometry(q);
            using var target = new RenderTarget2D(device, 72, 32);
            // Redraws the whole batch into a cleared 72×32 target each call, so later ZOrder
            // changes show, and reads one pixel at row-major index y × 72 + x.
            Color draw(int x, int y)
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                AsIsBasicEffect.Update();
                renderer.Draw();
                device.SetRenderTarget(null);
                var px = new Color[72 * 32];
                target.GetData(px);
                return px[y * 72 + x];
            }
            // (4, 2) lies outside every quad.
            Assert.Equal(Color.Transparent, draw(4, 2));
            Assert.Equal(Color.Red, draw(10, 6));
            Assert.Equal(Color.Transparent, draw(10, 22)); // below red (y 4..19), left of green
            Assert.Equal(Color.Lime, draw(20, 12));        // overlap: higher ZOrder on top
            Assert.Equal(Color.Transparent, draw(50, 10)); // hidden blue
            red.ZOrder = 2;                                // regrouped in the renderer
            // Red's ZOrder 2 now beats green's 1 where they overlap.
            Assert.Equal(Color.Red, draw(20, 12));
        }

        /// <summary>
        /// One cell of the given size on _NullTexture.png, with the same pivot on both axes.
        /// </summary>
        static object Cell(int w, int h, float pivot) => new { CellMap = new { imagePath = "_NullTexture.png" }, x = 0, y = 0, width = w, height = h, pivot_x = pivot, pivot_y = pivot };

        /// <summary>
        /// Initial data puts part 0 on cell 0 at (5, 7) turned 90, and gives part 1 cell −1; each
        /// frame is a raw float record.
        /// </summary>
        static object Anim(string name, int start, int end, params float[][] frames) => new
        {
            name, startFrames = start, endFrames = end, totalFrames = frames.Length,
            AnimationInitialData = new object[] { new { cellIndex = 0, positionX = 5, positionY = 7, rotationZ = 90 }, new { cellIndex = -1 } },
            frameDataIndexArray = frames.Select(f => new { frameData = f }),
        };

        /// <summary>Pack "P": arm (index 0, its parent root comes later), root (index 1); cells 4x2 and 6x8.</summary>
        void WriteSS6(string asset, params float[][] walk) => Write($"Animation/{asset}.json", new
        {
            numCells = 2,
            Cell = new[] { Cell(4, 2, 0), Cell(6, 8, 0.5f) },
            AnimePackData = new[] { new {
                // Pack P lists arm before its parent root.
                name = "P", numParts = 2,
                PartData = new object[] { new { index = 0, name = "arm", parentIndex = 1 }, new { index = 1, name = "root", parentIndex = -1 } },
                AnimationData = new[] { Anim("Walk", 1, 2, walk), Anim("Hold", 0, 0, new float[] { 0, 8, 0, -1, 1, 0, 0 }) },
            } },
        });

        [Fact]
        public void SS6Animation_WrapsInRange_FlipUsesLeftZOrder_CellMinusOneKeeps_BadRecordThrows()
        {
            // Bit values of the per-part flag word in a frame record.
            const uint flipH = 2, cell = 8, x = 16, y = 32, posZ = 64, rotZ = 2048, scaleX = 4096; // flipH, posZ and scaleX are set but not read
            var walk = new[]
            {
                new float[] { 0, cell, 0, 1, 1, 0, 0 },                                      // outside the range
                new float[] { 1, 0, 0, 0, flipH | cell | x | y | posZ | rotZ | scaleX, 0, 7, 1, 11, 13, 99, 45, 2 },  // parts in any order; unread values in bit order
                new float[] { 0, 1, 0, 1, 0, 0 },                                            // invisible, initial data
            };
            WriteSS6("Good", walk);
            // Same frames, with one extra float on the second record.
            WriteSS6("Bad", walk[0], walk[1].Append(0f).ToArray(), walk[2]);
            // Written as a raw JSON string: per-part ZOrder offsets for unmirrored (right) and
            // mirrored (left) use.
            Write("Animation/ZOrders.json", "{\"P\":{\"arm\":{\"left\":-3,\"right\":4},\"root\":{\"left\":0,\"right\":0}}}");
            var content = InstallOwnZip();

            // Base ZOrder 10 and scale 2 feed the checks below.
            var anim = new SS6Animation(content, "Good", "P") { ZOrder = 10, Scale = new Vector2(2, 2) };
            var arm = anim.Sprites.Single(s => s.Name == "arm");
            // The arm is parented to root even though root comes later in PartData.
            Assert.Same(anim.RootSprite, arm.Parent);
            Assert.True(anim.Contains("Walk") && !anim.Contains("Run"));
            // Walk runs from stored frame 1 to 2, two frames.
            Assert.Equal(2, anim.Length("Walk"));

            anim.Update("Walk", 4, false); // 4 % 2 + 1 = stored frame 1
            // Y and rotation are negated, the source is cell 1 (6×8), and ZOrder is 10 plus the
            // right offset 4 = 14.
            Assert.Equal((new Vector2(11, -13), -MathHelper.ToRadians(45), new Rectangle(0, 0, 6, 8), new Vector2(6, 0), true, 14),
                (arm.Position, arm.Rotate, arm.Source, arm.Center, arm.IsDrawn, arm.ZOrder));
            Assert.Same(content.Load<Texture2D>("Texture\\_NullTexture"), arm.Texture);
            // Unmirrored, the root takes the animation's scale as is.
            Assert.Equal(new Vector2(2, 2), anim.RootSprite.Scale);

            anim.Update("Hold", 0, false); // cell -1: the arm keeps frame 1
            // Position and source stay as frame 1 left them.
            Assert.Equal((new Vector2(11, -13), new Rectangle(0, 0, 6, 8)), (arm.Position, arm.Source));

            // 3 % 2 + 1 = stored frame 2.
            anim.Update("Walk", 3, true); // stored frame 2, mirrored
            // Initial data (5, 7) and 90 become (5, −7) and −90°, the source is cell 0 (4×2), the
            // arm is hidden, and ZOrder is 10 plus the left offset −3 = 7.
            Assert.Equal((new Vector2(5, -7), -MathHelper.ToRadians(90), new Rectangle(0, 0, 4, 2), new Vector2(2, 1), false, 7),
                (arm.Position, arm.Rotate, arm.Source, arm.Center, arm.IsDrawn, arm.ZOrder));
            // Mirroring negates the root's X scale.
            Assert.Equal(new Vector2(-2, 2), anim.RootSprite.Scale);

            // The extra float leaves a record it cannot read, so the constructor throws.
            Assert.Throws<NotSupportedException>(() => new SS6Animation(content, "Bad", "P"));
        }

        [Fact]
        public void SS5Animation_PartsUnderRoot_FramesWrap()
        {
            Write("Animation/Five.json", new[] { new
            {
                // Rows of ssa are frames; root has no records of its own, so part index 0 is a and
                // 1 is b.
                images = new[] { "_NullTexture.png" },
                animation = new
                {
                    parts = new[] { "root", "a", "b" },
                    // [part (root excluded), image, source x y w h, position x y, rotate, scale x y, center x (y)]
                    ssa = new[,]
                    {
                        { new float[] { 0, 0, 0, 0, 1, 1, 1, 2, 0.5f, 1, 1, 3, 4 }, new float[] { 1, 0, 0, 0, 1, 1, 5, 6, 0, 1, 1, 7 } },
                        { new float[] { 1, 0, 0, 0, 2, 2, 50, 60, 0, 1, 1, 8 }, new float[] { 0, 0, 0, 0, 1, 2, 10, 20, 1.5f, 2, 3, 3, 4 } },
                    },
                },
            } });
            var content = InstallOwnZip();
            var anim = new SS5Animation(content, "Five");
            // _Sprites is keyed by part name.
            var (root, a, b) = (anim._Sprites["root"], anim._Sprites["a"], anim._Sprites["b"]);
            Assert.Equal(3, anim.Sprites.Count());
            Assert.Null(root.Parent);
            // Every part other than root is parented to root, which has no parent.
            Assert.True(a.Parent == root && b.Parent == root);

            // 3 % 2 = frame 1, whose second record is part 0 (a) and whose first is part 1 (b).
            anim.Update(3); // frame 1
            Assert.Equal((new Vector2(10, 20), 1.5f, new Vector2(3, 4), new Rectangle(0, 0, 1, 2), new Vector2(2, 3)), (a.Position, a.Rotate, a.Center, a.Source, a.Scale));
            // b's record has one centre value, so its centre y is 0.
            Assert.Equal((new Vector2(50, 60), new Vector2(8, 0)), (b.Position, b.Center));
            Assert.Same(content.Load<Texture2D>("Texture\\_NullTexture"), a.Texture);
            // 4 % 2 = frame 0: a takes (1, 2), rotation 0.5 and scale 1, and b's centre is 7.
            anim.Update(4); // frame 0
            Assert.Equal((new Vector2(1, 2), 0.5f, new Vector2(7, 0), Vector2.One), (a.Position, a.Rotate, b.Center, a.Scale));
        }

        [Fact]
        public void SVGParser_FillAndStroke_ExponentsAndACommaDecimalLocale()
        {
            // Exponents, relative l, h and V moves, and a z close on the fill; the stroke is a
            // separate path.
            Write("Data/Shape.svg", "<svg><g><path fill=\"#fff\" d=\"M1.5 2 l25e-1 0 h1e1 V-3.25e-1 z\"/><path stroke=\"#000\" d=\"M0 0 L2 2\"/></g></svg>");
            var content = InstallOwnZip();
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so the parse must not follow the current
            // culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // Distinct collapses repeated equal results, and Single requires exactly one to
                // remain.
                var path = SVGParser.Load(content, "Shape").Distinct().Single();
                // 1.5 + 2.5 = 4, then h adds 10 for 14, then V sets y to −0.325; z adds no
                // repeated point.
                Assert.Equal(new[] { new Vector2(1.5f, 2), new Vector2(4, 2), new Vector2(14, 2), new Vector2(14, -0.325f) }, path.Fill);
                Assert.Equal(new[] { Vector2.Zero, new Vector2(2, 2) }, path.Stroke);
                Assert.Equal(("#fff", "#000"), (path.FillColor, path.StrokeColor));
            }
            finally
            {
                // Restored in finally so later tests on this thread parse as before.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// The smallest concrete Entity, used only to call the shape builders.
        /// </summary>
        sealed class Thing : Entity { public Thing(SideScroller s) : base(s) { } }

        [Fact]
        public void EntityShapes_BodyAndGeometryBuiltAtScale()
        {
            // Scale 50: the pixel point (100, 50) becomes body position (2, 1).
            var world = new SideScroller(H.Game, H.Game.ContentManager, 50, 9.8f);
            var rect = new Thing(world);
            rect.SetAsRectangle(new Vector2(100, 50), new Vector2(40, 20), Color.Red, BodyType.Dynamic);
            Assert.Equal((new Vector2(2, 1), BodyType.Dynamic, true), (rect.Body.Position, rect.Body.BodyType, rect.Body.FixedRotation));
            var box = Assert.IsType<PolygonShape>(rect.Body.FixtureList.Single().Shape);
            // Half the size in pixels, divided by 50: (20, 10) becomes (0.4, 0.2).
            Assert.Contains(new Vector2(0.4f, 0.2f), box.Vertices);
            // Geometry stays in pixels around the centre; 6 indices are two triangles.
            Assert.Equal((new Vector2(-20, -10), 6, Color.Red), (rect.Geometry.Vertices[0], rect.Geometry.Indices.Length, rect.Geometry.Color));

            var square = new[] { new Vector2(0, 0), new Vector2(40, 0), new Vector2(40, 20), new Vector2(0, 20) };
            var chain = new Thing(world);
            // The body goes to the given position, and the chain's points are taken relative to
            // the polygon's centre (20, 10).
            chain.SetAsPolygonChain(new Vector2(50, 0), square, Color.Blue, BodyType.Static);
            var links = Assert.IsType<ChainShape>(chain.Body.FixtureList.Single().Shape).Vertices;
            Assert.Equal((5, new Vector2(-20, -10) / 50, new Vector2(1, 0)), (links.Count, links[0], chain.Body.Position));
            // Four corners plus the first repeated to close the chain, so the first and fifth
            // match.
            Assert.Equal(links[0], links[4]);
            Assert.Equal((new Vector2(-20, -10), 6), (chain.Geometry.Vertices[0], chain.Geometry.Indices.Length));

            // A concave L of six points.
            var ell = new[] { new Vector2(0, 0), new Vector2(40, 0), new Vector2(40, 10), new Vector2(10, 10), new Vector2(10, 40), new Vector2(0, 40) };
            var divided = new Thing(world);
            divided.SetAsDividedPolygon(Vector2.Zero, ell, Color.Green, BodyType.Kinematic);
            Assert.Equal(4, divided.Body.FixtureList.Count);
            Assert.All(divided.Body.FixtureList, f => Assert.Equal(3, Assert.IsType<PolygonShape>(f.Shape).Vertices.Count));
            // Four triangles: four three-vertex fixtures, and 12 indices over the six original
            // vertices.
            Assert.Equal((12, 6), (divided.Geometry.Indices.Length, divided.Geometry.Vertices.Length));
        }

        [Fact]
        public void EntityShapes_AlreadySetThrows_EllipseFillsOnlyWhatIsMissing()
        {
            var world = new SideScroller(H.Game, H.Game.ContentManager, 50, 9.8f);
            var (size, at) = (new Vector2(40, 20), new Vector2(100, 50));
            // Each builder throws if the entity already has a Body or a Geometry.
            Assert.Throws<InvalidOperationException>(() => new Thing(world) { Body = new Body() }.SetAsRectangle(at, size, Color.Red, BodyType.Static));
            Assert.Throws<InvalidOperationException>(() => new Thing(world) { Geometry = new Primitives() }.SetAsPolygonChain(at, new Vector2[3], Color.Red, BodyType.Static));
            Assert.Throws<InvalidOperationException>(() => new Thing(world) { Body = new Body() }.SetAsDividedPolygon(at, new Vector2[3], Color.Red, BodyType.Static));

            var own = new Primitives();
            var withGeometry = new Thing(world) { Geometry = own };
            // SetAsEllipse keeps an existing geometry and builds only the body, an 8-vertex
            // polygon at (2, 1).
            withGeometry.SetAsEllipse(at, size, Color.Red, BodyType.Dynamic);
            Assert.Same(own, withGeometry.Geometry);
            Assert.Equal(new Vector2(2, 1), withGeometry.Body.Position);
            Assert.Equal(8, Assert.IsType<PolygonShape>(withGeometry.Body.FixtureList.Single().Shape).Vertices.Count);

            var body = new Body();
            var withBody = new Thing(world) { Body = body };
            // With a body already set it keeps the body untouched, adds no fixtures, and builds
            // only the geometry.
            withBody.SetAsEllipse(at, size, Color.Red, BodyType.Dynamic);
            Assert.Same(body, withBody.Body);
            Assert.Empty(body.FixtureList);
            // Vertex 2 lies at half the size, (20, 10).
            Assert.Equal(new Vector2(20, 10), withBody.Geometry.Vertices[2]);
        }

        [Fact]
        public void InputManager_PadButtonsStickTriggers_DetachedPadDroppedLastStateKept()
        {
            var pad = H.Pad.State;
            // Adds an axis that also has a force-feedback actuator.
            H.Pad.Objects.Add(DeviceObjectTypeFlags.AbsoluteAxis | DeviceObjectTypeFlags.ForceFeedbackActuator);
            // A fresh manager lists the attached pads.
            var devices = new DirectInputManager(H.Game.ContentManager);
            // Every axis gets its range, a force-feedback one too.
            var joystick = ((System.Collections.Generic.Dictionary<Guid, JoystickInfo>)typeof(DirectInputManager).GetField("Joysticks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(devices)).Values.Single().Joystick;
            // Ranges are read back for every object of the single pad, the force-feedback axis
            // included.
            Assert.All(joystick.GetObjects(), o => Assert.NotNull(joystick.GetObjectPropertiesById(o.ObjectId).Range));
            var input = new InputManager(devices);
            // States move on once per OnUpdate, so each query is preceded by one.
            BS Step(Func<BS> query) { input.OnUpdate(); return query(); }
            // F24 is never pressed here, so the pad alone decides.
            Func<BS> a = () => input.GetState(Keys.F24, JoystickButton.A);

            pad.Buttons[0] = true;
            // Pressing then holding then letting go gives Press, Hold, Release, then Free.
            Assert.Equal(BS.Press, Step(a));
            Assert.Equal(BS.Hold, Step(a));
            pad.Buttons[0] = false;
            Assert.Equal(BS.Release, Step(a));
            Assert.Equal(BS.Free, Step(a));

            Func<BS> right = () => input.GetState(Keys.F24, JoystickAxis.LeftX), left = () => input.GetState(Keys.F24, JoystickAxis.LeftX, -1);
            // 513 is past the threshold, 512 is not.
            pad.X = 513;
            Assert.Equal((BS.Press, BS.Free), (Step(right), left()));
            pad.X = 512; // not past the threshold
            Assert.Equal(BS.Release, Step(right));
            pad.X = -600;
            // The right side has gone from Release to Free while the left is now pressed.
            Assert.Equal((BS.Free, BS.Press), (Step(right), left()));

            // Fallback pad: lefttrigger a2 (Z), righttrigger a5 (RotationZ); t / 2 + 512 must pass 512.
            Func<BS> lt = () => input.GetState(Keys.F24, JoystickAxis.LeftTrigger), rt = () => input.GetState(Keys.F24, JoystickAxis.RightTrigger);
            (pad.Z, pad.RotationZ) = (1, 2);
            // With integer halving, Z = 1 gives 0 + 512 = 512, not past; RotationZ = 2 gives 1 +
            // 512 = 513, past.
            Assert.Equal((BS.Free, BS.Press), (Step(lt), rt()));
            (pad.Z, pad.RotationZ) = (1024, -1024);
            // 1024 gives 1024, pressed; −1024 gives 0, released.
            Assert.Equal((BS.Press, BS.Release), (Step(lt), rt()));

            pad.Buttons[0] = true;
            Assert.Equal(BS.Press, Step(a));
            DirectInput.Detach(H.Pad);
            pad.Buttons[0] = false;
            Assert.Equal(BS.Press, Step(a)); // Poll throws: the device is forgotten, the last snapshot kept
            // The detached pad's device id is dropped.
            Assert.Empty(devices.Guids);
            DirectInput.Attach(H.Pad);
            // GetDevices lists the pad again, and its fresh reader sees the button up.
            devices.GetDevices(); // picked up again, with a fresh reader
            Assert.Equal(BS.Free, Step(a));
        }
    }
}

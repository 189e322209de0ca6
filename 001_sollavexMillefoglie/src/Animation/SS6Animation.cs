/*
 * Loads a sprite animation from exported JSON and replays it on a tree of sprites. The constructor
 * reads the animation file and picks one pack by name. It then loads per-part z-orders and the
 * cell textures and rectangles, links the parts into a tree by parent index, and decodes every
 * frame of every animation into per-part attributes. Decoding reads the static UnreadPartFlags
 * mask, so that mask is set before the attributes load. Update wraps a frame number into an
 * animation's inclusive start..end range and copies that frame's position, rotation, visibility,
 * cell and z-order onto each part.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;

namespace sollavex.Millefoglie.Animation
{
    public class SS6Animation
    {
        /// <summary>
        /// Keyed by part name; Update adds Left to ZOrder when flipped and Right otherwise, so
        /// every part that gets a cell needs an entry.
        /// </summary>
        private Dictionary<string, ZOrder> ZOrders;

        /// <summary>
        /// Inclusive first and last frame per animation name; Length and Update both compute End -
        /// Start + 1.
        /// </summary>
        private Dictionary<string, (int Start, int End)> Ranges;
        private Sprite[] Parts;
        private Sprite Root;
        private CellData[] Cells;
        /// <summary>
        /// Per animation name, indexed [frame][part], where the part slot is the part's reference
        /// number from the frame data.
        /// </summary>
        private Dictionary<string, Attribute6[][]> Attributes;
        public Sprite RootSprite => Root;

        public IEnumerable<Sprite> Sprites => Parts;

        public int ZOrder { get; set; }

        public SS6Animation(MultiContentManager contentManager, string assetName, string packName = null)
        {
            // With no pack name, the pack, and its ZOrders.json entry, must share the asset's
            // name.
            if (packName == null) packName = assetName;

            ContentDirectories contentDirectories = contentManager.ContentDirectories;

            string animeJsonString = contentDirectories.ReadAllText(@"Animation\" + assetName + ".json");

            AnimeRoot root = JsonConvert.DeserializeObject<AnimeRoot>(animeJsonString);

            // First throws when no pack has this name.
            AnimePackData pack = root.AnimePackData.Where(p => p.Name == packName).First();

            // Must run before LoadAttributes, because LoadFrameAttributes masks with
            // UnreadPartFlags; since the field is static, every construction recomputes the same
            // value.
            InitUnreadPartFlags();

            LoadZOrders(contentDirectories, packName);
            LoadCells(contentManager, root);
            CreateParts(pack);
            LoadAttributes(pack);
        }

        private static void InitUnreadPartFlags()
        {
            // XOR clears each declared single-bit flag from an all-ones mask, leaving set every
            // bit the decoder does not read, such as bits 1, 2 and 6 to 10.
            UnreadPartFlags = (PartFlags)uint.MaxValue;
            foreach (PartFlags flags in System.Enum.GetValues(typeof(PartFlags))) UnreadPartFlags ^= flags;
        }

        private void LoadZOrders(ContentDirectories directories, string packName)
        {
            string text = directories.ReadAllText(@"Animation\ZOrders.json");
            var dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, ZOrder>>>(text);
            // Throws KeyNotFoundException when ZOrders.json has no entry for the pack.
            ZOrders = dict[packName];
        }

        private void LoadCells(MultiContentManager contentManager, AnimeRoot animeRoot)
        {
            // Cells that share an image path share one loaded texture, so each sheet is loaded
            // once per animation.
            Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
            Cells = new CellData[animeRoot.NumCells];
            for (int i = 0; i < animeRoot.NumCells; i++)
            {
                Cell cell = animeRoot.Cell[i];
                string key = cell.CellMap.ImagePath;

                if (!textures.ContainsKey(key))
                {
                    string contentPath = @"Texture\" + key;
                    // The content manager loads by name without extension, so every ".png" in the
                    // path is removed.
                    contentPath = contentPath.Replace(".png", "");
                    textures[key] = contentManager.Load<Texture2D>(contentPath);
                }

                Cells[i] = new CellData
                {
                    Texture = textures[key],
                    Source = new Rectangle(cell.X, cell.Y, cell.Width, cell.Height),
                    Center = new Vector2(0.5f + cell.PivotX, 0.5f - cell.PivotY) * new Vector2(cell.Width, cell.Height),
                    Size = new Vector2(cell.Width, cell.Height)
                };
            }
        }

        private void CreateParts(AnimePackData pack)
        {
            // Two passes: every sprite must exist before the second pass attaches children to
            // parents at any index.
            Parts = new Sprite[pack.NumParts];
            for (int i = 0; i < pack.NumParts; i++)
            {
                PartData partData = pack.PartData[i];
                Sprite sprite = new Sprite
                {
                    Name = partData.Name,
                    Index = partData.Index
                };

                // Found only by name; if several parts are named "root", the last one becomes
                // Root.
                if (partData.Name == "root") Root = sprite;
                Parts[i] = sprite;
            }

            for (int i = 0; i < pack.NumParts; i++)
            {
                PartData partData = pack.PartData[i];

                if (partData.Name == "root") continue;
                // ParentIndex is used as an index into Parts, so it must lie within 0..NumParts-1.
                Parts[partData.ParentIndex].AddChild(Parts[i]);
            }
        }

        private static PartFlags UnreadPartFlags;

        private void LoadAttributes(AnimePackData pack)
        {
            Attributes = new Dictionary<string, Attribute6[][]>();
            Ranges = new Dictionary<string, (int, int)>();
            foreach (AnimationData animeData in pack.AnimationData)
            {
                // Update reads these frames at start..end, so that range has to fit inside
                // 0..TotalFrames-1.
                var frames = new Attribute6[animeData.TotalFrames][];
                for (int i = 0; i < animeData.TotalFrames; i++)
                {
                    var frameData = animeData.FrameDataIndexArray[i].FrameData;
                    frames[i] = LoadFrameAttributes(pack, animeData, frameData);
                }
                Attributes[animeData.Name] = frames;
                Ranges[animeData.Name] = (animeData.StartFrames, animeData.EndFrames);
            }
        }

        private static Attribute6[] LoadFrameAttributes(AnimePackData pack, AnimationData animeData, float[] frameData)
        {
            AnimationInitialData[] initialData = animeData.AnimationInitialData;
            int offset = 0;
            Attribute6[] frame = new Attribute6[pack.NumParts];
            for (int i = 0; i < pack.NumParts; i++)
            {
                // Each part record starts with three header values: the reference number, the flag
                // bits and one value that is skipped.
                int ref_num = (int)frameData[offset++];
                PartFlags flags = (PartFlags)(uint)frameData[offset++];
                offset += 1;

                bool valueInvisible = flags.HasFlag(PartFlags.Invisible);
                // Values of unread flags stand in bit order among the read ones, so each is
                // stepped over where it stands: bits 1-2 before the cell index, bits 6-10 before
                // the rotation, the rest after it.
                uint unread = (uint)(flags & UnreadPartFlags);
                offset += System.Numerics.BitOperations.PopCount(unread & 0x6u);
                // A value is present in the record only when its flag bit is set; otherwise the
                // part's initial data supplies it.
                int valueCellIndex = flags.HasFlag(PartFlags.CellIndex) ? (int)frameData[offset++] : initialData[ref_num].CellIndex;
                float valuePositionX = flags.HasFlag(PartFlags.PositionX) ? frameData[offset++] : initialData[ref_num].PositionX;
                // Y and rotation are negated, and the rotation is converted from degrees to
                // radians.
                float valuePositionY = flags.HasFlag(PartFlags.PositionY) ? -frameData[offset++] : -initialData[ref_num].PositionY;
                offset += System.Numerics.BitOperations.PopCount(unread & 0x7C0u);
                float valueRotation = -MathHelper.ToRadians(flags.HasFlag(PartFlags.RotationZ) ? frameData[offset++] : initialData[ref_num].RotationZ);
                // Step over the values of the unread flags above the rotation, so the next
                // part's record stays aligned.
                offset += System.Numerics.BitOperations.PopCount(unread & ~0xFFFu);

                Attribute6 attribute = new Attribute6
                {
                    CellId = valueCellIndex,
                    Invisible = valueInvisible,
                    Position = new Vector2(valuePositionX, valuePositionY),
                    Rotate = valueRotation
                };
                // Stored by reference number rather than by loop position, so records may come in
                // any part order.
                frame[ref_num] = attribute;
            }
            // If the record is not consumed exactly, for example because of an unexpected flag
            // layout, loading stops with NotSupportedException.
            if (frameData.Length != offset) throw new System.NotSupportedException();
            return frame;
        }

        public Vector2 Scale { get; set; } = new Vector2(1f, 1f);

        public void Update(string animeName, int frame, bool flip)
        {
            // A negative X scale mirrors the root horizontally, and the user Scale multiplies in
            // component by component.
            Root.Scale = new Vector2(flip ? -1f : 1f, 1f) * Scale;

            var range = Ranges[animeName];
            int start = range.Start;
            int length = range.End - start + 1;
            // Example: start 10, end 19 gives length 10, so frame 23 maps to 23 % 10 + 10 = 13; a
            // negative frame gives an index below start.
            int i = frame % length + start;
            for (int p = 0; p < Parts.Length; p++)
            {
                Attribute6 attribute = Attributes[animeName][i][p];

                // A part with no cell is skipped entirely and keeps whatever position, texture and
                // visibility it had before.
                if (attribute.CellId == -1) continue;

                CellData cell = Cells[attribute.CellId];
                Sprite part = Parts[p];
                ZOrder zOrder = ZOrders[part.Name];

                part.Position = attribute.Position;
                part.Rotate = attribute.Rotate;
                part.IsDrawn = !attribute.Invisible;

                part.Texture = cell.Texture;
                part.Source = cell.Source;
                part.Center = cell.Center;

                // Flipping swaps to the Left order so that overlap stays correct on the mirrored
                // side; the result is an offset from this animation's ZOrder.
                part.ZOrder = ZOrder + (flip ? zOrder.Left : zOrder.Right);
            }
        }

        public int Length(string animeName)
        {
            var range = Ranges[animeName];
            int start = range.Start;
            return range.End - start + 1;
        }

        /// <summary>
        /// Attributes and Ranges are filled with the same names, so this also tells whether Length
        /// and Update will find the name.
        /// </summary>
        public bool Contains(string animeName) => Attributes.ContainsKey(animeName);
    }
}

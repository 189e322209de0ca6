/*
 * JSON-bound classes that Newtonsoft fills from the animation file, plus the decoded per-frame
 * types. AnimeRoot holds the cells and the packs. Each pack holds its parts and its animations,
 * and each animation holds per-part initial values and one flat float record per frame.
 * SS6Animation turns those records, guided by PartFlags, into Attribute6 values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;

namespace sollavex.Millefoglie.Animation
{
    internal struct Attribute5
    {
        public int TextureId;
        public Rectangle Source;
        public Vector2 Position;
        public float Rotate;
        public Vector2 Scale;
        public Vector2 Center;
    }

    /// <summary>
    /// Filled per part and frame by LoadFrameAttributes; CellId -1 makes Update skip the part,
    /// Position has Y already negated, and Rotate is negated radians.
    /// </summary>
    internal struct Attribute6
    {
        public int CellId;
        public bool Invisible;
        public Vector2 Position;
        public float Rotate;
    }

    /// <summary>
    /// The decoder reads only these bits; any other set bit means an extra value in the record that
    /// gets skipped. Values appear in the record in ascending bit order.
    /// </summary>
    [System.Flags]
    internal enum PartFlags : uint
    {
        Invisible = 1 << 0,
        CellIndex = 1 << 3,
        PositionX = 1 << 4,
        PositionY = 1 << 5,
        RotationZ = 1 << 11,
    }

    /// <summary>
    /// Fallback values for a part when a frame's flags omit them, indexed by the part's reference
    /// number.
    /// </summary>
    internal class AnimationInitialData
    {
        [JsonProperty("cellIndex")]
        public int CellIndex { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("opacity")]
        public int Opacity { get; set; }

        [JsonProperty("pivotX")]
        public float PivotX { get; set; }

        [JsonProperty("pivotY")]
        public float PivotY { get; set; }

        [JsonProperty("positionX")]
        public float PositionX { get; set; }

        [JsonProperty("positionY")]
        public float PositionY { get; set; }

        [JsonProperty("priority")]
        public int Priority { get; set; }

        [JsonProperty("rotationZ")]
        public float RotationZ { get; set; }

        [JsonProperty("size_X")]
        public float SizeX { get; set; }

        [JsonProperty("size_Y")]
        public float SizeY { get; set; }
    }

    /// <summary>
    /// One entry per frame, holding that frame's part records back to back as floats.
    /// </summary>
    internal class FrameDataIndexArray
    {
        [JsonProperty("frameData")]
        public float[] FrameData { get; set; }
    }

    /// <summary>
    /// TotalFrames sets how many FrameDataIndexArray entries are read; StartFrames and EndFrames
    /// give the inclusive range that playback wraps within.
    /// </summary>
    internal class AnimationData
    {
        [JsonProperty("AnimationInitialData")]
        public AnimationInitialData[] AnimationInitialData { get; set; }

        [JsonProperty("canvasPvotX")]
        public float CanvasPivotX { get; set; }

        [JsonProperty("canvasPvotY")]
        public float CanvasPivotY { get; set; }

        [JsonProperty("canvasSizeH")]
        public int CanvasSizeH { get; set; }

        [JsonProperty("canvasSizeW")]
        public int CanvasSizeW { get; set; }

        [JsonProperty("endFrames")]
        public int EndFrames { get; set; }

        [JsonProperty("fps")]
        public int Fps { get; set; }

        [JsonProperty("frameDataIndexArray")]
        public FrameDataIndexArray[] FrameDataIndexArray { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("reserved")]
        public int Reserved { get; set; }

        [JsonProperty("startFrames")]
        public int StartFrames { get; set; }

        [JsonProperty("totalFrames")]
        public int TotalFrames { get; set; }
    }

    /// <summary>
    /// ParentIndex links the part into the sprite tree; the name picks the root ("root") and looks
    /// up the part's z-order.
    /// </summary>
    internal class PartData
    {
        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("parentIndex")]
        public int ParentIndex { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }
    }

    /// <summary>
    /// NumParts sizes the sprite array and each decoded frame, so PartData and every frame record
    /// must cover that many parts.
    /// </summary>
    internal class AnimePackData
    {
        [JsonProperty("AnimationData")]
        public AnimationData[] AnimationData { get; set; }

        [JsonProperty("PartData")]
        public PartData[] PartData { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("numAnimations")]
        public int NumAnimations { get; set; }

        [JsonProperty("numParts")]
        public int NumParts { get; set; }
    }

    /// <summary>
    /// ImagePath is the key for the texture cache; with ".png" removed and "Texture\" put in front,
    /// it is the content path.
    /// </summary>
    internal class CellMap
    {
        [JsonProperty("imagePath")]
        public string ImagePath { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// X, Y, Width and Height give the source rectangle on the sheet; the pivot fields set the
    /// sprite's Center.
    /// </summary>
    internal class Cell
    {
        [JsonProperty("CellMap")]
        public CellMap CellMap { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }

        [JsonProperty("indexInCellMap")]
        public int IndexInCellMap { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("pivot_x")]
        public float PivotX { get; set; }

        [JsonProperty("pivot_y")]
        public float PivotY { get; set; }

        [JsonProperty("u1")]
        public float U1 { get; set; }

        [JsonProperty("u2")]
        public float U2 { get; set; }

        [JsonProperty("v1")]
        public float V1 { get; set; }

        [JsonProperty("v2")]
        public float V2 { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("x")]
        public int X { get; set; }

        [JsonProperty("y")]
        public int Y { get; set; }
    }

    /// <summary>
    /// NumCells sets how many entries of Cell are read, so the array must be at least that long.
    /// </summary>
    internal class AnimeRoot
    {
        [JsonProperty("AnimePackData")]
        public AnimePackData[] AnimePackData { get; set; }

        [JsonProperty("Cell")]
        public Cell[] Cell { get; set; }

        [JsonProperty("flags")]
        public int Flags { get; set; }

        [JsonProperty("numAnimePacks")]
        public int NumAnimePacks { get; set; }

        [JsonProperty("numCells")]
        public int NumCells { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }
    }
}

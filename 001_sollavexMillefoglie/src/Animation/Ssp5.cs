/*
 * Loads an animation from a JSON export and plays it by rewriting sprite properties each frame.
 * The constructor reads the first entry of the JSON array and loads each distinct image once as a
 * texture. It then creates one sprite per part and unpacks the ssa grid into per-part attribute
 * arrays indexed by frame. Update picks a frame and copies that frame's attributes onto every
 * sprite except the root one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace sollavex.Millefoglie.Animation
{
  public class SS5Animation
  {
    internal Dictionary<string, Sprite> _Sprites;
    public IEnumerable<Sprite> Sprites => _Sprites.Values;
    internal string[] PartNames;
    internal Dictionary<string, Texture2D> Images;
    internal string[] ImageNames;
    internal Dictionary<string, Attribute5[]> Attributes;
    internal int Length;

    public SS5Animation(MultiContentManager contentManager, string ssae)
    {
      Images = new Dictionary<string, Texture2D>();
      Attributes = new Dictionary<string, Attribute5[]>();

      // The file holds a JSON array, and only its first element is used.
      var ssp5 = JsonConvert.DeserializeObject<Ssp5Json[]>(contentManager.ContentDirectories.ReadAllText("Animation\\" + ssae + ".json"))[0];

      // Load textures
      ImageNames = new string[ssp5.Images.Length];
      for (int i = 0; i < ImageNames.Length; i++)
      {
        var image = ssp5.Images[i];

        if (Images.ContainsKey(image) == false)
        {
          // Example: image "a.png" becomes asset "Texture\a"; Replace strips every ".png"
          // occurrence, not only a trailing one.
          var textureAsset = ("Texture\\" + image).Replace(".png", "");
          Images[image] = contentManager.Load<Texture2D>(textureAsset);
        }
        ImageNames[i] = image;
      }

      // Create Sprites
      _Sprites = new Dictionary<string, Sprite>();
      PartNames = new string[ssp5.Animation.Parts.Length];
      for (int i = 0; i < PartNames.Length; i++)
      {
        var partName = ssp5.Animation.Parts[i];

        var sprt = new Sprite() { Color = new Color(255, 255, 255) };
        _Sprites[partName] = sprt;
        PartNames[i] = partName;

        // Every part after the first becomes a child of the part named root. That lookup needs
        // root already in the dictionary, so root must be listed first or this throws.
        if (i > 0) _Sprites["root"].AddChild(sprt);
      }

      var data = ssp5.Animation.Ssa;
      foreach (var part in PartNames)
      {
        // The root part gets no attribute array; Update starts at index 1 for the same reason.
        if (part == "root") continue;
        Attributes[part] = new Attribute5[data.GetLength(0)];
      }

      Length = data.GetLength(0);

      for (int i = 0; i < data.GetLength(0); i++)
      {
        for (int j = 0; j < data.GetLength(1); j++)
        {
          var attr = data[i, j];
          // Each cell of the frame-by-entry grid is a float row. Element 0 is a part index counted
          // without root, so 0 selects PartNames[1]. Elements 2 to 5 are the source rectangle, 6
          // and 7 the position, 8 the rotation, 9 and 10 the scale, and 11 and 12 the center. A
          // 12-element row gets center Y of 0.
          Attributes[PartNames[(int)attr[0] + 1]][i] = new Attribute5
          {
            TextureId = (int)attr[1],
            Source = new Rectangle((int)attr[2], (int)attr[3], (int)attr[4], (int)attr[5]),
            Position = new Vector2(attr[6], attr[7]),
            Rotate = attr[8],
            Scale = new Vector2(attr[9], attr[10]),
            Center = new Vector2(attr[11], attr.Length == 13 ? attr[12] : 0)
          };
        }
      }
    }
    public void Update(int frame)
    {
      // Example: frame 25 with Length 10 plays frame 5. frame must be non-negative, because %
      // keeps the sign of the left operand.
      var frm = frame % Length;

      for (int i = 1; i < PartNames.Length; i++)
      {
        var partName = PartNames[i];

        var sprt = _Sprites[partName];

        var attr = Attributes[partName][frm];

        // TextureId indexes ImageNames, whose name then keys the loaded texture. Texture is set
        // before Source so the UVs divide by this texture's size.
        sprt.Texture = Images[ImageNames[attr.TextureId]];
        sprt.Source = attr.Source;
        sprt.Position = attr.Position;
        sprt.Rotate = attr.Rotate;
        sprt.Scale = attr.Scale;
        sprt.Center = attr.Center;
      }
    }
  }

  internal class Ssp5Json
  {
    [JsonProperty("images")]
    public string[] Images { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("animation")]
    public Ssp5JsonAnimation Animation { get; set; }
  }
  internal class Ssp5JsonAnimation
  {
    [JsonProperty("fps")]
    public int Fps { get; set; }

    [JsonProperty("CanvasWidth")]
    public int CanvasWidth { get; set; }

    [JsonProperty("CanvasHeight")]
    public int CanvasHeight { get; set; }

    [JsonProperty("MarginWidth")]
    public int MarginWidth { get; set; }

    [JsonProperty("MarginHeight")]
    public int MarginHeight { get; set; }

    [JsonProperty("parts")]
    public string[] Parts { get; set; }

    [JsonProperty("ssa")]
    public float[,][] Ssa { get; set; }
  }

  internal class CellData
  {
    public Texture2D Texture { get; set; }
    public Rectangle Source { get; set; }
    public Vector2 Center { get; set; }
    public Vector2 Size { get; set; }
  }
  internal class ZOrder
  {
    [JsonProperty("left")]
    public int Left { get; set; }

    [JsonProperty("right")]
    public int Right { get; set; }
  }
}

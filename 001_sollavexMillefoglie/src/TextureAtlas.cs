/*
 * Loads a texture together with an XML file of named sub-rectangles, and looks those rectangles up
 * by name. Each child of the XML root element must carry n, x, y, w and h attributes.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;

namespace sollavex.Millefoglie
{
  public sealed class TextureAtlas
  {
    public Texture2D Texture { get; private set; }
    private Dictionary<string, Rectangle> Items;

    /// <summary>
    /// Throws for an unknown name; ContainsKey guards lookups.
    /// </summary>
    public Rectangle this[string key] => Items[key];
    public IEnumerable<string> Keys => Items.Keys.AsEnumerable();

    /// <summary>
    /// A null or empty key returns false instead of throwing.
    /// </summary>
    public bool ContainsKey(string key) => (string.IsNullOrEmpty(key) == false && Items.ContainsKey(key));

    public TextureAtlas(MultiContentManager contentManager, string assetName)
    {
      Items = new Dictionary<string, Rectangle>();
      Texture = contentManager.Load<Texture2D>("Texture\\" + assetName);
      LoadXml(contentManager.ContentDirectories, assetName);
    }
    private void LoadXml(ContentDirectories directories, string assetName)
    {
      string xml0 = directories.ReadAllText("Texture\\" + assetName + ".xml");
      var xml = new XmlDocument();
      xml.LoadXml(xml0);
      foreach (XmlElement item in xml.DocumentElement.ChildNodes.OfType<XmlElement>())
      {
        Rectangle rec = new Rectangle(
          int.Parse(item.Attributes["x"].Value),
          int.Parse(item.Attributes["y"].Value),
          int.Parse(item.Attributes["w"].Value),
          int.Parse(item.Attributes["h"].Value)
          );
        // A duplicate name makes Add throw.
        Items.Add(item.Attributes["n"].Value, rec);
      }
    }
  }
}

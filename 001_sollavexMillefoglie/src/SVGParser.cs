/*
 * Reads an SVG file and turns the path elements inside its top-level groups into point lists with
 * their fill and stroke colors. Load walks each g element, and for each path with a fill or stroke
 * attribute converts its d attribute with CreatePolygon. CreatePolygon splits d into commands,
 * parses each command's numbers, and dispatches to one of four Extract overloads. These append
 * points and return the new current point, which relative, horizontal and vertical commands build
 * on. Curves keep only their end points, so the result is a polyline through the on-curve points.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace sollavex.Millefoglie
{
  public static class SVGParser
  {
    /// <summary>Separator regex.</summary>
    private static readonly Regex DSeparator = new Regex(@"(?=[MmLlHhVvCcSsQqTtAaZz])", RegexOptions.Compiled);

    /// <summary>Separator regex.</summary>
    private static readonly Regex CmdSeparator = new Regex(@"([\t\r\n ,])|(?<![eE])(?=[-])", RegexOptions.Compiled);

    public static IEnumerable<SVGPath> Load(MultiContentManager contentManager, string assetName)
    {
      using Stream stream = contentManager.ContentDirectories.OpenStream("Data\\" + assetName + ".svg");
      XmlDocument svgDoc = new XmlDocument();
      svgDoc.Load(stream);

      // Only direct children of the root are searched, and names are matched in lowercase.
      XmlElement[] elements = svgDoc.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name.ToLower() == "g").ToArray();
      List<SVGPath> paths = new List<SVGPath>(elements.Length);
      foreach (XmlElement group in elements)
      {
        IEnumerable<XmlElement> paths0 = group.ChildNodes.OfType<XmlElement>().Where(e => e.Name.ToLower() == "path");
        // One SVGPath is shared by all paths in a group. It is added to the result once per
        // qualifying path element, so a group with a fill path and a stroke path appears twice.
        SVGPath path = new SVGPath();
        foreach (XmlElement element in paths0)
        {
          XmlAttribute fillAttr = element.Attributes["fill"];
          bool takeFill = fillAttr != null && fillAttr.InnerText != "none";
          XmlAttribute strkeAttr = element.Attributes["stroke"];
          bool takeStrke = strkeAttr != null && strkeAttr.InnerText != "none";

          // A path with fill="none" and no stroke still passes this check; it is added with
          // neither list set.
          if (fillAttr == null && strkeAttr == null) continue;
          // A second filled path, or a second stroked path, in the same group throws.
          if (path.Fill != null && takeFill) throw new NotSupportedException();
          if (path.Stroke != null && takeStrke) throw new NotSupportedException();

          string d = element.Attributes["d"].InnerText;
          if (takeFill)
          {
            path.Fill = CreatePolygon(d);
            path.FillColor = fillAttr.InnerText;
          }
          if (takeStrke)
          {
            path.Stroke = CreatePolygon(d);
            path.StrokeColor = strkeAttr.InnerText;
          }
          paths.Add(path);
        }
      }
      return paths;
    }

    private static Vector2[] CreatePolygon(string svgPathDAttr)
    {
      // The lookahead splits before each command letter without consuming it, so "M0 0L10 0" gives
      // "M0 0" and "L10 0".
      IEnumerable<string> raw = DSeparator.Split(svgPathDAttr).Where(t => !string.IsNullOrEmpty(t));
      List<Vector2> vecs = new List<Vector2>();
      Vector2 current = default;

      foreach (string t in raw)
      {
        char cmd = t[0];
        // Parsing stops at the first close command, so any later subpath is ignored.
        if (cmd == 'Z') break;
        if (cmd == 'z') break;

        // The lookahead on '-' splits "1-2" into "1" and "-2", but not "1e-2"; separator captures
        // are filtered out here.
        var vectors = CmdSeparator.Split(t.Substring(1, t.Length - 1)).Where(s => s != "\t" && s != "\r" && s != "\n" && s != " " && s != "," && s != "");
        // current holds the last point; relative commands and H and V read it.
        current = cmd switch
        {
          'M' => Extract(vecs, vectors),
          'm' => Extract(vecs, vectors, current),
          'L' => Extract(vecs, vectors),
          'l' => Extract(vecs, vectors, current),
          'H' => Extract(vecs, vectors, f => new Vector2(f, current.Y)),
          'h' => Extract(vecs, vectors, current, f => new Vector2(f, 0)),
          'V' => Extract(vecs, vectors, f => new Vector2(current.X, f)),
          'v' => Extract(vecs, vectors, current, f => new Vector2(0, f)),
          'C' => Extract(vecs, vectors, 2, 3),
          'c' => Extract(vecs, vectors, current, 2, 3),
          'S' => Extract(vecs, vectors, 1, 2),
          's' => Extract(vecs, vectors, current, 1, 2),
          'Q' => Extract(vecs, vectors, 1, 2),
          'q' => Extract(vecs, vectors, current, 1, 2),
          'T' => Extract(vecs, vectors),
          't' => Extract(vecs, vectors, current),

          _ => throw new NotImplementedException($"{cmd} command"),
        };

      }
      return vecs.ToArray();
    }

    /// <summary>
    /// Each number replaces the point, and only the last one is appended. Example: "H10 20" adds
    /// (20, current.Y).
    /// </summary>
    private static Vector2 Extract(List<Vector2> vecList, IEnumerable<string> raw, Func<float, Vector2> func)
    {
      var c = default(Vector2);

      foreach (var f in ExtractFloats(raw)) c = func(f);

      vecList.Add(c);
      return c;
    }
    /// <summary>
    /// All deltas are summed and one point is appended. Example: "h5 5" from (1,1) adds (11,1).
    /// </summary>
    private static Vector2 Extract(List<Vector2> vecList, IEnumerable<string> raw, Vector2 current, Func<float, Vector2> func)
    {
      foreach (float f in ExtractFloats(raw)) current += func(f);

      vecList.Add(current);
      return current;
    }

    /// <summary>
    /// Numbers are paired into points, and every chunk-th point from offset is kept. Example: C
    /// pairs (1,1),(2,2),(3,3) with offset 2 and chunk 3 keep (3,3), the end point. With no points
    /// this returns (0,0).
    /// </summary>
    private static Vector2 Extract(List<Vector2> vecList, IEnumerable<string> raw, int offset = 0, int chunk = 1)
    {
      var vectors = ExtractEndPoints(raw).ToArray();
      var vec = default(Vector2);
      for (int i = offset; i < vectors.Length; i+=chunk)
      {
        vec = vectors[i];
        vecList.Add(vec);
      }
      return vec;
    }
    /// <summary>
    /// Each kept end point is added to the running current point, so every relative segment starts
    /// where the previous one ended.
    /// </summary>
    private static Vector2 Extract(List<Vector2> vecList, IEnumerable<string> raw, Vector2 current, int offset = 0, int chunk = 1)
    {
      var vectors = ExtractEndPoints(raw).ToArray();
      for (int i = offset; i < vectors.Length; i += chunk)
      {
        current += vectors[i];
        vecList.Add(current);
      }
      return current;
    }

    private static IEnumerable<float> ExtractFloats(IEnumerable<string> raw) => raw.Select(t => float.Parse(t, CultureInfo.InvariantCulture));
    private static IEnumerable<Vector2> ExtractEndPoints(IEnumerable<string> raw)
    {
      var floats = raw.Select(t => float.Parse(t, CultureInfo.InvariantCulture)).ToArray();
      // An odd trailing number is dropped: three floats yield one point.
      for (int i = 0; i < floats.Length / 2; i++) yield return new Vector2(floats[i * 2], floats[i * 2 + 1]);
    }
  }

  public sealed class SVGPath
  {
    public Vector2[] Fill { get; internal set; }
    public Vector2[] Stroke { get; internal set; }
    public string FillColor { get; internal set; }
    public string StrokeColor { get; internal set; }
  }
}

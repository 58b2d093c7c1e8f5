/*
 * Defines the data model for an XML exchange format, read and written with XmlSerializer: a root
 * that holds source parameters, an array of parts and a cut-run plan, plus a job, package,
 * structure and part hierarchy whose setters are internal and so filled inside this assembly. Each
 * part carries elevation and plan outlines, labels, optional tags and cloud ids. The optional tags
 * can embed SVG images, which EzImage turns into bitmap bytes by drawing the SVG's rectangles onto
 * a scaled Bitmap. Helper properties swallow parse errors and fall back to 0, false or empty
 * values, so bad input degrades quietly instead of throwing. CS1591 is turned off for the whole
 * file and restored at its end.
 */
#pragma warning disable 1591

namespace EzxLib.Models
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using ColorHelper;
    using NumberHelper;
    using System.Drawing;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Root of the serialized document. ArrayOfEzxPart uses default array serialization, so it
    /// becomes a wrapper element of that name with one EzxPart child per item.
    /// </summary>
    [XmlRoot(ElementName="BellaTroData")]
    [Serializable]
    public class BellaTroData {
        public EzxParameters EzxParameters { get; set; }
        public EzxPart[] ArrayOfEzxPart { get; set; }
        public CutRuns CutRuns { get; set; }
    }

    /// <summary>
    /// Unlike the root's array property, XmlElement makes the parts repeat directly under this
    /// element, with no extra wrapper.
    /// </summary>
    [XmlRoot(ElementName = "ArrayOfEzxPart")]
    [Serializable]
    public class ArrayOfEzxPart {
        [XmlElement("EzxPart")]
        public EzxPart[] ezxParts1 { get; set; }
    }

    /// <summary>
    /// Same flat EzxPart mapping as ArrayOfEzxPart, but without an XmlRoot name, so the root
    /// element name comes from the type name.
    /// </summary>
    public class EzxArray {
        [XmlElement("EzxPart")]
        public EzxPart[] ezxParts1 { get; set; }
    }

    /// <summary>
    /// Identifies where the data came from, using only SourceApplication. Each flag lower-cases
    /// that text and tests it for substrings, so matching ignores case and surrounding words.
    /// </summary>
    public class EzxParameters
    {
        public string SourceApplication { get; set; }
        /// <summary>
        /// True only when all three substrings appear, in any order. A null or empty
        /// SourceApplication gives false.
        /// </summary>
        public bool IsFromEzxSkpPlugin 
        {
            get 
            {
                if (string.IsNullOrEmpty(this.SourceApplication)) return false;
                string lowercased = this.SourceApplication.ToLower();
                return lowercased.Contains("bellatro") && lowercased.Contains("exporter") && lowercased.Contains("sketchup");
            }
        }
        /// <summary>
        /// A single substring test. Null or empty gives false, as in the other flags.
        /// </summary>
        public bool IsFromHsbCad
        {
            get
            {
                if (string.IsNullOrEmpty(this.SourceApplication)) return false;
                if (this.SourceApplication.ToLower().Contains("hsbcad")) return true;
                return false;
            }
        }   
        /// <summary>
        /// A single substring test, with the same null and empty rule as the other flags.
        /// </summary>
        public bool IsFromJavelin
        {
            get 
            {
                if (string.IsNullOrEmpty(this.SourceApplication)) return false;
                if (this.SourceApplication.ToLower().Contains("javelin")) return true;
                return false;
            }
        } 
    }

    /// <summary>
    /// Top of the in-memory hierarchy: job, packages, structures, parts. The package list starts
    /// empty, never null, so callers can add to it directly.
    /// </summary>
    public class EzxJob 
    {
        public string FilePath {get; internal set;}
        public string JobName {get; internal set;}
        public string FileName {get; internal set;}
        public string FileExtension {get; internal set;}
        /// <summary>
        /// Initialized here, so a new job holds an empty list, not null.
        /// </summary>
        public List<EzxPackage> EzxPackages {get; internal set;} = new List<EzxPackage>();
    }

    public class EzxPackage 
    {
        public string Name {get; internal set;}
        public List<EzxStructure> EzxStructures {get; internal set;} = new List<EzxStructure>();
    }

    /// <summary>
    /// One structure in a package. Its part array starts as a zero-length array, so iteration needs
    /// no null check unless something assigns null.
    /// </summary>
    public class EzxStructure 
    {
        public string Name {get; internal set;}
        public double Height {get; internal set;}
        public double Length {get; internal set;}
        public double Depth {get; internal set;}
        public int LayerNumber {get; internal set;}
        public EzxPart[] Parts {get; internal set;} = new EzxPart[0];
    }

    /// <summary>
    /// A positioned text label. AttachedId holds an id string, and Type defaults to the literal
    /// "FixedLabel" unless it is overwritten.
    /// </summary>
    public class FixedLabel 
    {
        public double X { get; set; }
        public double Y { get; set; }
        public string Text { get; set; }
        public string AttachedId { get; set; }
        public string Type { get; set; } = "FixedLabel";
    }

    /// <summary>
    /// One cut part. String names default to "Undefined" and every collection or child object is
    /// created up front, so a freshly built or partly deserialized part has no null children except
    /// CutRunParams.
    /// </summary>
    [Serializable]
    public class EzxPart 
    {
        public string JobName { get; set; }
        public string PackageName { get; set; }
        public string StructureName { get; set; }
        public string MaterialName { get; set; } = "Undefined";
        public string PartTypeName { get; set; } = "Undefined";
        public List<EzxPoint2d> ElevationPoints { get; set; } = new List<EzxPoint2d>();
        public List<EzxPoint2d> PlanviewPoints { get; set; } = new List<EzxPoint2d>();
        public List<FixedLabel> FixedLabels { get; set; } = new List<FixedLabel>();
        /// <summary>
        /// Has no default, so it stays null unless it is assigned or appears in the XML.
        /// </summary>
        public CutRunParams CutRunParams { get; set; }
        public OptionalTag Optionals { get; set; } = new OptionalTag();
        public BellaTroCloud BellaTroCloud { get; set; } = new BellaTroCloud();
        public ProcessStatus ProcessStatus { get; set; } = new ProcessStatus();
        /// <summary>
        /// Midpoint of the elevation outline along X, found from its smallest and largest X. For
        /// points with X 2, 10 and 6: min 2, span 8, centre 6. Enumerable.Min throws on an empty
        /// sequence, so an empty ElevationPoints list throws here.
        /// </summary>
        public double PartXCenter
        {
            get {
                double minX = ElevationPoints.Min(m=>m.X);
                double partXLength = ElevationPoints.Max(m=>m.X) - minX;
                return minX + (partXLength/2);
            } 
        }
        /// <summary>
        /// Excluded from XML and settable only inside the assembly. The three getters below read
        /// its items in order: Item1 thickness, Item2 width, Item3 length.
        /// </summary>
        [XmlIgnore]
        public Tuple<double,double,double> ThicknessWidthLength { get; internal set; }
        /// <summary>
        /// Returns 0 while the tuple is unset, so 0 also means "not computed".
        /// </summary>
        public double Thickness
        {
            get {
                if (ThicknessWidthLength == null) return 0;
                return ThicknessWidthLength.Item1;
            }
        }
        public double Width
        {
            get {
                if (ThicknessWidthLength == null) return 0;
                return ThicknessWidthLength.Item2;
            }
        }
        public double Length
        {
            get {
                if (ThicknessWidthLength == null) return 0;
                return ThicknessWidthLength.Item3;
            }
        }
    }

    public class EzxPoint2d {
        public double X {get; set;}
        public double Y {get; set;}
    }

    /// <summary>
    /// Optional per-part data. EzImages starts as an empty list. Diameter is nullable, so "no
    /// diameter" can be told apart from 0.
    /// </summary>
    public class OptionalTag {
        public string URL {get; set;} = "https://www.vendor.example/";
        public string Instructions {get; set;}
        public string PartId {get; set;}
        public string SubAssemblyName {get; set;}
        public int FamilyTypeId {get; set;}
        public int PackageLayer {get; set;}
        public bool DoNotCut {get; set;}
        public bool IsSheet {get; set;}
        public string ProductCategory {get; set;}
        public double? Diameter {get; set;}
        public string FastenerType {get; set;}
        public string FastenerPattern {get; set;}
        public int FastenerEdgeSpacing {get; set;}
        public int FastenerInnerSpacing {get; set;}
        public List<EzImage> EzImages {get; set;} = new List<EzImage>();
    }

    /// <summary>
    /// Links a part to a cut run: the index of its run layer and the part's X position within that
    /// layer.
    /// </summary>
    public class CutRunParams 
    {
        public int RunLayerIndex { get; set; }
        public double PartLayerXPos { get; set; }
    }

    /// <summary>
    /// Lower-case class name, used as it stands, mapping an SVG rect element. All geometry is in
    /// viewBox units until ImageBytes scales it.
    /// </summary>
    [XmlRoot(ElementName = "rect")]
    public class rect {
        [XmlAttribute(AttributeName="width")]
        public double Width { get; set; }

        [XmlAttribute(AttributeName="height")]
        public double Height { get; set; }

        [XmlAttribute(AttributeName="x")]
        public double X { get; set; }

        [XmlAttribute(AttributeName="y")]
        public double Y { get; set; }

        [XmlAttribute(AttributeName="fill")]
        public string Fill { get; set; }
        
        /// <summary>
        /// The hex colour that ColorHelp derives from Fill. Any exception, such as one caused by a
        /// missing or unparsable fill, becomes an empty string, and ImageBytes then draws the rect
        /// black.
        /// </summary>
        public string FillHex
        {
             get 
             {
                try 
               {
                   return this.colorHelp.RgbaString2HexColor(this.Fill);
               }
               catch (Exception){}
               return string.Empty;
             }
        }

        [XmlAttribute(AttributeName="id")]
        public string Id { get; set; }
        /// <summary>
        /// One helper per rect instance, used only by FillHex.
        /// </summary>
        ColorHelp colorHelp = new ColorHelp();
    }

    /// <summary>
    /// Maps the SVG root element. Width, Height and ViewBox stay raw strings, and the numeric
    /// properties below parse them again on every access.
    /// </summary>
    [XmlRoot(ElementName = "svg")]
    public class Svg {
        [XmlAttribute(AttributeName = "width")]
        public string Width { get; set; }
        /// <summary>
        /// Takes the first run of digits in Width, so "120px" gives 120 and "12.5in" gives 12,
        /// since \d+ stops at the dot. A null Width makes Regex.Match throw, and the catch turns
        /// that into 0. No digits at all also gives 0.
        /// </summary>
        public double Wdt 
        {
            get 
            {
                try
                {
                    Regex rx = new (@"\d+");
                    Match match = rx.Match(this.Width);
                    if (match.Success)
                    {
                        string matchNum  = match.Groups[0].Value;
                        return this.numHelper.EnsureDoubleOrZero(matchNum);
                    }
                }
                catch (Exception){}    
                return 0;
            }
        }
        [XmlAttribute(AttributeName = "height")]
        public string Height { get; set; }
        /// <summary>
        /// Same parsing as Wdt, applied to Height.
        /// </summary>
        public double Hgt
        { 
            get 
            {
                try
                {
                    Regex rx = new (@"\d+");
                    Match match = rx.Match(this.Height);
                    if (match.Success)
                    {
                        string matchNum  = match.Groups[0].Value;
                        return this.numHelper.EnsureDoubleOrZero(matchNum);
                    }
                }
                catch (Exception){}    
                return 0;
            }
        }
        [XmlAttribute(AttributeName = "viewBox")]
        public string ViewBox { get; set; }
        /// <summary>
        /// Splits ViewBox into its parts, trying comma-separated patterns before space-separated
        /// ones. The patterns are unanchored, so any matching substring is enough, and the whole
        /// string is then split. "0,0,200,100" splits on commas into four values. "0 0 200.5 100"
        /// fails the comma patterns and the first space pattern, then matches the decimal space
        /// pattern. "0, 0, 200, 100" matches none and returns an empty array.
        /// </summary>
        public string[] ViewBoxVals 
        { 
            get 
            {
                string[] vals = Array.Empty<string>();
                try
                {
                    if (string.IsNullOrEmpty(this.ViewBox)) return vals;
                    Regex rxComma = new (@"\d*[,]\d*[,]\d*[,]\d*");
                    if (rxComma.Match(this.ViewBox).Success) 
                    {
                        // Split keeps empty entries, so repeated separators add elements.
                        // Consumers then see a length other than 4.
                        vals = this.ViewBox.Split(',');
                        return vals;
                    }
                    Regex rxCommaDecimal = new (@"\d*\.?\d*[,]\d*\.?\d*[,]\d*\.?\d*[,]\d*\.?\d*");
                    if (rxCommaDecimal.Match(this.ViewBox).Success) 
                    {
                        vals = this.ViewBox.Split(',');
                        return vals;
                    }
                    // "0  0 200 100" with a double space still matches here, but the split gives
                    // five elements, so ViewBoxWidth and ViewBoxHeight return 0.
                    Regex rxSpace = new (@"\d*\s\d*\s\d*\s\d*");
                    if (rxSpace.Match(this.ViewBox).Success) 
                    {
                        vals = this.ViewBox.Split(' ');
                        return vals;
                    }
                    Regex rxSpaceDecimal = new (@"\d*\.?\d*\s\d*\.?\d*\s\d*\.?\d*\s\d*\.?\d*");
                    if (rxSpaceDecimal.Match(this.ViewBox).Success) 
                    {
                        vals = this.ViewBox.Split(' ');
                        return vals;
                    }
                    return vals;
                }
                catch (Exception){}    
                return vals;
            }
        }
        /// <summary>
        /// The third viewBox value is the width. For "0 0 200 100" it is 200. Anything other than
        /// exactly four parts gives 0.
        /// </summary>
        public double ViewBoxWidth
        {
            get 
            {
                try
                {
                    if (this.ViewBoxVals.Length != 4) return 0;
                    string strWdt = this.ViewBoxVals[2];
                    return this.numHelper.EnsureDoubleOrZero(strWdt);
                }
                catch (Exception){}    
                return 0;
            }
        }
        /// <summary>
        /// The fourth viewBox value is the height: 100 for "0 0 200 100", and 0 unless there are
        /// exactly four parts.
        /// </summary>
        public double ViewBoxHeight
        {
            get 
            {
                try
                {
                    if (this.ViewBoxVals.Length != 4) return 0;
                    string strHgt = this.ViewBoxVals[3];
                    return this.numHelper.EnsureDoubleOrZero(strHgt);
                }
                catch (Exception){}    
                return 0;
            }
        }
        /// <summary>
        /// Grouped content. ImageBytes flattens the rects inside these groups when the SVG has no
        /// top-level rects.
        /// </summary>
        [XmlElement(ElementName = "g")]
        public List<G> Gs { get; set; } = new List<G>();
        [XmlElement(ElementName = "rect")]
        public List<rect> Rect { get; set; } = new List<rect>();
        /// <summary>
        /// Shared by Wdt, Hgt, ViewBoxWidth and ViewBoxHeight to turn digit strings into doubles.
        /// </summary>
        NumHelp numHelper = new NumHelp();
    }

    /// <summary>
    /// An SVG image embedded in a part's optional tags, with a centre position, a format string and
    /// a face name that the properties below read.
    /// </summary>
    [XmlRoot(ElementName = "EzImage")]
    public class EzImage {
        [XmlElement(ElementName = "svg")]
        public Svg Svg { get; set; }
        [XmlAttribute(AttributeName = "x_center")]
        public double XCenter { get; set; }
        [XmlAttribute(AttributeName = "y_center")]
        public double YCenter { get; set; }
        [XmlAttribute(AttributeName = "format")]
        public string Format { get; set; }
        [XmlAttribute(AttributeName = "face")]
        public string Face { get; set; }

        /// <summary>
        /// True when Face contains "broad", ignoring case. Null or empty gives false.
        /// </summary>
        [XmlIgnore]
        public bool Broadside 
        { 
            get 
            { 
                try 
                {
                    if (this.Face == null) return false;
                    if (string.IsNullOrEmpty(this.Face)) return false;
                    return this.Face.ToLower().Contains("broad");
                } 
                catch (Exception) {}
                return false; 
            } 
        }

        /// <summary>
        /// True when Face contains "narrow", ignoring case. Null or empty gives false.
        /// </summary>
        [XmlIgnore]
        public bool Edgeside 
        { 
            get 
            { 
                try 
                {
                    if (this.Face == null) return false;
                    if (string.IsNullOrEmpty(this.Face)) return false;
                    return this.Face.ToLower().Contains("narrow");
                } 
                catch (Exception) {}
                return false; 
            } 
        }
        
        /// <summary>
        /// Maps the face to "edge" or "flat" only when exactly one of Broadside and Edgeside holds.
        /// A face naming both, or neither, gives "". For example, "Narrow face" gives "edge".
        /// </summary>
        [XmlIgnore]
        public string SpecificFace
        {
            get
            {
                try 
                {
                    bool neither = (!this.Broadside && !this.Edgeside);
                    bool both = (this.Edgeside && this.Broadside);
                    if (neither || both) return "";
                    if (this.Face == null) return "";
                    if (string.IsNullOrEmpty(this.Face)) return "";
                    string lowered = this.Face.ToLower();
                    if (lowered.Contains("narrow")) return "edge";
                    if (lowered.Contains("broad")) return "flat";
                    return this.Face;
                } 
                catch (Exception) {}
                return "";
            }
        }

        /// <summary>
        /// Draws the SVG's filled rectangles into a 16-bit RGB Bitmap and converts that bitmap to
        /// bytes with ImageConverter. Any failure, a null Svg, or a zero width, height or viewBox
        /// size gives an empty array.
        /// </summary>
        public byte[] ImageBytes
        {
            get
            {
                try
                {
                    if (this.Svg != null) 
                    {
                        bool rectsExist = false;
                        if (this.Svg.Rect != null)
                        {
                            if (this.Svg.Rect.Any()) rectsExist = true;
                        }
                        // This getter has a side effect: it replaces Svg.Rect with the rects
                        // flattened from all groups, so later reads of Svg.Rect, and later calls,
                        // see the flattened list.
                        if (!rectsExist) 
                        {
                            //Convert g rect to svg rect
                            this.Svg.Rect = new List<rect>();
                            if (this.Svg.Gs == null) return Array.Empty<byte>();
                            foreach (G g in this.Svg.Gs)
                            {
                                if (g.Rect != null)
                                {
                                    foreach (rect r in g.Rect) 
                                    {
                                        // A rect with no fill of its own takes its group's fill,
                                        // so group-level colouring survives the flattening.
                                        if (r.Fill == null) r.Fill = g.Fill;
                                        this.Svg.Rect.Add(r);
                                    }
                                }
                            }
                        }
                        // Truncates the parsed SVG size to whole units before it is scaled by the
                        // resolution.
                        int widthPixels = (int)this.Svg.Wdt;
                        int heightPixels = (int)this.Svg.Hgt;
                        if (widthPixels <= 0) return Array.Empty<byte>();
                        if (heightPixels <= 0) return Array.Empty<byte>();
                        int horizontalResolution = 96;
                        int verticalResolution = 96;
                        // Each SVG unit becomes 96 pixels. A width of 2 gives a 192-pixel bitmap,
                        // and 300 gives 28800. If the Bitmap cannot be created at that size, the
                        // outer catch returns an empty array.
                        int wdt = widthPixels * horizontalResolution; //In the source application this aspect seems to be 72 for .svg, but converted image comes out too small (we control 96)
                        int hgt = heightPixels * verticalResolution;  //In the source application this aspect seems to be 73.8 for .svg, but converted image comes out too small (we control 96)
                        using (Bitmap bmp = new (wdt, hgt, System.Drawing.Imaging.PixelFormat.Format16bppRgb555))
                        {
                            bmp.SetResolution(horizontalResolution, verticalResolution);
                            using (Graphics graphics = Graphics.FromImage(bmp))
                            {
                                if (this.Svg.ViewBoxWidth <= 0) return Array.Empty<byte>();
                                if (this.Svg.ViewBoxHeight <= 0) return Array.Empty<byte>();
                                double imgWdt = this.Svg.ViewBoxWidth;
                                double imgHgt = this.Svg.ViewBoxHeight;
                                // Maps viewBox units onto bitmap pixels. Width "2", height "1" and
                                // viewBox "0 0 200 100" give a 192×96 bitmap and a scale of 0.96
                                // on both axes.
                                double sclWdt = bmp.Width / imgWdt;
                                double sclHgt = bmp.Height / imgHgt;
                                graphics.PageUnit = GraphicsUnit.Pixel;
                                // If the list is still null or empty at this point, the group
                                // rects are gathered again as a fallback.
                                List<rect> rects = this.Svg.Rect ?? this.Svg.Gs.SelectMany(s => s.Rect).ToList();
                                if (rects == null)           rects = this.Svg.Gs.SelectMany(s => s.Rect).ToList();
                                else if (rects.Count <= 0) rects = this.Svg.Gs.SelectMany(s => s.Rect).ToList();
                                foreach (rect r in rects)
                                {
                                    // Rects with zero or negative size are skipped, not drawn.
                                    if (r.Width <= 0) continue;
                                    if (r.Height <= 0) continue;
                                    double wd = r.Width * sclWdt;      //Convert width from image to web
                                    double ht = r.Height * sclHgt;      //Convert height from image to web
                                    // With the 0.96 scale, a rect at (50,25) sized 100×50 is drawn
                                    // at (48,24) with size 96×48.
                                    double x = r.X * sclWdt;      //Convert x from image to web
                                    double y = r.Y * sclHgt;      //Convert y from image to web
                                    PointF ul = new((float)x, (float)y);    //Upper left corner on web-like screen
                                    SizeF sz = new((float)wd, (float)ht);    //Get size with scaled dimensions
                                    RectangleF rct = new RectangleF(ul, sz);
                                    Color clr = System.Drawing.Color.Black;
                                    // An empty FillHex, from a missing or unparsable fill, keeps
                                    // the default black.
                                    if (!string.IsNullOrEmpty(r.FillHex)) clr = ColorTranslator.FromHtml(r.FillHex);
                                    using (Brush brsh = new SolidBrush(clr))
                                    {
                                        graphics.FillRectangle(brsh, rct);
                                    }
                                }
                                ImageConverter converter = new ();
                                return (byte[])converter.ConvertTo(bmp, typeof(byte[])); 
                            }
                        }
                    }
                }
                catch (Exception) {}
                return Array.Empty<byte>();
            }
        }
    }

    /// <summary>
    /// Maps an SVG text element. The element's inner text goes into TextVal, and the rest are
    /// attributes.
    /// </summary>
    [XmlRoot(ElementName = "text")]
    public class Text {
        [XmlAttribute(AttributeName = "x")]
        public double X { get; set; }
        [XmlAttribute(AttributeName = "y")]
        public double Y { get; set; }
        [XmlAttribute(AttributeName = "transform")]
        public string Transform { get; set; }
        [XmlAttribute(AttributeName = "text-anchor")]
        public string TextAnchor { get; set; }
        [XmlAttribute(AttributeName = "font-family")]
        public string FontFamily { get; set; }
        [XmlAttribute(AttributeName = "font-size")]
        public double FontSize { get; set; }
        [XmlText()]
        public string TextVal { get; set; }
    }


    /// <summary>
    /// Maps an SVG g element. Its Fill serves as the default colour for child rects without one
    /// when ImageBytes flattens groups.
    /// </summary>
    [XmlRoot(ElementName = "g")]
    public class G {
        [XmlElement(ElementName = "text")]
        public List<Text> Text { get; set; }
        [XmlElement(ElementName = "rect")]
        public List<rect> Rect { get; set; } = new List<rect>();
        [XmlAttribute(AttributeName = "text-rendering")]
        public string TextRendering { get; set; }
        [XmlAttribute(AttributeName = "fill")]
        public string Fill { get; set; }
        /// <summary>
        /// Same conversion as rect.FillHex: the helper's result, or an empty string if it throws.
        /// </summary>
        public string FillHex 
        {
             get {
                try 
                {
                    return this.colorHelp.RgbaString2HexColor(this.Fill);
                }
                catch (Exception){}
                return string.Empty;
                }
        }
        ColorHelp colorHelp = new ColorHelp();
    }

    // Above classes for svg

    [XmlRoot(ElementName = "EzImages")]
    public class EzImages {
        /// <summary>
        /// A wrapper that lists EzImage elements directly under an EzImages root. The list starts
        /// empty.
        /// </summary>
        [XmlElement(ElementName = "EzImage")]
        public List<EzImage> EzImage { get; set; } = new List<EzImage>();
    }
    
    // Above classes for ezimages

    [XmlRoot(ElementName = "RunLayerPartIds")]
    public class RunLayerPartIds {
        /// <summary>
        /// Integer part ids, one per Pid element, belonging to a run layer.
        /// </summary>
        [XmlElement(ElementName = "Pid")]
        public List<int> Pid { get; set; } = new List<int>();
    }

    /// <summary>
    /// One layer of a cut run. It names its parent run and its own id and index, gives stock and
    /// waste lengths, and lists the ids of the parts in the layer.
    /// </summary>
    [XmlRoot(ElementName = "CutRunLayer")]
    public class CutRunLayer {
        [XmlElement(ElementName = "ParentRunId")]
        public int ParentRunId { get; set; }
        [XmlElement(ElementName = "RunLayerId")]
        public int RunLayerId { get; set; }
        [XmlElement(ElementName = "RunLayerIndex")]
        public int RunLayerIndex { get; set; }
        [XmlElement(ElementName = "StockLength")]
        public double StockLength { get; set; }
        [XmlElement(ElementName = "WasteLength")]
        public double WasteLength { get; set; }
        [XmlElement(ElementName = "RunLayerPartIds")]
        public RunLayerPartIds RunLayerPartIds { get; set; }
    }

    [XmlRoot(ElementName = "RunLayers")]
    public class RunLayers {
        [XmlElement(ElementName = "CutRunLayer")]
        public List<CutRunLayer> CutRunLayer { get; set; } = new List<CutRunLayer>();
    }

    /// <summary>
    /// One cut run, made of a run id, a run number and its layers. RunLayers is created up front,
    /// so a run without that element still has an empty layer list.
    /// </summary>
    [XmlRoot(ElementName = "CutRun")]
    public class CutRun {
        [XmlElement(ElementName = "RunId")]
        public int RunId { get; set; }
        [XmlElement(ElementName = "RunNumber")]
        public int RunNumber { get; set; }
        [XmlElement(ElementName = "RunLayers")]
        public RunLayers RunLayers { get; set; } = new RunLayers();
    }

    // Above classes for CutRuns

    [XmlRoot(ElementName = "CutRuns")]
    public class CutRuns 
    {
        /// <summary>
        /// Plan-wide cutting settings, each read from its own child element. The runs repeat as
        /// CutRun elements directly under CutRuns.
        /// </summary>
        [XmlElement(ElementName = "DoTrailCut")]
        public bool DoTrailCut { get; set; }
        [XmlElement(ElementName = "TrailCutLen")]
        public double TrailCutLen { get; set; }
        [XmlElement(ElementName = "BladeKerf")]
        public double BladeKerf { get; set; }
        [XmlElement(ElementName = "HeightClearance")]
        public double HeightClearance { get; set; }
        [XmlElement(ElementName = "MinWaste")]
        public double MinWaste { get; set; }
        [XmlElement(ElementName = "MaxAngleDeg")]
        public double MaxAngleDeg { get; set; }
        [XmlElement(ElementName = "CutRun")]
        public List<CutRun> CutRun { get; set; } = new List<CutRun>();
    }

    // Above classes for ezx

    public class BellaTroCloud 
    {
        /// <summary>
        /// Cloud-side ids linking a part to its job, package, structure and part. Each one defaults
        /// to 0 when it is not set.
        /// </summary>
        public int JobId {get; set;}
        public int PackageId {get; set;}
        public int StructureId {get; set;}
        public int PartId {get; set;}
    }

    public class ProcessStatus 
    {
        /// <summary>
        /// Null means the step has no recorded time.
        /// </summary>
        public DateTime? CutDt {get; set;}
        public DateTime? AssembledDt {get; set;}
    }

    public class Handlers {
        /// <summary>
        /// Result of an import. Success and response text sit beside the parsed parameters, jobs
        /// and cut runs, and the job list and cut-run list both start empty, not null.
        /// </summary>
        public class ImportResult 
        {
            public bool ImportSuccess {get; internal set;}
            public string ImportResponse {get; internal set;}
            public EzxParameters EzxParameters {get; internal set;}
            public List<EzxJob> EzxJobs {get; internal set;} = new List<EzxJob>();
            /// <summary>
            /// Built with an explicit empty run list, so callers can add runs without a null check.
            /// </summary>
            public CutRuns CutRuns {get; internal set;} = new CutRuns { CutRun = new List<CutRun>() };
        }
        /// <summary>
        /// Result of an export. The serialized data is returned as bytes in EzxData, next to a
        /// success flag and a status text.
        /// </summary>
        public class ExportResult 
        {
            public bool Success {get; internal set;}
            public string ResultStatus {get; internal set;}
            public byte[] EzxData {get; internal set;}
        }
    }
}
#pragma warning restore 1591

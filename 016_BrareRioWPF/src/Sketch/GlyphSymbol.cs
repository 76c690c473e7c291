/*
 * Keeps one lazily created registry of named glyph symbols and hands out placed, rotated or
 * mirrored copies of them. Each symbol is held as a SketchGlyph, which builds a WPF Glyphs element
 * once from a font file, text and size. When it is built, it reads the element's non-public
 * VisualContentBounds through reflection and takes the baseline origin from its glyph run. Anchor
 * points are derived from these values, with y measured from the baseline. The constructor
 * registers a fixed list from seguisym.ttf in the system fonts folder, and callers can add symbols
 * through the public Register overloads. Get and GetFrame then look a symbol up by name and return
 * null when the name is unknown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using BrareRio.WPF.Math.Geo;


namespace BrareRio.WPF.Sketch
{
    /// <summary>
    /// Brings specific glyph symbols for label
    /// graphics. Also allows for mirroring of symbols.
    /// </summary>
    public class GlyphSymbol
    {
        //singleton pattern
        private static GlyphSymbol _instance;
        /// <summary>
        /// The first read runs the constructor and so all the built-in registrations. Later reads
        /// return the same object, so a name registered by any caller can be seen by every other
        /// caller.
        /// </summary>
        public static GlyphSymbol Instance
        {
            get
            {
                if (GlyphSymbol._instance == null)
                {
                    GlyphSymbol._instance = new GlyphSymbol();
                }
                return GlyphSymbol._instance;
            }
        }


        /// <summary>
        /// font dependency
        /// </summary>
        private Uri _seguiFontUri;

        /// <summary>
        /// local database of UI Glyph symbols
        /// </summary>
        private readonly Dictionary<string, SketchGlyph> _glyphSymbolDictionary = new Dictionary<string, SketchGlyph>(50);

        //ctr
        private GlyphSymbol()
        {
            //to check: simply call Glyphs.UnicodeString, see if the result actually becomes initialized
            //          otherwise the symbol can not be properly registered
            _seguiFontUri = new Uri(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "seguisym.ttf"));
            // Each registration runs only while every earlier one returned true. One exception
            // caught in Register therefore leaves all later names in this list unregistered, and
            // IsRegistered reports false for them.
            bool bsuccess = true;
            if (bsuccess)
                bsuccess = Register("ArrowheadUp", "\x2303", 12.0, AnchorPointId.TopCenter);
            if (bsuccess)
                bsuccess = Register("ArrowheadDown", "\x2304", 12.0, AnchorPointId.BottomCenter);
            if (bsuccess)
                bsuccess = Register("ArrowheadLeft", "\x25C4", 14.0, AnchorPointId.LeftCenter);
            if (bsuccess)
                bsuccess = Register("ArrowheadRight", "\x25BA", 14.0, AnchorPointId.RightCenter);
            if (bsuccess)
                bsuccess = Register("Diameter", "\x2300", 12.0, AnchorPointId.Center);
            if (bsuccess)
                bsuccess = Register("ScalePitch", "\x2503", 12.0, AnchorPointId.Center);
            if (bsuccess)
                bsuccess = Register("ScalePitchSmall", "│", 8.0, AnchorPointId.Center);
            if (bsuccess)
                bsuccess = Register("ScalePitchY", "━", 12.0, AnchorPointId.Center);
            if (bsuccess)
                bsuccess = Register("ScalePitchYSmall", "─", 8.0, AnchorPointId.Center);
            if (bsuccess)
                bsuccess = Register("Triangle", "▲", 8.0, AnchorPointId.Center);
            if (bsuccess)
                bsuccess = Register("Diamond", "◆", 8.0, AnchorPointId.Center);
            if (bsuccess)
                bsuccess = Register("DiamondWhite", "◇", 8.0, AnchorPointId.Center);
        }

        /// <summary>
        /// Returns false for a name that is already present, without replacing it. It also turns
        /// any exception from building the SketchGlyph into false. The glyph keeps the LeftBottom
        /// default anchor and the 0.5 center ratios.
        /// </summary>
        private bool Register(string name, string glyphcode, double size)
        {
            try
            {
                if (_glyphSymbolDictionary.ContainsKey(name))
                    return false;
                _glyphSymbolDictionary.Add(name, new SketchGlyph(glyphcode, _seguiFontUri, size));
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds the symbol from the shared font URI. An existing name is kept and false is
        /// returned, so the built-in list cannot register the same name twice.
        /// </summary>
        private bool Register(string name, string glyphcode, double size, AnchorPointId defaultAnchor, double baseAngle = 0.0)
        {
            try
            {
                if (_glyphSymbolDictionary.ContainsKey(name))
                    return false;
                _glyphSymbolDictionary.Add(name, new SketchGlyph(glyphcode, _seguiFontUri, size, defaultAnchor, 0.0));
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks the font up by file name in the system fonts folder and forces a .ttf extension:
        /// "sym" and "sym.otf" both become "&lt;Fonts&gt;\sym.ttf". It returns false for an
        /// existing name or a missing file before building anything.
        /// </summary>
        public bool Register(string name, string fontname, string glyphcode, double size, AnchorPointId defaultAnchor, double baseAngle, double centerDivisionRatioX, double centerDivisionRatioY)
        {
            if (_glyphSymbolDictionary.ContainsKey(name))
                return false;
            var fontpath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fontname);
            fontpath = System.IO.Path.ChangeExtension(fontpath, ".ttf");
            if (!File.Exists(fontpath))
                return false;
            var fontUri = new Uri(fontpath);

            try
            {
                _glyphSymbolDictionary.Add(name, new SketchGlyph(glyphcode, fontUri, size, defaultAnchor, baseAngle, centerDivisionRatioX, centerDivisionRatioY));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Unlike the other overloads, this one replaces an existing entry. The old entry is
        /// removed before the new glyph is built, so if building throws, the name ends up
        /// unregistered and false is returned.
        /// </summary>
        public bool Register(string name, Uri fontUri, string glyphcode, double size, AnchorPointId defaultAnchor, double baseAngle, double centerDivisionRatioX, double centerDivisionRatioY)
        {
            if (_glyphSymbolDictionary.ContainsKey(name))
                _glyphSymbolDictionary.Remove(name);

            try
            {
                _glyphSymbolDictionary.Add(name, new SketchGlyph(glyphcode, fontUri, size, defaultAnchor, baseAngle, centerDivisionRatioX, centerDivisionRatioY));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public bool IsRegistered(string name)
        {
            return _glyphSymbolDictionary.ContainsKey(name);
        }
        /// <summary>
        /// Each call returns a newly built Glyphs element from At, or null when the name is
        /// unknown.
        /// </summary>
        public System.Windows.Documents.Glyphs Get(string name, double x, double y, AnchorPointId anchorPointId, double angle = 0.0, GlyphSymbolMirror mirror = GlyphSymbolMirror.No)
        {
            System.Windows.Documents.Glyphs result = null;
            if (_glyphSymbolDictionary.TryGetValue(name, out var glyph))
            {
                result = glyph.At(x, y, anchorPointId, angle, mirror);
            }
            return result;
        }
        /// <summary>
        /// The corners come from arranging a placed copy of the glyph, so position, rotation and
        /// mirroring are taken into account. Returns null when the name is unknown.
        /// </summary>
        public Polygon2D GetFrame(string name, double x, double y, AnchorPointId anchorPointId, double angle = 0.0, GlyphSymbolMirror mirror = GlyphSymbolMirror.No)
        {
            if (_glyphSymbolDictionary.TryGetValue(name, out var glyph))
            {
                return glyph.FrameAt(x, y, anchorPointId, angle, mirror);
            }
            return null;
        }

        //helper - because Glyphs.ContentBounds uses the actual visual treatment -
        //         as in if the glyph is mirrored, the results would be screwed
        //this workaround gets the inherent VisualContentBounds property to
        //obtain the boundingbox of the actual symbol shape.
        //alternative: 
        //https://stackoverflow.com/questions/2220935/get-the-internal-properties-of-a-wpf-control
        private static object GetPrivatePropertyValue(object obj, string propName)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));

            // Searches both public and non-public instance properties of the runtime type. If the
            // property is missing, the ArgumentOutOfRangeException makes the SketchGlyph
            // constructor throw, and the Register overloads turn that into false.
            Type t = obj.GetType();
            PropertyInfo pi = t.GetProperty(propName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (pi == null)
            {
                throw new ArgumentOutOfRangeException(nameof(propName),
                    string.Format("Field {0} was not found in Type {1}", propName, obj.GetType().FullName));
            }
            return pi.GetValue(obj, null);


        }

        /// <summary>
        /// allows for mirroring
        /// </summary>
        public class SketchGlyph
        {
            /// <summary>
            /// Bounds of the shape in the template element's own coordinates, captured once in the
            /// constructor. Every anchor, box and frame uses them.
            /// </summary>
            Rect _visualContentBounds;
            /// <summary>
            /// Baseline origin of the template's glyph run. Its Y is subtracted from every y value,
            /// so vertical anchors are relative to the baseline.
            /// </summary>
            Point _baselineOrigin;
            /// <summary>
            /// Template element. At copies its font, size, fill and text into each new element
            /// instead of handing this one out.
            /// </summary>
            System.Windows.Documents.Glyphs _glyph;
            double _baseAngle;
            /// <summary>
            /// Fractions of the bounds width and height used for center anchors. For example, 0.25
            /// puts the X of the center anchors a quarter of the width from the left edge.
            /// </summary>
            double _centerDivisionRatioX = 0.5;
            double _centerDivisionRatioY = 0.5;
            /// <summary>
            /// Anchor that At uses when a caller passes AnchorPointId.None.
            /// </summary>
            AnchorPointId _defaultAnchor = AnchorPointId.LeftBottom;

            public SketchGlyph(string glyph, Uri fontUri, double fontsize)
            {
                _glyph = new System.Windows.Documents.Glyphs();
                _glyph.FontUri = fontUri;
                _glyph.FontRenderingEmSize = fontsize;
                _glyph.Fill = System.Windows.Media.Brushes.Black;
                _glyph.UnicodeString = glyph;
                // Runs layout on the element before its bounds are read. FrameAt does the same for
                // its copy.
                _glyph.Arrange(new System.Windows.Rect());

                // Unboxes the property value to a Rect. A missing property throws here.
                _visualContentBounds = (Rect)GlyphSymbol.GetPrivatePropertyValue(_glyph, "VisualContentBounds");

                // The glyph run supplies the baseline origin, which the bounds alone do not give.
                var glyphRun = _glyph.ToGlyphRun();
                _baselineOrigin = glyphRun.BaselineOrigin;
            }
            public SketchGlyph(string glyph, Uri fontUri, double fontsize, AnchorPointId defaultAnchor, double baseAngle) : this(glyph, fontUri, fontsize)
            {
                // None is mapped to LeftBottom, so AnchorPoint is never asked for None through the
                // default anchor.
                _defaultAnchor = (defaultAnchor == AnchorPointId.None) ? AnchorPointId.LeftBottom : defaultAnchor;
                _baseAngle = baseAngle;
            }
            public SketchGlyph(string glyph, Uri fontUri, double fontsize, AnchorPointId defaultAnchor, double baseAngle, double centerDivisionRatioX, double centerDivisionRatioY) : this(glyph, fontUri, fontsize)
            {
                _defaultAnchor = (defaultAnchor == AnchorPointId.None) ? AnchorPointId.LeftBottom : defaultAnchor;
                _baseAngle = baseAngle;
                _centerDivisionRatioX = centerDivisionRatioX;
                _centerDivisionRatioY = centerDivisionRatioY;
            }

            /// <summary>
            /// creates a copy of this Glyph w/x,y and anchorpoint
            /// note: anchor-point coordinates are relative to the UI Glyphs basepoint (1,0;0,0) in TopLeft
            //        while the model dwg requires WCS base point at centerleft
            /// note: Glyphs class has a position font size-dependent emergence to the left, and has to accommodate
            ///       for that, in all cases
            /// </summary>
            public System.Windows.Documents.Glyphs At(double x, double y, AnchorPointId anchorPointId, double angle = 0.0, GlyphSymbolMirror mirror = GlyphSymbolMirror.No)
            {
                // A new element is built on every call, so each result can be placed under its own
                // parent.
                var result = new System.Windows.Documents.Glyphs();
                result.FontUri = _glyph.FontUri;
                result.FontRenderingEmSize = _glyph.FontRenderingEmSize;
                result.Fill = _glyph.Fill;
                result.UnicodeString = _glyph.UnicodeString;

                // A None anchor falls back to the glyph's default anchor.
                System.Windows.Point ap = (anchorPointId == AnchorPointId.None)
                                       ? AnchorPoint(_defaultAnchor)
                                       : (AnchorPoint(anchorPointId));
                // Moves the element's origin back by the anchor offset. With x=100, y=50 and
                // anchor (3, -8), OriginX is 97 and OriginY is 58.
                result.OriginX = x - ap.X;
                result.OriginY = y - ap.Y;

                // Angles within 1e-3 degrees count as zero. When there is neither rotation nor
                // mirroring, RenderTransform is not set at all.
                bool isTransform = (System.Math.Abs(angle) > 1e-3);
                if ((isTransform) || (mirror != GlyphSymbolMirror.No))
                {
                    var transform = new System.Windows.Media.TransformGroup();
                    if (isTransform)
                    {
                        // The angle is in degrees, and the rotation center is (x, y), the
                        // requested anchor position rather than the element origin.
                        var transformr = new System.Windows.Media.RotateTransform(angle, x, y);
                        transform.Children.Add(transformr);
                    }
                    // A TransformGroup applies its children in order, so mirroring comes after
                    // rotation. The mirror axes are therefore the horizontal and vertical lines
                    // through (x, y), not the rotated glyph's own axes.
                    if (mirror != GlyphSymbolMirror.No)
                    {
                        //mirroring around its the base point
                        transform.Children.Add(new System.Windows.Media.TranslateTransform(-x, -y));

                        // AtX negates y, flipping the glyph across the horizontal line through (x,
                        // y). With both flags set, the two flips together reflect the glyph
                        // through the point (x, y).
                        if (mirror.HasFlag(GlyphSymbolMirror.AtX))
                            transform.Children.Add(new System.Windows.Media.MatrixTransform(1, 0, 0, -1, 0, 0));

                        // AtY negates x, flipping the glyph across the vertical line through (x,
                        // y).
                        if (mirror.HasFlag(GlyphSymbolMirror.AtY))
                            transform.Children.Add(new System.Windows.Media.MatrixTransform(-1, 0, 0, 1, 0, 0));

                        // Moves the glyph back so the mirror center stays at (x, y).
                        transform.Children.Add(new System.Windows.Media.TranslateTransform(x, y));
                    }
                    result.RenderTransform = transform;
                }

                return result;
            }
            
            //resolves an anchor point within an UI Glyph character; anchor points are aligned to WCS frame of
            //DWG/DXF, with z along running normal to the view
            public System.Windows.Point AnchorPoint(AnchorPointId anchorPointId)
            {
                // X and Y are chosen by two separate switches. An id that neither switch matches,
                // such as None, yields (0, 0).
                System.Windows.Point result = new Point();

                switch (anchorPointId)
                {
                    case AnchorPointId.TopCenter:
                    case AnchorPointId.BottomCenter:
                    case AnchorPointId.Center:
                    case AnchorPointId.BaseCenter:
                        // With bounds X=2, width 10 and ratio 0.5, X is 7.
                        result.X = _visualContentBounds.Location.X + _centerDivisionRatioX * _visualContentBounds.Size.Width;
                        break;
                    case AnchorPointId.LeftBottom:
                    case AnchorPointId.LeftCenter:
                    case AnchorPointId.LeftTop:
                    case AnchorPointId.LeftBase:
                        result.X = _visualContentBounds.Location.X;
                        break;
                    case AnchorPointId.RightTop:
                    case AnchorPointId.RightCenter:
                    case AnchorPointId.RightBottom:
                    case AnchorPointId.RightBase:
                        result.X = _visualContentBounds.Location.X + _visualContentBounds.Size.Width;
                        break;
                }
                switch (anchorPointId)
                {
                    case AnchorPointId.LeftCenter:
                    case AnchorPointId.RightCenter:
                    case AnchorPointId.Center:
                        // With Top=4, baseline Y=12, height 8 and ratio 0.5, Y is 4-12+4 = -4.
                        // Because WPF y grows downward, that is 4 units above the baseline.
                        result.Y = _visualContentBounds.Top - _baselineOrigin.Y + _centerDivisionRatioY * _visualContentBounds.Size.Height;
                        break;
                    case AnchorPointId.LeftBottom:
                    case AnchorPointId.RightBottom:
                    case AnchorPointId.BottomCenter:
                    case AnchorPointId.LeftBase:
                    case AnchorPointId.BaseCenter:
                    case AnchorPointId.RightBase:
                        // The Base ids get the same value as the Bottom ids: the bottom of the
                        // bounds, not the baseline itself.
                        result.Y = _visualContentBounds.Bottom - _baselineOrigin.Y;
                        break;
                    case AnchorPointId.LeftTop:
                    case AnchorPointId.TopCenter:
                    case AnchorPointId.RightTop:
                        // Top edge relative to the baseline. It is negative whenever the shape
                        // rises above the baseline.
                        result.Y = _visualContentBounds.Top - _baselineOrigin.Y;
                        break;
                } 

                return result;
            }
            /// <summary>
            /// obtains the bounding box in WCS
            /// </summary>
            /// <returns></returns>
            public BoundingBox2D BoundingBox()
            {
                // Uses the same x range and baseline-relative y values as the anchors. It ignores
                // any position, rotation or mirroring.
                return new BoundingBox2D(_visualContentBounds.Location.X,
                                         _visualContentBounds.Bottom - _baselineOrigin.Y,
                                         _visualContentBounds.Location.X + _visualContentBounds.Size.Width,
                                         _visualContentBounds.Top - _baselineOrigin.Y);
            }
            /// <summary>
            /// Returns the untransformed corners in this order: bottom-left, bottom-right,
            /// top-right, top-left. The values match BoundingBox.
            /// </summary>
            public Polygon2D Frame()
            {
                var result = new Polygon2D(4);
                result.Add(new Point2D(_visualContentBounds.Location.X,
                                         _visualContentBounds.Bottom - _baselineOrigin.Y));
                result.Add(new Point2D(_visualContentBounds.Location.X + _visualContentBounds.Size.Width,
                                         _visualContentBounds.Bottom - _baselineOrigin.Y));
                result.Add(new Point2D(_visualContentBounds.Location.X + _visualContentBounds.Size.Width,
                                         _visualContentBounds.Top - _baselineOrigin.Y));
                result.Add(new Point2D(_visualContentBounds.Location.X,
                                         _visualContentBounds.Top - _baselineOrigin.Y));
                return result;
            }
            public Polygon2D FrameAt(double x, double y, AnchorPointId anchorPointId, double angle = 0.0, GlyphSymbolMirror mirror = GlyphSymbolMirror.No)
            {
                // Builds a placed copy through At, runs layout on it and reads the same non-public
                // bounds from it. The corner order matches Frame, but the coordinates are the
                // copy's own, with no baseline subtracted.
                var g = this.At(x, y, anchorPointId, angle, mirror);
                g.Arrange(new System.Windows.Rect());
                var vcb = (Rect)GlyphSymbol.GetPrivatePropertyValue(g, "VisualContentBounds");
                var result = new Polygon2D(4);
                result.Add(new Point2D(vcb.Left, vcb.Bottom));
                result.Add(new Point2D(vcb.Right, vcb.Bottom));
                result.Add(new Point2D(vcb.Right, vcb.Top));
                result.Add(new Point2D(vcb.Left, vcb.Top));
                return result;
            }
        }
    }
}

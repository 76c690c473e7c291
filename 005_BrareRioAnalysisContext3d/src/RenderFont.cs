/*
 * Loads a text-based glyph mesh file and turns each character's block of vertex and face lines
 * into a RenderShape stored under that character. The file comes either from an embedded assembly
 * resource chosen by enum or from a path on disk. Both constructors first set the two text
 * directions and read the whole text. They then call parseFont, which builds one shape per block,
 * and finish, which scales and rotates every stored shape together. A missing or empty source
 * leaves the font with no shapes, so GetShape then returns null for every character.
 */
using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrareRio.Analysis.Context3d
{
    public class RenderFont
    {
        /// <summary>
        /// Prepended to the mapped file name to form the manifest resource name that is looked up
        /// in the assembly.
        /// </summary>
        private static readonly string _resourcePathPrefix = "BrareRio.Analysis.Context3d.Resources.Fonts.";
        /// <summary>
        /// Static, so it is built by the first enum-based construction and then shared by every
        /// later instance.
        /// </summary>
        private static Dictionary<BuildInFonts, string> _enumAssemblyPathMap;

        /// <summary>
        /// One shape per character code; setShape keeps the first shape parsed for a code.
        /// </summary>
        private Dictionary<char, RenderShape> _charShapeMap = new Dictionary<char, RenderShape>();
        /// <summary>
        /// Defaults stay in place when a given direction is null or shorter than 1e-6; both
        /// directions feed the rotation and the height measurement in finish.
        /// </summary>
        private XYZ _rightDirection = XYZ.BasisX;
        private XYZ _upDirection = XYZ.BasisY;

        /// <summary>
        /// If no resource has the built name, the stream is null and the font stays empty without
        /// throwing.
        /// </summary>
        public RenderFont( BuildInFonts font, XYZ rightDirection = null, XYZ upDirection = null )
        {
            if ( rightDirection != null && rightDirection.GetLength() > 0.000001 )
            {
                _rightDirection = rightDirection.Normalize();
            }

            if ( upDirection != null && upDirection.GetLength() > 0.000001 )
            {
                _upDirection = upDirection.Normalize();
            }

            if ( _enumAssemblyPathMap == null ) buildEnumMap();

            string data = "";

            // The resource name is the prefix plus the file name, e.g.
            // "BrareRio.Analysis.Context3d.Resources.Fonts.Arial.sofrvtfont". A font with no map
            // entry makes the indexer throw KeyNotFoundException.
            Stream stream = GetType().Assembly.GetManifestResourceStream(_resourcePathPrefix + _enumAssemblyPathMap[font]);
            if ( stream == null ) return;

            try
            {
                using ( StreamReader sr = new StreamReader(stream) )
                {
                    data = sr.ReadToEnd();
                }
            }
            finally
            {
                stream.Close();
            }
            if ( string.IsNullOrEmpty(data) ) return;

            parseFont(data);
            finish();
        }

        /// <summary>
        /// Reads from disk instead of the assembly; a path that does not exist leaves the font
        /// empty. Null directions still fall back to the X and Y defaults.
        /// </summary>
        public RenderFont( string path, XYZ rightDirection, XYZ upDirection )
        {
            if ( rightDirection != null && rightDirection.GetLength() > 0.000001 )
            {
                _rightDirection = rightDirection.Normalize();
            }

            if ( upDirection != null && upDirection.GetLength() > 0.000001 )
            {
                _upDirection = upDirection.Normalize();
            }

            if ( !File.Exists(path) ) return;

            string data = File.ReadAllText(path);
            if ( string.IsNullOrEmpty(data) ) return;

            parseFont(data);
            finish();
        }

        private void buildEnumMap()
        {
            _enumAssemblyPathMap = new Dictionary<BuildInFonts, string>();
            _enumAssemblyPathMap.Add(BuildInFonts.Arial, "Arial.sofrvtfont");
            _enumAssemblyPathMap.Add(BuildInFonts.ComicSansMs, "Comic_sans_ms.sofrvtfont");
        }

        public RenderShape GetShape( char c )
        {
            // Characters the font never defined give null, so callers must check the result before
            // drawing.
            if ( _charShapeMap.ContainsKey(c) ) return _charShapeMap[c];

            return null;
        }

        private void setShape( char c, RenderShape shape )
        {
            // A later block with an already stored code is dropped without notice.
            if ( !_charShapeMap.ContainsKey(c) ) _charShapeMap.Add(c, shape);
        }

        private void finish()
        {
            // Nothing to transform when parsing produced no shapes.
            if ( _charShapeMap == null || !_charShapeMap.Any() ) return;

            Transform rotTransform = Transform.Identity;

            // Right crossed with up gives the third axis; with the default X and Y this is Z, the
            // basis is the identity, and only scaling can remain.
            XYZ viewDir = _rightDirection.CrossProduct(_upDirection).Normalize();

            if ( viewDir.GetLength() > 0.000001 )
            {
                Transform basis = Transform.Identity;
                basis.BasisX = _rightDirection;
                basis.BasisY = _upDirection;
                basis.BasisZ = viewDir;

                // The inverse maps the right, up and view directions back onto X, Y and Z.
                rotTransform = basis.Inverse;
            }

            Transform scaleTransform = Transform.Identity;

            // The letter 'A' is the height reference: its box extent is projected onto the up
            // direction. An 'A' 0.7 units tall gives a factor of 1/0.7, about 1.43, so every glyph
            // is scaled until 'A' is one unit high. With no 'A', or a flat one, no scaling is
            // applied.
            if ( _charShapeMap.ContainsKey('A') )
            {
                RenderShape a = _charShapeMap['A'];
                XYZ extend = a.BoundingBox.MaximumPoint - a.BoundingBox.MinimumPoint;

                double aHeight = _upDirection.DotProduct(extend);
                if ( aHeight > 0.000001 )
                {
                    scaleTransform = Transform.Identity.ScaleBasis(1.0 / aHeight);
                }
            }

            // The product applies the scale first and the rotation second to each point; when both
            // are the identity, the shapes are left untouched.
            Transform resultTransform = rotTransform * scaleTransform;
            if ( resultTransform.IsIdentity == false )
            {
                foreach ( RenderShape shape in _charShapeMap.Values ) shape.Transform(resultTransform);
            }
        }

        private void parseFont( string melvoZaFontString )
        {
            string[] lines = melvoZaFontString.Split('\n');
            if ( lines == null || !lines.Any() ) return;

            System.Globalization.NumberFormatInfo decimalSeperatorPoint = new System.Globalization.NumberFormatInfo();
            decimalSeperatorPoint.NumberDecimalSeparator = ".";
            decimalSeperatorPoint.NegativeSign = "-";

            // Code 0 is used for any geometry that comes before the first '#' line.
            char currentChar = (char)0;
            List<XYZ> vertices = new List<XYZ>();
            List<XYZ> normals = new List<XYZ>();
            List<(int, int, int)> indices = new List<(int, int, int)>();

            foreach ( string line in lines )
            {
                string trimmedLine = line.Trim();
                string[] lineSplit = trimmedLine.Split(' ');
                if ( lineSplit == null || !lineSplit.Any() ) continue;

                List<string> lineParts = new List<string>();
                foreach ( string linePart in lineSplit )
                {
                    string trimmedLinePart = linePart.Trim();
                    if ( string.IsNullOrEmpty(trimmedLinePart) ) continue;
                    lineParts.Add(trimmedLinePart);
                }
                if ( !lineParts.Any() ) continue;

                // A '#' line closes the previous glyph and starts the next; its last token is the
                // character code, so "# 65" gives 'A'. The first '#' flushes empty lists,
                // createShape returns null and nothing is stored. If the token is not an integer,
                // the previous code stays current, and setShape keeps only the first shape for a
                // code.
                if ( lineParts.First() == "#" )
                {
                    RenderShape finishedShape = createShape(vertices, normals, indices);
                    if ( finishedShape != null && finishedShape.IsValid ) setShape(currentChar, finishedShape);

                    vertices.Clear();
                    normals.Clear();
                    indices.Clear();

                    string cS = lineParts.Last();

                    int auto;
                    if ( int.TryParse(cS, out auto) ) currentChar = (char)auto;
                }
                else if ( lineParts.First().ToLower() == "v" && lineParts.Count == 4 )
                {
                    // Parsing uses a fixed "." separator with NumberStyles.Any, so a line such as
                    // "v 0.5 -1 0" reads the same under any culture. A line with a coordinate that
                    // is not a number is skipped.
                    if ( double.TryParse(lineParts[1], System.Globalization.NumberStyles.Any, decimalSeperatorPoint, out double x) &&
                        double.TryParse(lineParts[2], System.Globalization.NumberStyles.Any, decimalSeperatorPoint, out double y) &&
                        double.TryParse(lineParts[3], System.Globalization.NumberStyles.Any, decimalSeperatorPoint, out double z) )
                    {
                        XYZ vertex = new XYZ(x, y, z);
                        vertices.Add(vertex);
                    }
                }
                else if ( lineParts.First().ToLower() == "vn" && lineParts.Count == 4 )
                {
                    // Parsed in the same way as vertices, into the normal list.
                    if ( double.TryParse(lineParts[1], System.Globalization.NumberStyles.Any, decimalSeperatorPoint, out double x) &&
                        double.TryParse(lineParts[2], System.Globalization.NumberStyles.Any, decimalSeperatorPoint, out double y) &&
                        double.TryParse(lineParts[3], System.Globalization.NumberStyles.Any, decimalSeperatorPoint, out double z) )
                    {
                        XYZ vertex = new XYZ(x, y, z);
                        normals.Add(vertex);
                    }
                }
                else if ( lineParts.First().ToLower() == "f" && lineParts.Count >= 4 )
                {
                    // Only the text before the first '/' of each of the first three index tokens
                    // is used. It is converted from 1-based to 0-based, so "f 3/1 4/1 5/1" gives
                    // (2, 3, 4) against the current glyph's vertex list. A face whose index fails
                    // to parse is dropped.
                    string[] firstIndexSplit = lineParts[1].Split('/');
                    string[] secondIndexSplit = lineParts[2].Split('/');
                    string[] thirdIndexSplit = lineParts[3].Split('/');
                    if ( firstIndexSplit == null || !firstIndexSplit.Any() ||
                        secondIndexSplit == null || !secondIndexSplit.Any() ||
                        thirdIndexSplit == null || !thirdIndexSplit.Any() ) continue;

                    string aS = firstIndexSplit.First();
                    string bS = secondIndexSplit.First();
                    string cS = thirdIndexSplit.First();
                    if ( int.TryParse(aS, out int a) && int.TryParse(bS, out int b) && int.TryParse(cS, out int c) )
                    {
                        int normalIndex = -1;
                        // A fifth token on the line switches the face from one stored triple to
                        // the two triples below.
                        if ( lineParts.Count > 4 )
                        {
                            string[] normalIndexSplit = lineParts[4].Split('/');
                            if ( normalIndexSplit != null && normalIndexSplit.Any() )
                            {
                                string n = normalIndexSplit.First();
                                int.TryParse(n, out normalIndex);
                            }
                        }

                        if ( normalIndex == -1 ) indices.Add((a - 1, b - 1, c - 1));
                        else
                        {
                            indices.Add((a - 1, b - 1, normalIndex - 1));
                            indices.Add((b - 1, c - 1, normalIndex - 1));
                        }
                    }
                }
            }

            // The last block has no closing '#' after it, so it is flushed here once the loop
            // ends.
            if ( vertices.Any() && indices.Any() )
            {
                RenderShape finishedShape = createShape(vertices, normals, indices);
                if ( finishedShape != null && finishedShape.IsValid ) setShape(currentChar, finishedShape);
            }
        }

        private static RenderShape createShape( List<XYZ> vertices, List<XYZ> normals, List<(int, int, int)> indices )
        {
            // Null for a block with no vertices or no faces; callers also check IsValid before
            // storing.
            if ( vertices == null || !vertices.Any() || indices == null || !indices.Any() ) return null;

            RenderShape shape = new RenderShape();
            shape.Append(vertices, indices);

            return shape;
        }
    }
}

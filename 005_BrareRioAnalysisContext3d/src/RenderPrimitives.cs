/*
 * Wraps geometry for drawing through Revit's DirectContext3D. RenderPrimitive holds vertex and
 * normal lists and a bounding box. Subclasses set the primitive type and vertex format and supply
 * the index buffer, counts and index size. The vertex buffer, index buffer, format and effect
 * instance are built lazily on the first Draw, reused on later draws, and released by Dispose,
 * after which the next Draw builds them again. Duplicate and Transform return independent copies
 * without these objects, so each copy builds its own when drawn. PointPrimitive draws one point
 * per vertex; LinePrimitive draws index pairs and tessellates curves that are not lines.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;

using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis.Context3d
{
    public abstract class RenderPrimitive
    {
        protected List<XYZ> _vertices = new List<XYZ>();
        protected List<XYZ> _normals = new List<XYZ>();

        /// <summary>
        /// Both flags start set, are cleared when Draw builds the matching objects, and are set
        /// again by Dispose; the effect flag is also set whenever colors change.
        /// </summary>
        private bool _createData = true;
        private bool _createEffectInstance = true;
        private PhongColors _colors;

        protected RenderPrimitive() { }

        /// <summary>
        /// Passed to FlushBuffer as the index count: one per point, two per line segment.
        /// </summary>
        protected abstract int getIndexCount();

        /// <summary>
        /// Sizes the index buffer in createData and sets how many primitives FlushBuffer draws.
        /// </summary>
        protected abstract int getPrimitiveCount();

        /// <summary>
        /// Runs while IBuffer is mapped to getITypeSizeInShortInts() times PCount short ints, and
        /// must write exactly PCount entries.
        /// </summary>
        protected abstract void fillIBuffer();

        protected abstract bool geometryAvailable();

        /// <summary>
        /// Returns a bare instance of the same subclass with only the subclass data copied;
        /// Duplicate fills in the shared fields.
        /// </summary>
        protected abstract RenderPrimitive duplicateSub();

        protected abstract int getITypeSizeInShortInts();

        /// <summary>
        /// False for a primitive built from empty input, because no bounding box was ever set.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return BoundingBox != null && _vertices != null && _vertices.Any() && geometryAvailable();
            }
        }

        public Outline BoundingBox { get; private set; }

        public PhongColors Colors
        {
            get
            {
                return _colors;
            }
            set
            {
                _colors = value;
                // Makes the next Draw rebuild the effect with the new colors.
                _createEffectInstance = true;
            }
        }

        public int VCount
        {
            get
            {
                return _vertices.Count;
            }
        }

        public int ICount 
        {
            get
            {
                return getIndexCount();
            }
        }

        public int PCount
        {
            get
            {
                return getPrimitiveCount();
            }
        }

        protected IndexBuffer IBuffer { get; set; }

        protected PrimitiveType Type { get; set; }

        protected VertexFormatBits VFBits { get; set; }

        private VertexBuffer VBuffer { get; set; }

        private VertexFormat VFormat { get; set; }

        private EffectInstance EInstance { get; set; }

        public void Draw( PhongColors colors = null )
        {
            // A primitive is flushed only in the pass that matches it: transparent colors in the
            // transparent pass, and opaque or null colors in the other pass.
            bool transparent = DrawContext.IsTransparentPass();
            PhongColors actualColors = colors != null ? colors : Colors;
            bool semiTransparent = actualColors != null && actualColors.HasTransparency;

            if ( transparent && semiTransparent || !transparent && !semiTransparent )
            {
                if ( _createData )
                {
                    _createData = false;
                    createData();
                }

                // An explicit colors argument rebuilds the effect on every call and leaves the
                // flag set, so the next call without colors rebuilds it again from the stored
                // Colors.
                if ( colors != null || _createEffectInstance )
                {
                    if ( colors != null )
                    {
                        _createEffectInstance = true;
                        createEffectInstance(colors);
                    }
                    else
                    {
                        _createEffectInstance = false;
                        createEffectInstance(Colors);
                    }
                }

                DrawContext.FlushBuffer(VBuffer, VCount, IBuffer, ICount, VFormat, EInstance, Type, 0, PCount);
            }
        }

        /// <summary>
        /// Deep-copies the vertices, normals, box and colors. The copy starts with both creation
        /// flags set, so its first Draw builds its own buffers.
        /// </summary>
        public RenderPrimitive Duplicate()
        {
            RenderPrimitive dup = duplicateSub();

            dup.BoundingBox = BoundingBox == null ? null : new Outline(BoundingBox);
            dup.Colors = Colors == null ? null : Colors.Duplicate();
            dup.Type = Type;
            dup.VFBits = VFBits;

            foreach ( XYZ vertex in _vertices ) dup._vertices.Add(new XYZ(vertex.X, vertex.Y, vertex.Z));
            foreach ( XYZ normal in _normals ) dup._normals.Add(new XYZ(normal.X, normal.Y, normal.Z));

            return dup;
        }

        /// <summary>
        /// Returns null for an invalid primitive and leaves this one unchanged. Normals go through
        /// OfVector, so any translation in tx moves vertices but not normals.
        /// </summary>
        public RenderPrimitive Transform( Transform tx )
        {
            RenderPrimitive newPrimitive = null;

            if ( IsValid )
            {
                newPrimitive = Duplicate();

                // The box is recomputed from the transformed vertices.
                List<XYZ> newVertices = new List<XYZ>();
                foreach ( XYZ vertex in _vertices ) newVertices.Add(tx.OfPoint(vertex));
                newPrimitive._vertices = newVertices;
                newPrimitive.setBoundingBox();

                List<XYZ> newNormals = new List<XYZ>();
                foreach ( XYZ vertex in _normals ) newNormals.Add(tx.OfVector(vertex));
                newPrimitive._normals = newNormals;
            }

            return newPrimitive;
        }

        /// <summary>
        /// The vertex buffer holds floats per vertex times VCount, and the index buffer holds short
        /// ints per entry times PCount. For example, a LinePrimitive with 4 segments has 8 vertices
        /// and 4 IndexLine entries. Each buffer is mapped only while it is being filled and is
        /// unmapped before any draw.
        /// </summary>
        private void createData()
        {
            VFormat = new VertexFormat(VFBits);

            int vTypeSize = getVTypeSizeInFloats(VFBits);
            int vBufferSize = vTypeSize * VCount;

            VBuffer = new VertexBuffer(vBufferSize);
            VBuffer.Map(vBufferSize);
            fillVBuffer(); // create vertex buffer
            VBuffer.Unmap();

            int iTypeSize = getITypeSizeInShortInts();
            int iBufferSize = iTypeSize * PCount;

            IBuffer = new IndexBuffer(iBufferSize);
            IBuffer.Map(iBufferSize);
            fillIBuffer(); // create index buffer
            IBuffer.Unmap();
        }

        private void fillVBuffer()
        {
            // PositionNormal needs a normal at every vertex index; every other format writes
            // positions only.
            if ( VFBits == (VertexFormatBits.PositionNormal) )
            {
                using ( VertexStreamPositionNormal stream = VBuffer.GetVertexStreamPositionNormal() )
                {
                    for ( int i = 0; i < _vertices.Count; i++ )
                    {
                        VertexPositionNormal vertex = new VertexPositionNormal(_vertices[i], _normals[i]);
                        stream.AddVertex(vertex);
                    }
                }
            }
            else
            {
                using ( VertexStreamPosition stream = VBuffer.GetVertexStreamPosition() )
                {
                    foreach ( XYZ vertex in _vertices )
                    {
                        VertexPosition paredVertex = new VertexPosition(vertex);
                        stream.AddVertex(paredVertex);
                    }
                }
            }
        }

        private void createEffectInstance( PhongColors colors )
        {
            // The previous effect is disposed before it is replaced.
            if ( EInstance != null ) EInstance.Dispose();
            EInstance = new EffectInstance(VFBits);

            if ( colors != null )
            {
                // Formats with normals get the full Phong set, while others use the diffuse color
                // as a flat color. Null colors leave the new effect at its defaults.
                if ( VFBits == VertexFormatBits.PositionNormal || VFBits == VertexFormatBits.PositionNormalColored )
                {
                    EInstance.SetAmbientColor(colors.Ambient);
                    EInstance.SetDiffuseColor(colors.Diffuse);
                    EInstance.SetSpecularColor(colors.Specular);
                    EInstance.SetEmissiveColor(colors.Emissive);
                    EInstance.SetGlossiness(colors.Glossiness);
                    EInstance.SetTransparency(colors.Transparency);
                }
                else
                {
                    EInstance.SetColor(colors.Diffuse);
                    EInstance.SetTransparency(colors.Transparency);
                }
            }
        }

        /// <summary>
        /// Any bit combination not listed falls back to the plain position size.
        /// </summary>
        private static int getVTypeSizeInFloats( VertexFormatBits vFormatBits )
        {
            int size = VertexPosition.GetSizeInFloats();

            switch ( vFormatBits )
            {
                case VertexFormatBits.Position:
                    size = VertexPosition.GetSizeInFloats();
                    break;
                case VertexFormatBits.PositionColored:
                    size = VertexPositionColored.GetSizeInFloats();
                    break;
                case VertexFormatBits.PositionNormal:
                    size = VertexPositionNormal.GetSizeInFloats();
                    break;
                case VertexFormatBits.PositionNormalColored:
                    size = VertexPositionNormalColored.GetSizeInFloats();
                    break;
            }

            return size;
        }

        /// <summary>
        /// Axis-aligned box around all vertices. With no vertices the box is left as it was, so a
        /// new primitive keeps a null box and stays invalid.
        /// </summary>
        protected void setBoundingBox()
        {
            if ( _vertices == null || !_vertices.Any() ) return;

            double min_x = double.MaxValue;
            double min_y = double.MaxValue;
            double min_z = double.MaxValue;

            double max_x = double.MinValue;
            double max_y = double.MinValue;
            double max_z = double.MinValue;

            foreach ( XYZ vertex in _vertices )
            {
                if ( vertex.X < min_x ) min_x = vertex.X;
                if ( vertex.Y < min_y ) min_y = vertex.Y;
                if ( vertex.Z < min_z ) min_z = vertex.Z;

                if ( vertex.X > max_x ) max_x = vertex.X;
                if ( vertex.Y > max_y ) max_y = vertex.Y;
                if ( vertex.Z > max_z ) max_z = vertex.Z;
            }

            BoundingBox = new Outline(new XYZ(min_x, min_y, min_z), new XYZ(max_x, max_y, max_z));
        }

        /// <summary>
        /// Releases the drawing objects and sets both flags, so the primitive stays usable and its
        /// next Draw recreates everything.
        /// </summary>
        public void Dispose()
        {
            if ( VFormat != null ) 
            { 
                VFormat.Dispose();
                VFormat = null;
            }
            if ( VBuffer != null ) 
            { 
                VBuffer.Dispose(); 
                VBuffer = null;
            }
            if ( IBuffer != null ) 
            { 
                IBuffer.Dispose(); 
                IBuffer = null;
            }
            if ( EInstance != null ) 
            { 
                EInstance.Dispose(); 
                EInstance = null;
            }

            _createData = true;
            _createEffectInstance = true;
        }
    }

    public class PointPrimitive : RenderPrimitive
    {
        /// <summary>
        /// Used only by duplicateSub, which leaves field setup to Duplicate.
        /// </summary>
        private PointPrimitive() { }

        public PointPrimitive( List<XYZ> points ) : base()
        {
            // Empty input leaves the type, format and box unset, so IsValid is false.
            if ( points == null || !points.Any() ) return;

            _vertices.AddRange(points);

            Type = PrimitiveType.PointList;
            VFBits = VertexFormatBits.Position;
            setBoundingBox();
        }

        protected override void fillIBuffer()
        {
            using ( IndexStreamPoint stream = IBuffer.GetIndexStreamPoint() )
            {
                // The i-th index points at the i-th vertex, one point per vertex.
                for ( int i = 0; i < _vertices.Count; i++ )
                {
                    IndexPoint point = new IndexPoint(i);
                    stream.AddPoint(point);
                }
            }
        }

        protected override RenderPrimitive duplicateSub()
        {
            return new PointPrimitive() as RenderPrimitive;
        }

        protected override int getITypeSizeInShortInts()
        {
            return IndexPoint.GetSizeInShortInts();
        }

        protected override bool geometryAvailable()
        {
            return true;
        }

        protected override int getIndexCount()
        {
            return _vertices.Count;
        }

        protected override int getPrimitiveCount()
        {
            return _vertices.Count;
        }
    }

    public class LinePrimitive : RenderPrimitive
    {
        /// <summary>
        /// Each pair holds two 0-based vertex indices that form one segment.
        /// </summary>
        private List<(int, int)> _indices = new List<(int, int)>();

        private LinePrimitive() { }

        public LinePrimitive( List<Curve> curves ) : base()
        {
            if ( curves == null || !curves.Any() ) return;

            List<Line> linesToRendered = new List<Line>();
            foreach ( Curve curve in curves )
            {
                if ( curve is Line )
                {
                    linesToRendered.Add(curve as Line);
                }
                else
                {
                    // A curve that is not a line is split at its tessellation points, and each
                    // consecutive pair becomes a segment; for example, 5 points give 4 segments.
                    IList<XYZ> tesseration = curve.Tessellate();
                    for ( int i = 0; i < tesseration.Count - 1; i++ )
                    {
                        linesToRendered.Add(Line.CreateBound(tesseration[i], tesseration[i + 1]));
                    }
                }
            }

            // Each segment gets its own two vertices, so shared endpoints are stored twice and the
            // pairs are (0,1), (2,3), and so on.
            foreach ( Line line in linesToRendered )
            {
                _vertices.Add(line.GetEndPoint(0));
                _vertices.Add(line.GetEndPoint(1));

                _indices.Add((_vertices.Count - 2, _vertices.Count - 1));
            }

            init();
        }

        public LinePrimitive( List<XYZ> vertices, List<(int, int)> indices ) : base()
        {
            // Vertices and pairs are copied as given; if either list is empty, the primitive stays
            // invalid.
            if ( vertices == null || !vertices.Any() || indices == null || !indices.Any() ) return;

            _vertices.AddRange(vertices);
            _indices.AddRange(indices);

            init();
        }

        private void init()
        {
            Type = PrimitiveType.LineList;
            VFBits = VertexFormatBits.Position;
            setBoundingBox();
        }

        protected override void fillIBuffer()
        {
            using ( IndexStreamLine stream = IBuffer.GetIndexStreamLine() )
            {
                foreach ( (int, int) index in _indices )
                {
                    IndexLine line = new IndexLine(index.Item1, index.Item2);
                    stream.AddLine(line);
                }
            }
        }

        protected override RenderPrimitive duplicateSub()
        {
            LinePrimitive dup = new LinePrimitive() as LinePrimitive;
            // Copies the pair list; the tuples are values, so the two lists are independent.
            dup._indices = new List<(int, int)>(_indices);
            return dup as RenderPrimitive;
        }

        protected override int getITypeSizeInShortInts()
        {
            return IndexLine.GetSizeInShortInts();
        }

        protected override bool geometryAvailable()
        {
            // A line primitive also needs at least one pair to be valid.
            return _indices != null && _indices.Any();
        }

        protected override int getIndexCount()
        {
            // Two index entries per segment.
            return _indices.Count * 2;
        }

        protected override int getPrimitiveCount()
        {
            return _indices.Count;
        }
    }
}

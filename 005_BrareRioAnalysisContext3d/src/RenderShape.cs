/*
 * Collects render primitives of several kinds under one bounding box, and passes drawing,
 * recolouring and disposal on to each of them. The Append overloads wrap points, curves, indexed
 * lines, faces, meshes or indexed triangles in a PointPrimitive, LinePrimitive or
 * TrianglePrimitive. Each applies an optional colour override and grows the box. Another shape can
 * be appended as copies, optionally transformed. Transform rewrites the primitives in place and
 * rebuilds the box from them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using DB = Autodesk.Revit.DB;


namespace BrareRio.Analysis.Context3d
{
    public class RenderShape 
    {
        private List<RenderPrimitive> _primitives = new List<RenderPrimitive>();

        /// <summary>
        /// A shape is valid only after at least one appended primitive has supplied a bounding box.
        /// </summary>
        public bool IsValid => _primitives != null && _primitives.Any() && BoundingBox != null;
        public Outline BoundingBox { get; private set; }

        public int ReferenceCount { get; set; }

        #region append
        /// <summary>
        /// Null or empty input is ignored. Without colours, the primitive's colours are left as
        /// constructed.
        /// </summary>
        public void Append(List<XYZ> points, PhongColors colors=null)
        {
            if (points != null && points.Any())
            {
                var primitive = new PointPrimitive(points);
                if (colors != null) { primitive.Colors = colors; }
                
                _primitives.Add(primitive);
                appendBoundingBox(primitive);
            }
        }

        public void Append(List<Curve> curves, PhongColors colors = null)
        {
            if (curves != null && curves.Any())
            {
                var primitive = new LinePrimitive(curves);
                if (colors != null) { primitive.Colors = colors; }
                
                _primitives.Add(primitive);
                appendBoundingBox(primitive);
            }
        }

        public void Append(List<XYZ> vertices, List<(int, int)> indices, PhongColors colors = null)
        {
            if (vertices != null && vertices.Any() && indices != null && indices.Any())
            {
                var primitive = new LinePrimitive(vertices, indices);
                if (colors != null) { primitive.Colors = colors; }
                
                _primitives.Add(primitive);
                appendBoundingBox(primitive);
            }
        }

        public void Append(List<Face> faces, PhongColors colors = null)
        {
            if (faces != null && faces.Any())
            {
                var primitive = new TrianglePrimitive(faces);
                if (colors != null) { primitive.Colors = colors; }
                
                _primitives.Add(primitive);
                appendBoundingBox(primitive);
            }
        }

        public void Append(List<Mesh> meshes, PhongColors colors = null)
        {
            if (meshes != null && meshes.Any())
            {
                var primitive = new TrianglePrimitive(meshes);
                if (colors != null) { primitive.Colors = colors; }
                
                _primitives.Add(primitive);
                appendBoundingBox(primitive);
            }
        }

        public void Append(List<XYZ> vertices, List<(int,int,int)> indices, PhongColors colors = null)
        {
            if (vertices != null && vertices.Any() && indices != null && indices.Any())
            {
                var primitive = new TrianglePrimitive(vertices, indices);
                if (colors != null) { primitive.Colors = colors; }
                
                _primitives.Add(primitive);
                appendBoundingBox(primitive);
            }
        }

        /// <summary>
        /// Each primitive of the other shape is added through Duplicate when the transform is
        /// absent or the identity, and through Transform otherwise. This lets one source shape be
        /// placed several times with different transforms, as BasicShapes.Combined1 does.
        /// </summary>
        public void Append(RenderShape shape, Transform tx = null)
        {
            if (shape != null)
            {
                foreach (var primitive in shape._primitives)
                {
                    RenderPrimitive transformedPrimitive = 
                        tx == null || tx.IsIdentity ? primitive.Duplicate() : primitive.Transform(tx);
                    _primitives.Add(transformedPrimitive);
                    appendBoundingBox(transformedPrimitive);
                }
            }
        }
        #endregion

        #region transformations
        public void Transform(Transform tx)
        {
            // An absent or identity transform leaves both the primitives and the box untouched.
            if (tx == null || tx.IsIdentity) { return; }
            
            List<RenderPrimitive> transformedPrimitives = new List<RenderPrimitive>();
            foreach (var primitive in _primitives)
            {
                // An invalid primitive has no box and transforms to null; it is kept as it is.
                transformedPrimitives.Add(primitive.Transform(tx) ?? primitive);
            }
            // Replacing entries inside the loop above would change the list while it is being
            // enumerated. The results are therefore gathered first and swapped in afterwards.
            _primitives.Clear();
            _primitives.AddRange(transformedPrimitives);

            // The box is rebuilt from the boxes of the transformed primitives.
            BoundingBox = null;
            foreach (var primitive in _primitives)
            {
                appendBoundingBox(primitive);
            }
            
        }
        #endregion

        /// <summary>
        /// Every primitive receives the same PhongColors instance, so a later change to that object
        /// shows on all of them.
        /// </summary>
        public void SetColors(PhongColors colors)
        {
            foreach (var primitive in _primitives)
            {
                primitive.Colors = colors;
            }
        }

        /// <summary>
        /// Invalid primitives are skipped. The optional colours are handed unchanged to each
        /// primitive's Draw.
        /// </summary>
        public void Draw(PhongColors colors=null)
        {
            foreach (var primitive in _primitives)
            {
                if (primitive.IsValid)
                {
                    primitive.Draw(colors);
                }
            }
        }

        /// <summary>
        /// The first box is copied rather than stored, so widening it later cannot alter the
        /// primitive's own Outline. Further boxes add their two corners. For example,
        /// (-1,-1,-1)–(1,1,1) widened by (0,0,0)–(2,2,2) gives (-1,-1,-1)–(2,2,2).
        /// </summary>
        private void appendBoundingBox(RenderPrimitive primitive)
        {
            if (primitive.BoundingBox == null) { return; }
            
            if (BoundingBox == null)
            {
                BoundingBox = new Outline(primitive.BoundingBox);
            }
            else
            {
                BoundingBox.AddPoint(primitive.BoundingBox.MinimumPoint);
                BoundingBox.AddPoint(primitive.BoundingBox.MaximumPoint);
            }
        }

        /// <summary>
        /// Disposes each primitive in turn; the list itself is left as it is.
        /// </summary>
        public void Dispose()
        {
            foreach (var primitive in _primitives)
            {
                primitive.Dispose();
            }
        }
    }
}  

/*
 * A small scene graph for DirectContext3D drawing. Drawable gives each element a name and a local
 * transform made of position, orientation and uniform scale. DrawableNode holds children and
 * passes its combined transform down as it draws, while DrawableShape draws one reference-counted
 * RenderShape under the transform it receives. DrawableLabel is a node that lays out font glyph
 * shapes as text and can turn to face the camera. Bounding boxes are built bottom-up, with each
 * level mapping its children's union through its own transform.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using Autodesk.Revit.DB.DirectContext3D;

namespace BrareRio.Analysis.Context3d
{
    /// <summary>
    /// Base of the tree; the leaf type answers Add, Get and Remove with false or null, while nodes
    /// implement them over their children.
    /// </summary>
    public abstract class Drawable
    {
        /// <summary>
        /// The defaults form the identity transform, so an untouched drawable draws exactly where
        /// its parent places it.
        /// </summary>
        public XYZ Position
        {
            get;set;
        } = XYZ.Zero;
        public Transform Orientation
        {
            get;set;
        } = Transform.Identity;
        public double Scale
        {
            get;set;
        } = 1.0;

        /// <summary>
        /// Empty by default; unnamed drawables are skipped by name search and refused by Scene.Add.
        /// </summary>
        public string Name
        {
            get;set;
        } = "";


        public abstract bool Add(Drawable drawable);
        public abstract Drawable Get(string name);
        public abstract bool Remove(string name);



        public abstract Outline GetBoundingBox();

        /// <summary>
        /// colors and tx are handed down the tree; tx is null at a root, where only the drawable's
        /// own transform applies.
        /// </summary>
        public abstract void Draw(PhongColors colors = null, Transform tx = null);

        /// <summary>
        /// A plain method, not IDisposable, so it runs only when called explicitly.
        /// </summary>
        public abstract void Dispose();


        /// <summary>
        /// Rightmost factor acts first: a point is scaled, then rotated by Orientation, then moved
        /// by Position. Example: Scale 2, a 90° turn about Z and Position (5,0,0) send (1,0,0) to
        /// (2,0,0), then (0,2,0), then (5,2,0).
        /// </summary>
        protected Transform matrix()
        {
            Transform scale = Transform.Identity.ScaleBasis(Scale);
            Transform translate = Transform.CreateTranslation(Position);

            return translate * Orientation * scale;
        }

        /// <summary>
        /// All eight corners are mapped, so with a rotating orientation the result still holds the
        /// whole rotated box.
        /// </summary>
        protected Outline transformBoundingBox(Outline boundingBox)
        {
            if(boundingBox == null)
            {
                return null;
            }
            XYZ minPt = boundingBox.MinimumPoint;
            XYZ maxPt = boundingBox.MaximumPoint;

            Outline result = null;
            foreach (XYZ corner in new[] { minPt, new XYZ(maxPt.X, minPt.Y, minPt.Z), new XYZ(minPt.X, maxPt.Y, minPt.Z), new XYZ(minPt.X, minPt.Y, maxPt.Z),
                                           new XYZ(maxPt.X, maxPt.Y, minPt.Z), new XYZ(maxPt.X, minPt.Y, maxPt.Z), new XYZ(minPt.X, maxPt.Y, maxPt.Z), maxPt })
            {
                // Same order as matrix(): scale, rotate, then shift, so boxes line up with what
                // Draw renders; the result is axis-aligned in the parent's space.
                XYZ pt = Orientation.OfPoint(corner * Scale) + Position;
                // The first corner seeds a zero-size outline and the remaining seven grow it.
                if (result == null) result = new Outline(pt, pt); else result.AddPoint(pt);
            }

            return result;

        }
    }

    public class DrawableNode : Drawable
    {
        /// <summary>
        /// Children in insertion order; Dispose disposes every one of them.
        /// </summary>
        protected List<Drawable> _children = new List<Drawable>();

        /// <summary>
        /// Accepts any drawable, even one whose name a sibling already has; Get and Remove then
        /// reach only the first of them.
        /// </summary>
        public override bool Add(Drawable drawable)
        {
            _children.Add(drawable);
            return true;
        }

        /// <summary>
        /// All direct children are matched before any subtree is searched, so a direct child wins
        /// over a deeper match; among deeper matches, the earlier child's subtree wins.
        /// </summary>
        public override Drawable Get(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            foreach(Drawable c in _children)
            {
                if(string.IsNullOrWhiteSpace(c.Name) == false)
                {
                    if(c.Name == name)
                    {
                        return c;
                    }
                }
            }

            foreach (Drawable c in _children)
            {
                Drawable s = c.Get(name);
                if (s != null)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search order as Get; only the first match is unlinked, and it is not disposed, so
        /// its shapes keep their reference counts.
        /// </summary>
        public override bool Remove(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            int index = -1;
            int i = 0;
            foreach (Drawable c in _children)
            {
                if (string.IsNullOrWhiteSpace(c.Name) == false)
                {
                    if (c.Name == name)
                    {
                        index = i;
                        break;
                    }
                }
                i++;
            }
            if (index != -1)
            {
                _children.RemoveAt(index);
                return true;
            }

            foreach (Drawable c in _children)
            {
                bool removed = c.Remove(name);
                if(removed)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Each child's box is already in this node's space because the child applied its own
        /// transform; the union is then mapped through this node's transform. The result is null
        /// when no child has a box.
        /// </summary>
        public override Outline GetBoundingBox()
        {
            if (_children.Any() == false)
            {
                return null;
            }
            Outline bounding = null;
            foreach (Drawable d in _children)
            {
                Outline o = d.GetBoundingBox();
                if (o == null)
                {
                    continue;
                }
                if (bounding == null)
                {
                    bounding = o;
                    continue;
                }
                bounding.AddPoint(o.MinimumPoint);
                bounding.AddPoint(o.MaximumPoint);
            }
            return transformBoundingBox(bounding);
        }

        public override void Draw(PhongColors colors = null, Transform tx = null)
        {
            // tx * matrix applies this node's transform first and the parent's after, so
            // transforms nest from the root down; the product becomes each child's tx.
            Transform matrix = this.matrix();

            Transform matrix1 = (tx == null) ? matrix : tx * matrix;
            foreach (Drawable d in _children)
            {
                // Checked before each child so a long draw stops early once Revit reports an
                // interruption.
                if (DrawContext.IsInterrupted())
                {
                    return;
                }
                d.Draw(colors, matrix1);
            }
        }

        /// <summary>
        /// Children are disposed and then forgotten; the node itself can be filled again.
        /// </summary>
        public override void Dispose()
        {
            foreach(Drawable d in _children)
            {
                d.Dispose();
            }
            _children.Clear();
        }
    }

    /// <summary>
    /// Leaf holding one RenderShape; it has no children, so Add, Get and Remove always fail.
    /// </summary>
    public class DrawableShape : Drawable
    {
        RenderShape _shape;
        public RenderShape Shape
        {
            get
            {
                return _shape;
            }
            // The old shape is released before the new one is taken. Its count drops, and it is
            // disposed at zero, so a shape shared by several leaves lives until the last one lets
            // go; a count below zero is pulled back to zero.
            set
            {
                if (_shape != null)
                {
                    _shape.ReferenceCount--;
                    if (_shape.ReferenceCount == 0)
                    {
                        _shape.Dispose();
                    }
                    if(_shape.ReferenceCount<0)
                    {
                        _shape.ReferenceCount = 0;
                    }
                }
                _shape = value;
                if (_shape != null)
                {
                    _shape.ReferenceCount++;
                }
            }
        }

        public DrawableShape()
        {
        }

        public DrawableShape(RenderShape shape)
        {
            Shape = shape;
        }

        public override bool Add(Drawable drawable)
        {
            return false;
        }

        public override Drawable Get(string name)
        {
            return null;
        }

        public override bool Remove(string name)
        {
            return false;
        }

        public override Outline GetBoundingBox()
        {
            if (Shape == null)
            {
                return null;
            }
            // The shape's box in its own coordinates, mapped below by this leaf's transform.
            Outline bounding = Shape.BoundingBox;
            return transformBoundingBox(bounding);
        }

        public override void Draw(PhongColors colors = null, Transform tx = null)
        {
            // A missing or invalid shape is skipped silently.
            if (Shape == null || Shape.IsValid == false)
            {
                return;
            }

            Transform matrix = this.matrix();
            Transform matrix1 = (tx == null) ? matrix : tx * matrix;

            // Sets the world transform that the following Shape.Draw uses; each leaf sets its own
            // before drawing.
            DrawContext.SetWorldTransform(matrix1);
            Shape.Draw(colors);
        }

        /// <summary>
        /// Clearing through the setter releases this leaf's reference to the shape.
        /// </summary>
        public override void Dispose()
        {
            Shape = null;
        }
    }

    /// <summary>
    /// Text as a node of glyph leaves, one per drawable character; each new line sits 1 unit plus
    /// LineSpacing below the one before.
    /// </summary>
    public class DrawableLabel : DrawableNode
    {
        /// <summary>
        /// Layout gaps in glyph-box units: one after each glyph, one per space, and one between
        /// lines.
        /// </summary>
        double _characterSpacing = 0.08;
        double _whiteSpaceSpacing = 0.318;
        double _lineSpacing = 0.318;

        string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // Every layout setter rebuilds all glyph leaves, so setting several properties
                // rebuilds several times.
                buildNode();
            }
        }

        BuildInFonts _font;
        public BuildInFonts Font
        {
            get { return _font; }
            set
            {
                _font = value;
                buildNode();
            }
        }

        public double CharacterSpacing
        {
            get { return _characterSpacing; }
            set
            {
                _characterSpacing = value;
                buildNode();
            }
        }

        public double WhiteSpaceSpacing
        {
            get { return _whiteSpaceSpacing; }
            set
            {
                _whiteSpaceSpacing = value;
                buildNode();
            }
        }

        public double LineSpacing
        {
            get { return _lineSpacing; }
            set
            {
                _lineSpacing = value;
                buildNode();
            }
        }

        /// <summary>
        /// Used when Draw receives no colors; colors passed down from a parent take precedence.
        /// </summary>
        public PhongColors Colors
        {
            get; set;
        }

        Plane _plane;
        public Plane Plane
        {
            get { return _plane; }
            set
            {
                _plane = value;
                // Applying the plane at once overwrites Orientation and Position.
                setPlane();
            }
        }

        /// <summary>
        /// When true, Draw ignores Orientation and turns the label toward the eye on every draw.
        /// </summary>
        public bool PointToCamera
        {
            get; set;
        }


        /// <summary>
        /// Fields are set directly so the layout is built once here instead of once per setter.
        /// </summary>
        public DrawableLabel(string text = null, BuildInFonts font = BuildInFonts.Arial)
        {
            _text = text;
            _font = font;
            buildNode();
        }

        public override void Draw(PhongColors colors = null, Transform tx = null)
        {
            PhongColors colors_new = (colors == null) ? Colors : colors;
            if (PointToCamera)
            {
                // Label position used only for aiming: the parent's origin plus this label's
                // Position.
                XYZ position = (tx == null) ? Position : tx.Origin + Position;
                Autodesk.Revit.DB.DirectContext3D.Camera camera = DrawContext.GetCamera();
                // The Z axis points from the label toward the eye, so the text faces the viewer.
                XYZ cameraDirection = (camera.EyePosition - position).Normalize();

                XYZ v1 = camera.UpDirection.Normalize();
                XYZ v0 = v1.CrossProduct(cameraDirection);

                // When Up and the eye direction are parallel, the cross product is near zero. The
                // view direction, flipped when the eye direction points against Up, gives the X
                // axis instead.
                if (v0.GetLength() < 0.000001)
                {
                    XYZ s0 = camera.ViewDirection.Normalize();
                    if (cameraDirection.DotProduct(v1) < 0.0)
                    {
                        s0 = s0.Negate();
                    }

                    v0 = s0.CrossProduct(cameraDirection);
                }
                v0 = v0.Normalize();

                // Y completes a right-handed frame with X and Z.
                XYZ v2 = cameraDirection.CrossProduct(v0).Normalize();

                Transform tx1 = Transform.Identity;
                tx1.BasisX = v0;
                tx1.BasisY = v2;
                tx1.BasisZ = cameraDirection;

                Transform scale = Transform.Identity.ScaleBasis(Scale);
                Transform translate = Transform.CreateTranslation(Position);

                Transform matrix = translate * tx1 * scale;

                // From the parent only the origin and uniform scale are kept; its rotation is
                // dropped so the label still faces the camera under a rotated parent.
                Transform scaleGlobal = null;
                if (tx != null)
                {
                    Transform scale0 = Transform.Identity.ScaleBasis(tx.Scale);
                    Transform translate0 = Transform.CreateTranslation(tx.Origin);

                    scaleGlobal = translate0 * scale0;
                }
                Transform matrix1 = (scaleGlobal == null) ? matrix : scaleGlobal * matrix;

                foreach (Drawable d in _children)
                {
                    d.Draw(colors_new, matrix1);
                }
            }
            else
            {
                base.Draw(colors_new, tx);
            }
        }

        /// <summary>
        /// Clears old glyph leaves and lays the text out from the origin along X; empty text or a
        /// missing font leaves the label with no children.
        /// </summary>
        private void buildNode()
        {
            Dispose();

            if (string.IsNullOrEmpty(Text))
            {
                return;
            }

            RenderFont font = FontServer.Instance.Get(Font);
            if (font == null)
            {
                return;
            }

            XYZ position = XYZ.Zero;
            foreach (char c in Text)
            {
                if (c == ' ')
                {
                    double space = WhiteSpaceSpacing;
                    position += (XYZ.BasisX * space);
                    continue;
                }
                else if (c == '\t' || c == '\v')
                {
                    double tabSpace = (3.0 * WhiteSpaceSpacing);
                    position += (XYZ.BasisX * tabSpace);
                    continue;
                }
                else if (c == '\n' || c == '\f' || c == '\r')
                {
                    // Example with the defaults: a line break moves X back to 0 and Y from 0 to
                    // -1.318.
                    position = new XYZ(0.0, position.Y - 1.0 - LineSpacing, 0.0);
                    continue;
                }
                // A character with no valid glyph shape is skipped and does not move the pen.
                RenderShape shape = font.GetShape(c);
                if (shape == null || shape.IsValid == false)
                {
                    continue;
                }
                DrawableShape drawable = new DrawableShape(shape);
                drawable.Position = new XYZ(position.X, position.Y, position.Z);
                Add(drawable);

                // The pen advances by glyph width plus CharacterSpacing; a width of 0.6 puts the
                // next glyph at X 0.68 with the default 0.08.
                double size = shape.BoundingBox.MaximumPoint.X - shape.BoundingBox.MinimumPoint.X;
                position += (XYZ.BasisX * (size + CharacterSpacing));
            }
        }

        /// <summary>
        /// Copies the plane's axes to Orientation and its origin to Position; a null plane leaves
        /// the current transform unchanged.
        /// </summary>
        private void setPlane()
        {
            if (Plane == null)
            {
                return;
            }

            Transform transform = Transform.Identity;
            transform.BasisX = Plane.XVec;
            transform.BasisY = Plane.YVec;
            transform.BasisZ = Plane.Normal;

            Orientation = transform;
            Position = Plane.Origin;

        }

    }

}

/*
 * Checks the 3D scene layer from end to end. A scene of named drawables is made for a view, and
 * the registered DirectContext3D server turns it into draw calls, which are recorded in the static
 * DrawContext. Bounding boxes are checked through node scale, position and orientation. The tests
 * share DrawContext's static call list and pass flag, so each test clears the list and sets the
 * flag before it draws. The last test reads glyphs from a text file into a font.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.ExternalService;
using BrareRio.Analysis.Context3d;
using Xunit;

namespace BrareRio.Tests.UI
{
    public class SceneTests
    {
        /// <summary>
        /// Each call makes a new document that holds one new view, so a second call gives a view
        /// with no scene, which the server must reject.
        /// </summary>
        private static View NewView()
        {
            var doc = new Document();
            var view = new View();
            doc.AddElement(view);
            return view;
        }

        /// <summary>
        /// The service is looked up anew on each call, so later checks see the registration as it
        /// stands after scenes are added or removed.
        /// </summary>
        private static MultiServerService Service()
            => (MultiServerService)ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);

        [Fact]
        public void ViewSceneIsDrawnIntoBuffersByTheRegisteredServer()
        {
            View view = NewView();
            // Asking for a view's scene is what puts a server on the service, and the lookup below
            // expects exactly one active server.
            Scene scene = Context3d.Instance.GetViewScene(view);
            var node = new DrawableNode { Name = "root", Position = new XYZ(10, 0, 0) };
            Assert.True(scene.Add(node));
            // The cube hangs under "root", so its draw transform and its box pick up root's
            // position (10, 0, 0).
            Assert.True(scene.Add(new DrawableShape(BasicShapes.Cube8()) { Name = "cube" }, "root"));

            var server = (IDirectContext3DServer)Service().GetActiveServerIds().Select(id => Service().GetServer(id)).Single();
            Assert.True(server.CanExecute(view));
            Assert.False(server.CanExecute(NewView()));

            // DrawContext is static and shared between tests, so the list is emptied and the
            // opaque pass is chosen before rendering.
            DrawContext.DrawCalls.Clear();
            DrawContext.TransparentPass = false;
            server.RenderScene(view, DisplayStyle.Shading);

            DrawCall call = Assert.Single(DrawContext.DrawCalls);
            Assert.Equal(PrimitiveType.TriangleList, call.PrimitiveType);
            // Cube8 shares its 8 corners: 6 faces of 2 triangles give 12 triangles, and 3 × 12 =
            // 36 indices.
            Assert.Equal(8, call.VertexCount);
            Assert.Equal(12, call.PrimitiveCount);
            Assert.Equal(36, call.IndexCount);
            // Position and normal per vertex: the first corner (-1,-1,-1), then its normal.
            Assert.Equal(new float[] { -1, -1, -1 }, call.VertexBuffer.Data.Take(3).ToArray());
            // 8 vertices × (3 position + 3 normal floats) = 48 floats.
            Assert.Equal(48, call.VertexBuffer.Data.Length);
            // The first two triangles split one face along the diagonal between corners 3 and 1.
            Assert.Equal(new[] { 3, 1, 0, 3, 2, 1 }, call.IndexBuffer.Data.Take(6).ToArray());
            Assert.True(call.WorldTransform.Origin.IsAlmostEqualTo(new XYZ(10, 0, 0)));

            Outline box = server.GetBoundingBox(view);
            // The cube's ±1 extent, shifted by root's x = 10, gives 9..11 in X and −1..1 in Y and
            // Z.
            Assert.True(box.MinimumPoint.IsAlmostEqualTo(new XYZ(9, -1, -1)));
            Assert.True(box.MaximumPoint.IsAlmostEqualTo(new XYZ(11, 1, 1)));

            // Removing the last scene takes the server off the service.
            Context3d.Instance.RemoveViewScene(view);
            Assert.Empty(Service().GetActiveServerIds());
            // The same server object now rejects the view it drew before.
            Assert.False(server.CanExecute(view));
        }

        [Fact]
        public void TransparentFacesAreDrawnOnlyInTheTransparentPass()
        {
            // Cube, unlike Cube8, is drawn as edges in the opaque pass and as faces only in the
            // transparent one.
            RenderShape cube = BasicShapes.Cube();
            var drawable = new DrawableShape(cube) { Name = "c" };

            DrawContext.DrawCalls.Clear();
            DrawContext.TransparentPass = false;
            drawable.Draw();
            DrawCall edges = Assert.Single(DrawContext.DrawCalls);
            Assert.Equal(PrimitiveType.LineList, edges.PrimitiveType);
            Assert.Equal(12, edges.PrimitiveCount);
            Assert.Equal(0, edges.EffectInstance.Transparency);

            DrawContext.DrawCalls.Clear();
            DrawContext.TransparentPass = true;
            drawable.Draw();
            DrawCall faces = Assert.Single(DrawContext.DrawCalls);
            // The flag is reset right after drawing, so a failing assertion below cannot leave the
            // shared flag set for other tests.
            DrawContext.TransparentPass = false;
            Assert.Equal(PrimitiveType.TriangleList, faces.PrimitiveType);
            Assert.Equal(0.8, faces.EffectInstance.Transparency);
            Assert.Equal(255, faces.EffectInstance.DiffuseColor.Red);
        }

        [Fact]
        public void SceneFindsAddsAndRemovesDrawablesByName()
        {
            var scene = new Scene();
            // Unnamed drawables, duplicate names, unknown parents and shapes used as parents are
            // refused, and a successful add returns true.
            Assert.False(scene.Add(new DrawableNode()));
            Assert.True(scene.Add(new DrawableNode { Name = "a" }));
            Assert.False(scene.Add(new DrawableNode { Name = "a" }));
            Assert.True(scene.Add(new DrawableNode { Name = "b" }, "a"));
            Assert.False(scene.Add(new DrawableNode { Name = "c" }, "missing"));
            Assert.True(scene.Add(new DrawableShape { Name = "d" }, "b"));
            Assert.False(scene.Add(new DrawableNode { Name = "e" }, "d"));

            Assert.Equal("b", scene.GetDrawable("b").Name);
            // Removing "b" takes its child "d" with it, so neither name is found afterwards.
            Assert.True(scene.Remove("b"));
            Assert.Null(scene.GetDrawable("b"));
            Assert.Null(scene.GetDrawable("d"));
        }

        [Fact]
        public void NodeBoxFollowsScaleThenPosition()
        {
            // Scale applies before position: the ±1 cube becomes ±2 and then moves by 1 in X to
            // −1..3, where the other order would give 0..4.
            var node = new DrawableNode { Name = "n", Scale = 2.0, Position = new XYZ(1, 0, 0) };
            node.Add(new DrawableShape(BasicShapes.Cube8()));
            // A node with no children has no box.
            Assert.Null(new DrawableNode().GetBoundingBox());

            Outline box = node.GetBoundingBox();
            Assert.True(box.MinimumPoint.IsAlmostEqualTo(new XYZ(-1, -2, -2)));
            Assert.True(box.MaximumPoint.IsAlmostEqualTo(new XYZ(3, 2, 2)));
        }

        [Fact]
        public void ATurnedShapeKeepsItsBoxAroundTheTurnedGeometry()
        {
            // A quarter turn about Z takes the box 0..2 x 0..1 x 0..1 to -1..0 x 0..2 x 0..1.
            var shape = new RenderShape();
            shape.Append(new List<XYZ> { new XYZ(0, 0, 0), new XYZ(2, 1, 1) });
            shape.Transform(Transform.CreateRotation(XYZ.BasisZ, System.Math.PI / 2));

            // The box is read after the transform, so it follows the turned points: (0,0,0) stays
            // put and (2,1,1) goes to (−1,2,1).
            Outline box = shape.BoundingBox;
            Assert.True(box.MinimumPoint.IsAlmostEqualTo(new XYZ(-1, 0, 0)));
            Assert.True(box.MaximumPoint.IsAlmostEqualTo(new XYZ(0, 2, 1)));
        }

        [Fact]
        public void ATurnedNodeBoxHoldsItsTurnedShape()
        {
            // The shape's box 0..2 x 0..1 x 0..1, turned a quarter about Z, spans -1..0 x 0..2.
            var shape = new RenderShape();
            shape.Append(new List<XYZ> { new XYZ(0, 0, 0), new XYZ(2, 1, 1) });
            var node = new DrawableNode { Name = "n", Orientation = Transform.CreateRotation(XYZ.BasisZ, System.Math.PI / 2) };
            node.Add(new DrawableShape(shape));

            // The node's orientation is applied to the child's box, giving the same span as
            // turning the shape itself.
            Outline box = node.GetBoundingBox();
            Assert.True(box.MinimumPoint.IsAlmostEqualTo(new XYZ(-1, 0, 0)));
            Assert.True(box.MaximumPoint.IsAlmostEqualTo(new XYZ(0, 2, 1)));
        }

        [Fact]
        public void FontFileGlyphsAreScaledSoThatATakesOneUnit()
        {
            string path = Path.GetTempFileName();
            // Each glyph starts with "# " and its character code, followed by "v" vertices and "f"
            // faces with 1-based indices, and indices written as "i/j" are accepted too.
            File.WriteAllText(path, string.Join("\n",
                "# 65", "v 0 0 0", "v 1 0 0", "v 0.5 2 0", "f 1 2 3",
                "# 66", "v 0 0 0", "v 1 0 0", "v 0 4 0", "f 1/1 2/2 3/3",
                "# x", "v 0 0 0", "v 2 0 0", "v 0 2 0", "f 1 2 3"));
            // The constructor reads the file at once, because the file is deleted before any glyph
            // is asked for.
            var font = new RenderFont(path, null, null);
            File.Delete(path);

            Outline a = font.GetShape('A').BoundingBox;
            Assert.Equal(1.0, a.MaximumPoint.Y - a.MinimumPoint.Y, 9);
            // The same scale applies to every glyph; the glyph after the unreadable code "x" keeps
            // the code 'B' and is dropped, since the first glyph stored wins.
            Outline b = font.GetShape('B').BoundingBox;
            // 'A' (code 65) is 2 high and is scaled to 1, so the factor is 0.5, and 'B', 4 high,
            // becomes 2.
            Assert.Equal(2.0, b.MaximumPoint.Y - b.MinimumPoint.Y, 9);
            Assert.Null(font.GetShape('C'));
        }
    }
}

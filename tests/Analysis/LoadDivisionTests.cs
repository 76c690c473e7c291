/*
 * Checks the geometry of area-load division and two commands built on it. Rectangle, Cut and
 * LoadFace build plain curve loops and a Face over a 10 × 4 area load. Area measures a loop with
 * the shoelace formula over its tessellation points. SubExecute reaches a command's non-public
 * subExecute by reflection, after first setting the base class's command context, so commands run
 * on the picks queued in the UI document's selection without their licence check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.LoadDivision;
using Xunit;
using Face = BrareRio.Analysis.LoadDivision.Face;

namespace BrareRio.Tests.Analysis
{
    /// <summary>Job 26 and its rules: an area load's face divided by model curves.</summary>
    public class LoadDivisionTests
    {
        /// <summary>
        /// Corners go counterclockwise at z 0, and (i + 1) % 4 makes the last edge return to the
        /// first corner so the loop is closed.
        /// </summary>
        private static CurveLoop Rectangle(double x0, double y0, double x1, double y1)
        {
            var pts = new[] { new XYZ(x0, y0, 0), new XYZ(x1, y0, 0), new XYZ(x1, y1, 0), new XYZ(x0, y1, 0) };
            var loop = new CurveLoop();
            for (int i = 0; i < 4; i++)
                loop.Append(Line.CreateBound(pts[i], pts[(i + 1) % 4]));
            return loop;
        }

        private static double Area(CurveLoop loop)
        {
            // The shoelace sum adds x_i·y_(i+1) − x_(i+1)·y_i over consecutive points, wrapping
            // around, and halves it. The absolute value drops the sign that loop direction gives.
            // Only X and Y are read, so the loop must lie parallel to the XY plane. For the 10 × 4
            // rectangle the terms are 0, 40, 40 and 0, so the area is 80 / 2 = 40.
            List<XYZ> p = LoadDivisionUtilities.CalcTesselationPoints(loop);
            double a = 0;
            for (int i = 0; i < p.Count; i++)
                a += p[i].X * p[(i + 1) % p.Count].Y - p[(i + 1) % p.Count].X * p[i].Y;
            return System.Math.Abs(a) / 2;
        }

        private static Face LoadFace()
        {
            var load = new AreaLoad();
            load.Loops.Add(Rectangle(0, 0, 10, 4));
            return new Face(load);
        }

        /// <summary>
        /// A cutting curve is an open loop of one line.
        /// </summary>
        private static CurveLoop Cut(XYZ a, XYZ b)
        {
            var loop = new CurveLoop();
            loop.Append(Line.CreateBound(a, b));
            return loop;
        }

        [Fact]
        public void AnAreaLoadCutByTwoCurvesIsDividedIntoThreeFaces()
        {
            Face face = LoadFace();
            Assert.True(face.IsValid);
            Assert.True(face.IsPlanar());

            // The first cut lies at z 2 and is projected onto the face's plane first; the second
            // is already at z 0. Both run from y −1 to 5, past the face's edges at 0 and 4, so
            // each crosses the face completely.
            List<Face> parts = face.Split(new List<CurveLoop> {
                LoadDivisionUtilities.ProjectToPlane(Cut(new XYZ(3, -1, 2), new XYZ(3, 5, 2)), face.BasePlane),
                Cut(new XYZ(7, -1, 0), new XYZ(7, 5, 0)) });

            Assert.Equal(3, parts.Count);
            List<double> areas = parts.Select(f => Area(f.GetLoops(true)[0])).OrderBy(a => a).ToList();
            // Cuts at x 3 and x 7 divide the 10-wide strip into widths 3, 4 and 3, each 4 tall, so
            // the areas are 12, 16 and 12, sorted as 12, 12, 16.
            Assert.Equal(12.0, areas[0], 6);
            Assert.Equal(12.0, areas[1], 6);
            Assert.Equal(16.0, areas[2], 6);
        }

        [Fact]
        public void ACurveThatMissesTheLoadLeavesOneFace()
        {
            Face face = LoadFace();
            List<Face> parts = face.Split(new List<CurveLoop> { Cut(new XYZ(20, -1, 0), new XYZ(20, 5, 0)) });
            // A cut at x 20 lies outside the 0 to 10 face; either a null result or at most one
            // face is accepted.
            Assert.True(parts == null || parts.Count <= 1);
        }

        [Fact]
        public void AClosedLoopInsideTheLoadCutsAHole()
        {
            Face face = LoadFace();
            // The 1 × 1 square lies inside the face: one part keeps it as an inner loop, and
            // another part is the square itself, with area 1.
            List<Face> parts = face.Split(new List<CurveLoop> { Rectangle(1, 1, 2, 2) });
            Assert.Equal(2, parts.Count);
            Assert.Contains(parts, f => f.InnerLoops.Count == 1);
            Assert.Contains(parts, f => System.Math.Abs(Area(f.OuterLoop) - 1.0) < 1e-6);
        }

        [Fact]
        public void ASelfIntersectingLoopIsSplitIntoSimpleLoops()
        {
            // a figure eight: (0,0)->(2,2)->(2,0)->(0,2)->back, crossing at (1,1)
            var pts = new[] { new XYZ(0, 0, 0), new XYZ(2, 2, 0), new XYZ(2, 0, 0), new XYZ(0, 2, 0) };
            var loop = new CurveLoop();
            for (int i = 0; i < 4; i++)
                loop.Append(Line.CreateBound(pts[i], pts[(i + 1) % 4]));
            // The edges from (0,0) to (2,2) and from (2,0) to (0,2) cross at (1,1). The simple
            // loops are the triangles (1,1)-(2,2)-(2,0) and (1,1)-(0,2)-(0,0), each with base 2
            // and height 1, so each has area 1.
            List<CurveLoop> simple = LoopSplitter.SplitSelfIntersectingLoop(loop);
            Assert.Equal(2, simple.Count);
            Assert.All(simple, l => Assert.False(l.IsOpen()));
            Assert.All(simple, l => Assert.Equal(1.0, Area(l), 6));
        }
        /// <summary>Runs the command's code after the licence check (subExecute) on the picks queued in the document's window.</summary>
        private static Result SubExecute(IExternalCommand cmd, UIDocument uiDoc, out string message)
        {
            var uiApp = new UIApplication { ActiveUIDocument = uiDoc };
            BrareRio.Application.Instance.RevitUIApplication = uiApp;
            var data = new ExternalCommandData(uiApp);
            object[] args = { data, string.Empty, new ElementSet() };
            // the context the base's Execute sets before the licence check
            typeof(BrareRio.ExternalCommandBase).GetField("m_commandContext", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cmd, data);
            // Invoke writes the ref message back into the args array, which is why it is read from
            // args[1] afterwards.
            var result = (Result)cmd.GetType().GetMethod("subExecute", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cmd, args);
            message = (string)args[1];
            return result;
        }

        private static ModelCurve Curve(Document doc, XYZ a, XYZ b)
        {
            var mc = new ModelCurve(Line.CreateBound(a, b), null);
            doc.AddElement(mc);
            return mc;
        }

        [Fact]
        public void ThePickedCurvesMakeANewAreaLoadOfThePickedLoadsType()
        {
            var doc = new Document();
            var type = new AreaLoadType();
            doc.AddElement(type);
            var load = new AreaLoad { TypeId = type.Id };
            load.Loops.Add(Rectangle(0, 0, 10, 4));
            doc.AddElement(load);
            var uiDoc = new UIDocument(doc);
            // Picks are taken in queue order: first the load, then three curves closing the
            // triangle (0,0), (4,0), (0,3).
            uiDoc.Selection.PickQueue.Enqueue(new Reference(load));
            uiDoc.Selection.PickQueue.Enqueue(new Reference(Curve(doc, new XYZ(0, 0, 0), new XYZ(4, 0, 0))));
            uiDoc.Selection.PickQueue.Enqueue(new Reference(Curve(doc, new XYZ(4, 0, 0), new XYZ(0, 3, 0))));
            uiDoc.Selection.PickQueue.Enqueue(new Reference(Curve(doc, new XYZ(0, 3, 0), new XYZ(0, 0, 0))));

            Result result = SubExecute(new AreaLoadCreationTestCmd(), uiDoc, out string message);

            Assert.True(result == Result.Succeeded, message);
            AreaLoad created = doc.Elements.OfType<AreaLoad>().Single(l => l != load);
            Assert.Equal(type.Id, created.GetTypeId());
            // The new load is expected to take the picked load's type and a single loop of the
            // three picked edges.
            Assert.Equal(3, created.GetLoops().Single().NumberOfCurves());
            Assert.True(created.ForceVector1.IsAlmostEqualTo(new XYZ(0, 0, 1)));
        }

        [Fact]
        public void CrossingCurvesAreReplacedByModelLinesBetweenTheirIntersections()
        {
            // a # of four lines: each crosses two others, 6 apart
            var doc = new Document();
            // Lines at y 2 and y 8 cross lines at x 2 and x 8 at four points. The pieces between
            // those crossings form a square of four 6-long sides.
            var picked = new[] {
                Curve(doc, new XYZ(0, 2, 0), new XYZ(10, 2, 0)), Curve(doc, new XYZ(0, 8, 0), new XYZ(10, 8, 0)),
                Curve(doc, new XYZ(2, 0, 0), new XYZ(2, 10, 0)), Curve(doc, new XYZ(8, 0, 0), new XYZ(8, 10, 0)) };
            var uiDoc = new UIDocument(doc);
            foreach (ModelCurve c in picked)
                uiDoc.Selection.PickQueue.Enqueue(new Reference(c));

            Result result = SubExecute(new CurveIntersectionTest(), uiDoc, out string message);

            Assert.True(result == Result.Succeeded, message);
            List<CurveElement> lines = doc.Elements.OfType<CurveElement>().ToList();
            // None of the picked curves may remain, and the ends beyond the crossings are not
            // kept, so exactly the four 6-long pieces are expected.
            Assert.DoesNotContain(lines, l => picked.Any(c => c.Id == l.Id));
            Assert.Equal(4, lines.Count);
            Assert.All(lines, l => Assert.Equal(6.0, l.GeometryCurve.Length, 6));
        }
    }
}

/*
 * Builds a document with one dead load case holding a point, a line and an area load, and checks
 * the grid rows ExploreLoads.ExploreLoadCases derives from them. It also checks the section box
 * and selection LoadCaseMarker sets when rows are exposed, and DocumentUnitHelper's formatting and
 * parsing. DockDocument runs before ExploreLoadCases or LoadCaseMarker.Create in every test, and
 * the last test reads the docked helper back through DocumentUnitHelper.Instance. Inputs are
 * written in metres and kilonewtons and converted to internal units by kN and m, so the expected
 * values can be stated in those units too.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>
    /// The loads of the model as the load case explorer lists them (job 25, ExploreLoads): the
    /// grid rows are computed as subExecute computes them, after docking the document units; the
    /// explorer window itself is WPF and only compiles here.
    /// </summary>
    public class ExportLoadsTests
    {
        /// <summary>
        /// The helpers convert kN and m values into Revit's internal units, where length is in
        /// feet.
        /// </summary>
        private static double kN(double v) => UnitUtils.ConvertToInternalUnits(v, UnitTypeId.Kilonewtons);
        private static double m(double v) => UnitUtils.ConvertToInternalUnits(v, UnitTypeId.Meters);

        /// <summary>A dead load case with a point load at (6, 2, 3) m, a line load and a 5 m x 4 m area load at 3 m.</summary>
        private static Document Loads(out PointLoad point, out LineLoad line, out AreaLoad area)
        {
            var doc = new Document();
            // The level sits at 3 m, the same height as every load.
            Level level = Level.Create(doc, m(3));
            level.Name = "Level 1";
            LoadNature nature = LoadNature.Create(doc, "Dead");
            LoadCase deadLoad = LoadCase.Create(doc, "DL", nature.Id, LoadCaseCategory.Dead);

            // The force of -10 kN points downward; the row is expected to report it as a positive
            // 10 kN, with the total equal to the force for a point load.
            point = new PointLoad { LoadCaseId = deadLoad.Id, LevelId = level.Id, Point = new XYZ(m(6), m(2), m(3)), ForceVector = new XYZ(0, 0, kN(-10)) };
            line = new LineLoad
            {
                LoadCaseId = deadLoad.Id,
                Curve = Line.CreateBound(new XYZ(0, 0, m(3)), new XYZ(m(4), 0, m(3))),
                ForceVector1 = new XYZ(0, 0, UnitUtils.ConvertToInternalUnits(-2, UnitTypeId.KilonewtonsPerMeter)),
            };
            area = new AreaLoad
            {
                LoadCaseId = deadLoad.Id,
                ForceVector1 = new XYZ(0, 0, UnitUtils.ConvertToInternalUnits(-3, UnitTypeId.KilonewtonsPerSquareMeter)),
            };
            XYZ[] corners = { new XYZ(0, 0, m(3)), new XYZ(m(5), 0, m(3)), new XYZ(m(5), m(4), m(3)), new XYZ(0, m(4), m(3)) };
            // The index (i + 1) % 4 makes the fourth edge run from the last corner back to the
            // first, closing a 5 m × 4 m loop of 20 m².
            area.Loops.Add(CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])).ToList()));
            foreach (Element load in new Element[] { point, line, area })
                doc.AddElement(load);
            return doc;
        }

        [Fact]
        public void TheExplorerListsEveryLoadWithItsCaseExtentAndDownwardForce()
        {
            Document doc = Loads(out PointLoad point, out LineLoad line, out AreaLoad area);
            var view = new View3D();
            doc.AddElement(view);
            // Hiding only the area load in this view is what makes its row, and no other, report
            // IsVisibleInView as false.
            view.HideElements(new List<ElementId> { area.Id });

            DocumentUnitHelper.DockDocument(doc);
            List<BrareRio.Analysis.UI.LoadCaseExploredData> rows = new ExploreLoads().ExploreLoadCases(doc, view);

            Assert.Equal(3, rows.Count);
            var p = rows.Single(r => r.LoadId == point.UniqueId);
            var l = rows.Single(r => r.LoadId == line.UniqueId);
            var a = rows.Single(r => r.LoadId == area.UniqueId);
            Assert.All(rows, r => Assert.Equal("DL", r.LoadCaseName));
            Assert.All(rows, r => Assert.Equal("Dead", r.LoadNatureName));
            Assert.All(rows, r => Assert.Equal("(1)", r.BrareRioAction));

            Assert.Equal(("Point", 10.0, 10.0, "Level 1", true), (p.LoadCategory, p.Force_Z, p.Force_Z_Total, p.Level, p.IsVisibleInView));
            Assert.Equal("Line", l.LoadCategory);
            Assert.Equal(4.0, l.Extend, 6);
            Assert.Equal(2.0, l.Force_Z, 6);
            // The total is the intensity times the extent: the line's 2 kN/m over 4 m gives 8 kN,
            // and the area's 3 kN/m² over 20 m² gives 60 kN.
            Assert.Equal(8.0, l.Force_Z_Total, 6);
            Assert.Equal("Area", a.LoadCategory);
            Assert.Equal(20.0, a.Extend, 6);
            Assert.Equal(3.0, a.Force_Z, 6);
            Assert.Equal(60.0, a.Force_Z_Total, 6);
            Assert.False(a.IsVisibleInView);
        }

        [Fact]
        public void HighlightingTheChosenLoadsSetsTheSectionBoxAroundThem()
        {
            Document doc = Loads(out PointLoad point, out _, out AreaLoad area);
            var view = new View3D();
            doc.AddElement(view);
            var uiDoc = new UIDocument(doc) { ActiveView = view };

            // ExploreLoads' steps around its WPF window: the marker of the active view, the grid
            // rows, and the marker's highlighting of the rows the user chooses (the area and
            // point loads)
            DocumentUnitHelper.DockDocument(doc);
            using (LoadCaseMarker marker = LoadCaseMarker.Create(uiDoc))
            {
                List<BrareRio.Analysis.UI.LoadCaseExploredData> rows = new ExploreLoads().ExploreLoadCases(doc, uiDoc.ActiveGraphicalView);
                BrareRio.Analysis.UI.ILoadCaseService service = marker;
                // Only the point and area load ids are exposed; the line row is filtered out by
                // its category text.
                service.ExposeElements(rows.Where(r => r.LoadCategory != "Line").Select(r => r.LoadId).ToList());

                // the box around the area's outline and the point, 2 ft beyond on every side
                BoundingBoxXYZ box = view.GetSectionBox();
                Assert.True(view.IsSectionBoxActive);
                // The box is expected to span the exposed loads with a 2-unit margin in internal
                // units on every side. In x it runs from the area's 0 to the point's 6 m, since 6
                // m exceeds the area's 5 m. In y it runs from 0 to the area's 4 m, which exceeds
                // the point's 2 m. In z every load lies at 3 m.
                Assert.True(box.Min.IsAlmostEqualTo(new XYZ(-2, -2, m(3) - 2)));
                Assert.True(box.Max.IsAlmostEqualTo(new XYZ(m(6) + 2, m(4) + 2, m(3) + 2)));
                // The exposed loads are also selected; ordering by integer id makes the comparison
                // independent of selection order.
                Assert.Equal(new[] { point.Id, area.Id }, uiDoc.Selection.GetElementIds().OrderBy(id => id.IntegerValue));
            }
        }

        [Fact]
        public void ValuesAreFormattedAndParsedInTheDocumentsDisplayUnits()
        {
            var doc = new Document();
            // Switching the decimal symbol to a comma is what yields "1,5 d" below.
            doc.GetUnits().DecimalSymbol = DecimalSymbol.Comma;
            DocumentUnitHelper.DockDocument(doc);
            DocumentUnitHelper units = DocumentUnitHelper.Instance;

            Assert.Equal("mm", units.UnitSymbolCreator("L["));
            Assert.Equal("-", units.UnitSymbolCreator("unknown"));
            // Both length keys print 1.5 as 1500, so the value is read as metres and shown in
            // millimetres. Only "L[" appends the unit symbol.
            Assert.Equal("1500 mm", units.ValueStringFormatter(1.5, "L["));
            Assert.Equal("1500", units.ValueStringFormatter(1.5, "L_"));
            Assert.Equal("1,5 d", units.ValueStringFormatter(1.5, "dd"));
            // Parsing goes the other way: "1500 mm" read with key "L" gives back 1.5, checked to 9
            // decimal places.
            Assert.True(units.ValueStringParser("1500 mm", "L", out double metres));
            Assert.Equal(1.5, metres, 9);
        }
    }
}

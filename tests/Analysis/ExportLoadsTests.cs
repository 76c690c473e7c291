using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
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
        private static double kN(double v) => UnitUtils.ConvertToInternalUnits(v, UnitTypeId.Kilonewtons);
        private static double m(double v) => UnitUtils.ConvertToInternalUnits(v, UnitTypeId.Meters);

        [Fact]
        public void TheExplorerListsEveryLoadWithItsCaseExtentAndDownwardForce()
        {
            var doc = new Document();
            Level level = Level.Create(doc, m(3));
            level.Name = "Level 1";
            LoadNature nature = LoadNature.Create(doc, "Dead");
            LoadCase deadLoad = LoadCase.Create(doc, "DL", nature.Id, LoadCaseCategory.Dead);

            var point = new PointLoad { LoadCaseId = deadLoad.Id, LevelId = level.Id, ForceVector = new XYZ(0, 0, kN(-10)) };
            var line = new LineLoad
            {
                LoadCaseId = deadLoad.Id,
                Curve = Line.CreateBound(new XYZ(0, 0, m(3)), new XYZ(m(4), 0, m(3))),
                ForceVector1 = new XYZ(0, 0, UnitUtils.ConvertToInternalUnits(-2, UnitTypeId.KilonewtonsPerMeter)),
            };
            var area = new AreaLoad
            {
                LoadCaseId = deadLoad.Id,
                ForceVector1 = new XYZ(0, 0, UnitUtils.ConvertToInternalUnits(-3, UnitTypeId.KilonewtonsPerSquareMeter)),
            };
            XYZ[] corners = { new XYZ(0, 0, m(3)), new XYZ(m(5), 0, m(3)), new XYZ(m(5), m(4), m(3)), new XYZ(0, m(4), m(3)) };
            area.Loops.Add(CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])).ToList()));
            foreach (Element load in new Element[] { point, line, area })
                doc.AddElement(load);

            var view = new View3D();
            doc.AddElement(view);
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
            Assert.Equal(8.0, l.Force_Z_Total, 6);
            Assert.Equal("Area", a.LoadCategory);
            Assert.Equal(20.0, a.Extend, 6);
            Assert.Equal(3.0, a.Force_Z, 6);
            Assert.Equal(60.0, a.Force_Z_Total, 6);
            Assert.False(a.IsVisibleInView);
        }

        [Fact]
        public void ValuesAreFormattedAndParsedInTheDocumentsDisplayUnits()
        {
            var doc = new Document();
            doc.GetUnits().DecimalSymbol = DecimalSymbol.Comma;
            DocumentUnitHelper.DockDocument(doc);
            DocumentUnitHelper units = DocumentUnitHelper.Instance;

            Assert.Equal("mm", units.UnitSymbolCreator("L["));
            Assert.Equal("-", units.UnitSymbolCreator("unknown"));
            Assert.Equal("1500 mm", units.ValueStringFormatter(1.5, "L["));
            Assert.Equal("1500", units.ValueStringFormatter(1.5, "L_"));
            Assert.Equal("1,5 d", units.ValueStringFormatter(1.5, "dd"));
            Assert.True(units.ValueStringParser("1500 mm", "L", out double metres));
            Assert.Equal(1.5, metres, 9);
        }
    }
}

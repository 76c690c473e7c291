using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.DB;
using Xunit;

namespace BrareRio.Tests.SystemGenerate
{
    /// <summary>
    /// A saved project frame.rvt with two storeys: floor F1 (level L1, 3 m) on column C1 (from L0),
    /// floor F2 (level L2, 6 m) on column C2 standing on F1; the floors are 10 m x 10 m, 0.2 m
    /// thick, the columns at (5 m, 5 m). The main system's result database holds the building
    /// graph of the four members; a work database lies beside it. The active view is a 3D view.
    /// </summary>
    internal sealed class Building
    {
        public const double Ft = 0.3048;

        public UIApplication UiApp;
        public Document Doc;
        public View3D View;
        public Level L0, L1, L2;
        public Floor F1, F2;
        public FamilyInstance C1, C2;

        public Building()
        {
            UiApp = BrareRio.Tests.Analysis.SubsystemTests.NewProject(out Doc);
            L0 = Level.Create(Doc, 0); L0.Name = "L0";
            L1 = Level.Create(Doc, 3 / Ft); L1.Name = "L1";
            L2 = Level.Create(Doc, 6 / Ft); L2.Name = "L2";
            F1 = AddFloor(L1);
            F2 = AddFloor(L2);
            C1 = AddColumn(L0, L1);
            C2 = AddColumn(L1, L2);
            View = new View3D { Name = "3D / all", Category = Doc.Settings.Categories.get_Item(BuiltInCategory.OST_Views) };
            Doc.AddElement(View);
            Doc.ActiveView = View;

            string sys = BrareRio.Application.Instance.MainSystemPathName(Doc);
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(sys));
                // nodes: the floors (slabs, area members of material 1, 0.2 m) and the columns (line members of section 1, 3 m)
                Node(cdb, 1, F1, 4, 2); Node(cdb, 2, F2, 4, 2); Node(cdb, 3, C1, 1, 1); Node(cdb, 4, C2, 1, 1);
                // relations (supported node, supporting node) with their point connectors
                Write(cdb, BuildingGraph.RelationKwh, 1, 1, 3); Connector(cdb, 11, 1, 5, 5, 3);
                Write(cdb, BuildingGraph.RelationKwh, 2, 4, 1); Connector(cdb, 12, 2, 5, 5, 3);
                Write(cdb, BuildingGraph.RelationKwh, 3, 2, 4); Connector(cdb, 13, 3, 5, 5, 6);
            }
            WriteWorkDatabase(Doc);
        }

        /// <summary>The work database beside the main system, holding the system record: a 3D system with gravity along Z.</summary>
        internal static void WriteWorkDatabase(Document doc)
        {
            using (var sdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, sdb.open(Path.ChangeExtension(BrareRio.Application.Instance.MainSystemPathName(doc), ".sdb")));
                BrareRio.Tests.Results.ResultsTests.WriteSystem(sdb);
            }
        }

        private static CurveLoop Square(double z)
        {
            var p = new[] { new XYZ(0, 0, z), new XYZ(10 / Ft, 0, z), new XYZ(10 / Ft, 10 / Ft, z), new XYZ(0, 10 / Ft, z) };
            return CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])).ToList());
        }

        private Floor AddFloor(Level level)
        {
            var floor = new Floor { Name = "Floor " + level.Name, Category = Doc.Settings.Categories.get_Item(BuiltInCategory.OST_Floors), LevelId = level.Id };
            floor.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { Square(level.Elevation - 0.2 / Ft) }, XYZ.BasisZ, 0.2 / Ft));
            Doc.AddElement(floor);
            var surface = new AnalyticalModelSurface(floor.Id) { Category = Doc.Settings.Categories.get_Item(BuiltInCategory.OST_FloorAnalytical) };
            surface.Loops.Add(Square(level.Elevation));
            surface.GeometryObjects.AddRange(surface.Loops[0]);
            Doc.AddElement(surface);
            return floor;
        }

        private FamilyInstance AddColumn(Level bottom, Level top)
        {
            var column = new FamilyInstance
            {
                Name = "Column " + top.Name, Category = Doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralColumns),
                StructuralType = StructuralType.Column, LevelId = bottom.Id,
            };
            // a 0.3 m square shaft up to 0.2 m below the floor it carries
            double z0 = bottom.Elevation, h = top.Elevation - bottom.Elevation - 0.2 / Ft, a = 4.85 / Ft, c = 5.15 / Ft;
            var p = new[] { new XYZ(a, a, z0), new XYZ(c, a, z0), new XYZ(c, c, z0), new XYZ(a, c, z0) };
            var shaft = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])).ToList());
            column.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { shaft }, XYZ.BasisZ, h));
            Doc.AddElement(column);
            var axis = new AnalyticalModelColumn(column.Id) { Category = Doc.Settings.Categories.get_Item(BuiltInCategory.OST_ColumnAnalytical) };
            axis.Curves.Add(Line.CreateBound(new XYZ(5 / Ft, 5 / Ft, bottom.Elevation), new XYZ(5 / Ft, 5 / Ft, top.Elevation)));
            axis.GeometryObjects.Add(axis.Curves[0]);
            Doc.AddElement(axis);
            return column;
        }

        private static void Node(ICdb cdb, int number, Element member, int memberType, int kind)
        {
            Write(cdb, BuildingGraph.NodeKwh, number, member.Id.IntegerValue, memberType, kind, 100 + number, 1, 1, 3 / Ft, 0.2,
                0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1);
        }

        private static void Connector(ICdb cdb, int id, int relation, double x, double y, double z)
        {
            Write(cdb, BuildingGraph.ConnectorKwh, id, relation, 1, id, 0, 0, x / Ft, y / Ft, z / Ft);
        }

        private static unsafe void Write(ICdb cdb, int kwh, int kwl, params double[] values)
        {
            fixed (double* p = values)
                Assert.Equal(CdbError.NONE, cdb.write(kwh, kwl, p, (ulong)(values.Length * sizeof(double)), CdbReadWriteMode.kNew));
        }

        /// <summary>A 3D view that stands for the named subsystem and shows only the given elements (with their analytical models).</summary>
        public View3D AddSubsystemView(string name, params Element[] shown)
        {
            var view = new View3D { Name = "3D / " + name, Category = Doc.Settings.Categories.get_Item(BuiltInCategory.OST_Views) };
            Doc.AddElement(view);
            using (var trx = new Transaction(Doc, "subsystem"))
            {
                trx.Start();
                var parameter = new SharedParameter(Doc, SharedParameter.Parameter.BrareRio_SubsystemName);
                if (!parameter.exists())
                    parameter.addForInstances(BuiltInCategory.OST_Views, BuiltInParameterGroup.PG_IDENTITY_DATA);
                Assert.True(BrareRio.DBUtils.Parameters.setParameter(view, SharedParameter.Parameter.BrareRio_SubsystemName, name));
                trx.Commit();
            }
            var ids = new List<ElementId>();
            foreach (Element e in shown)
            {
                ids.Add(e.Id);
                ids.Add(e.GetAnalyticalModelId());
            }
            var hidden = Doc.Elements.Where(e => !(e is View) && !ids.Contains(e.Id)).Select(e => e.Id).ToList();
            view.HideElements(hidden);
            return view;
        }
    }
}

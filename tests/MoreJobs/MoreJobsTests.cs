using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Context3d;
using BrareRio.DB;
using BrareRio.Tests.SystemGenerate;
using Xunit;
using static BrareRio.Tests.Export.ExportModel;
using FailureHandler = BrareRio.Revit.Supplements.FailureHandler;

namespace BrareRio.Tests.MoreJobs
{
    /// <summary>
    /// Jobs of part 009 run from their start: the building graph and its JSON export (job 19), the
    /// recent errors (job 13), the rebar labels (job 58) and the section mapping test command (job 59).
    /// </summary>
    [Collection("ProgramStandIns")]
    public class MoreJobsTests
    {
        private static unsafe void Write(ICdb cdb, int kwh, int kwl, params double[] values)
        {
            fixed (double* p = values)
                Assert.Equal(CdbError.NONE, cdb.write(kwh, kwl, p, (ulong)(values.Length * sizeof(double)), CdbReadWriteMode.kNew));
        }

        /// <summary>
        /// Job 19: two walls carry a slab with a column on it; a second column stands on a wall. The
        /// graph (as the solver leaves it in the main system's database) is built, and its export
        /// keeps the columns and walls with their relations among each other only.
        /// </summary>
        [Fact]
        public void TheBuildingGraphIsBuiltAndItsColumnWallRelationsAreExportedAsJson()
        {
            Document doc = NewProject(out UIApplication uiApp);
            Wall w1 = AddWall(doc, null, 0.2, (0, 0), (6, 0), 0, 3);
            Wall w2 = AddWall(doc, null, 0.2, (0, 6), (6, 6), 0, 3);
            Floor slab = AddSlab(doc, null, 0.2, 3, (0, 0), (6, 0), (6, 6), (0, 6));
            FamilyInstance c1 = AddColumn(doc, null, 0.3, (3, 3), 3, 6);
            FamilyInstance c2 = AddColumn(doc, null, 0.3, (6, 6), 3, 6);
            string sys = BrareRio.Application.Instance.MainSystemPathName(doc);
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(sys));
                var members = new (Element e, BuildingGraph.Node.MemberTypeEnum type)[]
                {
                    (w1, BuildingGraph.Node.MemberTypeEnum.Wall), (w2, BuildingGraph.Node.MemberTypeEnum.Wall),
                    (slab, BuildingGraph.Node.MemberTypeEnum.Slab), (c1, BuildingGraph.Node.MemberTypeEnum.Column), (c2, BuildingGraph.Node.MemberTypeEnum.Column),
                };
                for (int i = 0; i < members.Length; i++)
                    Write(cdb, BuildingGraph.NodeKwh, i + 1, members[i].e.Id.IntegerValue, (int)members[i].type, 0, 0, 0, 0, 0, 0);
                // (supported, supporting): the slab on both walls, c1 on the slab, c2 on wall 2
                Write(cdb, BuildingGraph.RelationKwh, 1, 3, 1);
                Write(cdb, BuildingGraph.RelationKwh, 2, 3, 2);
                Write(cdb, BuildingGraph.RelationKwh, 3, 4, 3);
                Write(cdb, BuildingGraph.RelationKwh, 4, 5, 2);
            }

            Assert.Equal(Result.Succeeded, BuildingJobTests.Run(new InitializeBuildingManager(), uiApp));
            BuildingGraph graph = BuildingManager.Instance(doc).BuildingGraph;
            Assert.Equal(5, graph.CountNodes);
            Assert.Equal(slab.Id, graph.FindNode(c1).Relations.Single().Target.Member);

            string notice = null;
            var saved = BrareRio.Analysis.MessageBox.notification;
            BrareRio.Analysis.MessageBox.notification = (t, s) => { notice = s; return true; };
            try
            {
                Assert.Equal(Result.Succeeded, BuildingJobTests.Run(new ExportBuildingGraphInformation(), uiApp));
            }
            finally
            {
                BrareRio.Analysis.MessageBox.notification = saved;
            }

            string json = Path.Combine(Path.GetDirectoryName(sys), "frame.building_graph.json");
            Assert.EndsWith(json, notice);
            var exported = new JavaScriptSerializer().Deserialize<BrareRio.Analysis.Data.BuildingGraph>(File.ReadAllText(json));
            Assert.Equal(new[] { w1.UniqueId, w2.UniqueId, c1.UniqueId, c2.UniqueId }.OrderBy(g => g), exported.Members.Select(m => m.Guid).OrderBy(g => g));
            var byGuid = exported.Members.ToDictionary(m => m.Guid);
            Assert.Equal(BuildingGraph.Node.MemberTypeEnum.Column, byGuid[c2.UniqueId].Type);
            Assert.Equal(new[] { w2.UniqueId }, byGuid[c2.UniqueId].SupportingMembers.Select(r => r.Guid));
            Assert.Equal(new[] { c2.UniqueId }, byGuid[w2.UniqueId].ActingMembers.Select(r => r.Guid));
            // the slab is left out, and with it the relations of c1 and wall 1
            Assert.Empty(byGuid[c1.UniqueId].SupportingMembers);
            Assert.Empty(byGuid[w1.UniqueId].ActingMembers);
        }

        /// <summary>
        /// Job 13: with nothing queued, the command queues the error records of the main system's
        /// database (an instability at a structural point) and shows them in the failure report,
        /// which as a WPF window does not open here; a second run does not queue them again.
        /// </summary>
        [Fact]
        public void TheRecentErrorsAreReadFromTheSystemDatabaseAndQueuedOnce()
        {
            Document doc = BrareRio.Tests.Analysis.SystemGenerateTests.ProjectWithPoint(out _);
            Element point = new FilteredElementCollector(doc).OfClass(typeof(ReferencePoint)).First();
            BrareRio.Tests.Analysis.SystemGenerateTests.WriteInstabilityError(doc, point);
            FailureHandler.ClearMessages();
            var data = new ExternalCommandData(BrareRio.Application.Instance.RevitUIApplication);

            for (int run = 0; run < 2; run++)
            {
                string message = string.Empty;
                Assert.Equal(Result.Failed, new DisplayErrorMessages().Execute(data, ref message, new ElementSet()));
                Assert.Contains("PresentationFramework", message);
                var failure = Assert.Single(FailureHandler.GetFailures());
                Assert.Equal(point.Id.IntegerValue, failure.element);
                Assert.Equal(FailureHandler.FailureMessage(FailureHandler.FailureCode.KinematicInstabilityDetected), failure.message);
            }
            FailureHandler.ClearMessages();
        }

        /// <summary>The drawables a node holds, in their order.</summary>
        private static List<Drawable> Children(Drawable node) =>
            (List<Drawable>)typeof(DrawableNode).GetField("_children", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(node);

        /// <summary>
        /// Job 58: each vertical rebar of the model gets a label of its provided area (four bars
        /// of 20 mm, 12.57 cm²), black where that covers the required area and red where not, and
        /// its zone; a horizontal rebar gets none.
        /// </summary>
        [Fact]
        public void VerticalRebarsAreLabelledWithTheirAreaColouredByTheRequiredArea()
        {
            UIApplication uiApp = BrareRio.Tests.Analysis.SubsystemTests.NewProject(out Document doc);
            var view = new View3D { Name = "3D / rebars" };
            doc.AddElement(view);
            doc.ActiveView = view;
            var wall = new Wall { Location = new LocationCurve(Line.CreateBound(P(0, 0, 0), P(6, 0, 0))) };
            doc.AddElement(wall);
            var barType = new RebarBarType { Name = "D20", BarDiameter = m(0.02) };
            doc.AddElement(barType);
            Rebar Bars((double x, double z) from, (double x, double z) to, double requiredCm2)
            {
                var rebar = new Rebar { HostId = wall.Id, TypeId = barType.Id, NumberOfBarPositions = 4, DistributionPath = Line.CreateBound(P(from.x, 0, 0), P(from.x + 0.6, 0, 0)) };
                rebar.CenterlineCurves.Add(Line.CreateBound(P(from.x, 0, from.z), P(to.x, 0, to.z)));
                rebar.AddParameter(new InternalDefinition("ELBENOR.RequiredReinforcement", StorageType.Double), UnitUtils.ConvertToInternalUnits(requiredCm2 * 1e-4, UnitTypeId.SquareMeters));
                doc.AddElement(rebar);
                return rebar;
            }
            Bars((1, 0), (1, 3), 10);
            Bars((4, 0), (4, 3), 20);
            Bars((0, 1), (6, 1), 50);

            string message = string.Empty;
            Assert.Equal(Result.Succeeded, new TestDisplayRebarPropertiesCmd().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));

            Drawable top = Context3d.Instance.GetViewScene(view).GetDrawable("RebarProperties");
            var labels = Children(top).Select(n => Children(n).Cast<DrawableLabel>().ToList()).ToList();
            Assert.Equal(2, labels.Count);
            Assert.All(labels, l => Assert.Equal(new[] { "D20: 12.57 cm^2", "Edge Zone" }, l.Select(x => x.Text)));
            Assert.Equal(0, labels[0][0].Colors.Diffuse.Red);
            Assert.Equal(255, labels[1][0].Colors.Diffuse.Red);
            Context3d.Instance.RemoveViewScene(view);
        }

        /// <summary>
        /// Job 59: the section of a selected beam between two floors is extracted, and rays from
        /// its middle find the floor above (its underside at 5.8 m) and the one below (its top at
        /// 3 m), whose distances the notification gives.
        /// </summary>
        [Fact]
        public void TheSectionOfTheSelectedBeamIsExtractedAndTheFloorsAboveAndBelowAreFound()
        {
            var b = new Building();
            var beam = new FamilyInstance
            {
                StructuralType = StructuralType.Beam, Category = b.Doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralFraming),
                Location = new LocationCurve(Line.CreateBound(P(1, 1, 4.5), P(4, 1, 4.5))),
            };
            var profile = CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(P(1, 0.9, 4.2), P(1, 1.1, 4.2)), Line.CreateBound(P(1, 1.1, 4.2), P(1, 1.1, 4.5)),
                Line.CreateBound(P(1, 1.1, 4.5), P(1, 0.9, 4.5)), Line.CreateBound(P(1, 0.9, 4.5), P(1, 0.9, 4.2)),
            });
            beam.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { profile }, XYZ.BasisX, m(3)));
            b.Doc.AddElement(beam);
            var axis = new AnalyticalModelStick(beam.Id);
            axis.Curves.Add(Line.CreateBound(P(1, 1, 4.5), P(4, 1, 4.5)));
            b.Doc.AddElement(axis);
            b.UiApp.ActiveUIDocument.Selection.SetElementIds(new[] { beam.Id });

            string notice = null;
            var saved = BrareRio.Analysis.MessageBox.notification;
            BrareRio.Analysis.MessageBox.notification = (t, s) => { notice = s; return true; };
            try
            {
                Assert.Equal(Result.Succeeded, BuildingJobTests.Run(new TestSectionMappingCmd(), b.UiApp));
            }
            finally
            {
                BrareRio.Analysis.MessageBox.notification = saved;
            }

            double Distance(string which) => double.Parse(Regex.Match(notice, "Found " + which + " element: .* at d = (\\S+)").Groups[1].Value, System.Globalization.CultureInfo.CurrentCulture);
            Assert.Equal(m(5.8 - 4.5) + 0.1, Distance("upper"), 6);
            Assert.Equal(m(4.5 - 3.0) - 0.1, Distance("lower"), 6);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis;
using BrareRio.Analysis.Properties;
using BrareRio.DBUtils;
using Xunit;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace BrareRio.Tests.Analysis
{
    using Resources = BrareRio.Analysis.Resources;

    /// <summary>
    /// The edge releases of analytical surfaces (job 17, StructuralPropertiesEdgeReleaseCmd). Its
    /// subExecute makes the WPF properties window (and a WPF warning box) itself, so Mono cannot
    /// compile it; the step it calls before the window runs here: the temporary lines of a face.
    /// </summary>
    public class EdgeReleaseTests
    {
        [Fact]
        public void EachEdgeOfAFreshSlabsFacesGetsARigidTemporaryLine()
        {
            Document doc = BrareRio.Tests.Core.CoreModel.NewDocument();
            var floor = new Floor();
            doc.AddElement(floor);
            var surface = new AnalyticalModelSurface(floor.Id);
            surface.GeometryObjects.Add(BrareRio.Tests.Export.ExportModel.Box((3, 2), 6, 4, 2.8, 3.0));
            doc.AddElement(surface);
            var cmd = new StructuralPropertiesEdgeReleaseCmd();
            Category rigid = CategoryHelper.GetLineCategory(Resources.AuxLineRegidStyleName, Resources.AuxLineRegidColor(), 6, doc);
            typeof(StructuralPropertiesEdgeReleaseCmd).GetField("auxLineRegidCategory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cmd, rigid);
            MethodInfo preparePlaneFace = typeof(StructuralPropertiesEdgeReleaseCmd).GetMethod("PreparePlaneFace", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Empty(((ESAreaProperties)new PropertyManager(doc).getProperties(surface)).edges);

            using (var t = new Transaction(doc, Resources.CreateAuxLineTransactionName))
            {
                t.Start();
                foreach (Face face in ((Solid)surface.get_Geometry(new Options { ComputeReferences = true }).Single()).Faces)
                {
                    // the face's edges by their stable references, as subExecute collects them on a fresh slab (default properties)
                    List<Edge> edges = face.EdgeLoops.SelectMany(l => l).ToList();
                    var validEdges = edges.ToDictionary(e => e.Reference.ConvertToStableRepresentation(doc),
                        e => Tuple.Create(e.AsCurve().GetEndPoint(0), new ESAreaEdgeProperties()));
                    var lines = new Dictionary<ElementId, Tuple<string, ESAreaEdgeProperties>>();

                    Assert.True((bool)preparePlaneFace.Invoke(cmd, new object[] { doc, face, Resources.AuxLineOffet, validEdges, lines }));

                    Assert.Equal(edges.Count, lines.Count);
                    Assert.Equal(validEdges.Keys.OrderBy(k => k), lines.Values.Select(v => v.Item1).OrderBy(k => k));
                    Assert.All(lines.Keys, id => Assert.True(new HingeEdgeReleasesFilter().AllowElement(doc.GetElement(id))));
                    Assert.All(lines.Values, v => Assert.Same(surface, doc.GetElement(v.Item1.Split(':')[0])));
                }
                t.Commit();
            }
        }
    }
}

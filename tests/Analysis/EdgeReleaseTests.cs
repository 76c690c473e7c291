using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Properties;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    using Resources = BrareRio.Analysis.Resources;

    /// <summary>
    /// The edge releases of analytical surfaces (job 17, StructuralPropertiesEdgeReleaseCmd), run
    /// behind its licence check through subExecute up to the pick of the temporary lines; the
    /// properties window after the pick is WPF and is followed in code.
    /// </summary>
    public class EdgeReleaseTests
    {
        [Fact]
        public void AFreshSlabGetsOneRigidTemporaryLinePerEdgeAndKeepsNone()
        {
            UIApplication uiApp = SubsystemTests.NewProject(out Document doc);
            var view = new View3D();
            doc.AddElement(view);
            doc.ActiveView = view;
            var floor = new Floor();
            doc.AddElement(floor);
            var surface = new AnalyticalModelSurface(floor.Id);
            surface.GeometryObjects.Add(BrareRio.Tests.Export.ExportModel.Box((3, 2), 6, 4, 2.8, 3.0));
            doc.AddElement(surface);
            Assert.Empty(((ESAreaProperties)new PropertyManager(doc).getProperties(surface)).edges);
            var made = new List<ModelCurve>();
            var deleted = new List<ElementId>();
            new ControlledApplication(doc.Application).DocumentChanged += (s, e) =>
            {
                made.AddRange(e.GetAddedElementIds().Select(doc.GetElement).OfType<ModelCurve>());
                deleted.AddRange(e.GetDeletedElementIds());
            };

            // the user escapes the pick (the stand-in's pick queue is empty), so the window is not shown
            BrareRio.Tests.Export.ExportCommandsTests.Run(new StructuralPropertiesEdgeReleaseCmd(), uiApp);

            // a box's six faces of four edges each, every line in the rigid style of an edge without stored releases
            Assert.Equal(24, made.Count);
            Assert.All(made, line => Assert.Equal(Resources.AuxLineRegidStyleName, line.LineStyle.Name));
            Assert.Equal(made.Select(l => l.Id).OrderBy(id => id.IntegerValue), deleted.Intersect(made.Select(l => l.Id)).OrderBy(id => id.IntegerValue));
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(CurveElement)));
        }
    }
}

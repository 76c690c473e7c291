using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using RevitServices.Persistence;
using Xunit;

namespace BrareRio.Tests.Dynamo
{
    public class SubsystemNodeTests
    {
        [Fact]
        public void NoSubsystemIsMadeBeforeTheMainSystemIsAnalysed()
        {
            Document doc = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);
            var view = new View3D();
            doc.AddElement(view);
            DocumentManager.Instance.CurrentUIDocument = new UIDocument(doc) { ActiveView = view };
            string warned = null;
            RvtUIBulletin saved = MessageBox.warning;
            MessageBox.warning = s => { warned = s; return true; };
            try
            {
                var failure = Assert.Throws<Exception>(() => Model.CreateSubsystem("Level 1"));
                Assert.Contains("The 3D main system must be analysed first!", failure.Message);
                Assert.NotNull(warned);
            }
            finally
            {
                MessageBox.warning = saved;
            }
        }
    }
}

/*
 * Drives Model.CreateSubsystem through the UIDocument held in DocumentManager.Instance. With the
 * building fixture it returns the level name and adds a 3D view named after the level that shows
 * F1 but not F2. On a bare project it reports through the static MessageBox.warning hook and
 * throws. Both tests write shared static state, so each sets the current document first and the
 * second restores the hook afterwards.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using RevitServices.Persistence;
using Xunit;

namespace BrareRio.Tests.Dynamo
{
    /// <summary>
    /// Both tests replace the shared current document, and one swaps a static hook, so the
    /// collection keeps them from running in parallel with the other tests in it.
    /// </summary>
    [Collection("ProgramStandIns")]
    public class SubsystemNodeTests
    {
        /// <summary>Job 66: the node makes the subsystem view of the level's floors in the analysed main system.</summary>
        [Fact]
        public void TheSubsystemOfALevelIsAViewOfItsFloors()
        {
            var b = new BrareRio.Tests.SystemGenerate.Building();
            // The extra view is named Existing, which does not contain L1, so the search for the
            // new view finds only the one created for the level.
            b.AddSubsystemView("Existing");
            DocumentManager.Instance.CurrentUIDocument = new UIDocument(b.Doc) { ActiveView = b.View };

            Assert.Equal("L1", Model.CreateSubsystem("L1", false));
            View3D created = b.Doc.Elements.OfType<View3D>().Single(v => v.Name.Contains("L1"));
            Assert.True(created.ShowsElement(b.F1));
            Assert.False(created.ShowsElement(b.F2));
        }

        [Fact]
        public void NoSubsystemIsMadeBeforeTheMainSystemIsAnalysed()
        {
            Document doc = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);
            var view = new View3D();
            doc.AddElement(view);
            DocumentManager.Instance.CurrentUIDocument = new UIDocument(doc) { ActiveView = view };
            string warned = null;
            // The hook is static, so it is saved here and put back in finally; otherwise later
            // tests would keep hitting the recording lambda.
            RvtUIBulletin saved = MessageBox.warning;
            MessageBox.warning = s => { warned = s; return true; };
            try
            {
                // The call both records a warning and throws. Assert.Throws requires exactly
                // Exception, not a subclass.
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

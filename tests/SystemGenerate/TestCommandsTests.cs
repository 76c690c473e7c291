using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.SystemGenerate
{
    /// <summary>The test and debug commands of part 009: DirectContext3D demo scenes (job 57) and the system database set-up (job 61).</summary>
    [Collection("ProgramStandIns")]
    public class TestCommandsTests
    {
        [Fact]
        public void EachRunShowsTheNextDemoSceneAndRemovesTheLastOne()
        {
            UIApplication uiApp = BrareRio.Tests.Analysis.SubsystemTests.NewProject(out Document doc);
            var view = new View3D { Name = "3D / demo" };
            doc.AddElement(view);
            // The third run draws into the scene of the active view, so a view must be active.
            doc.ActiveView = view;
            // The context is reached through Instance and shared by the tests, so its scenes are
            // removed at the end.
            var context = BrareRio.Analysis.Context3d.Context3d.Instance;

            Assert.Equal(Result.Succeeded, BuildingJobTests.Run(new TestDirectContext3D(), uiApp));
            Assert.NotNull(context.GetDocumentScene(doc).GetDrawable("Node1"));

            // The second run removes the document scene's node and adds one to the global scene.
            Assert.Equal(Result.Succeeded, BuildingJobTests.Run(new TestDirectContext3D(), uiApp));
            Assert.Null(context.GetDocumentScene(doc).GetDrawable("Node1"));
            Assert.NotNull(context.GetGlobalScene().GetDrawable("Node2"));

            // the third run shows the view's scene, the fourth clears it: a full cycle leaves no demo
            Assert.Equal(Result.Succeeded, BuildingJobTests.Run(new TestDirectContext3D(), uiApp));
            Assert.Null(context.GetGlobalScene().GetDrawable("Node2"));
            Assert.NotNull(context.GetViewScene(view).GetDrawable("Node3"));
            Assert.Equal(Result.Succeeded, BuildingJobTests.Run(new TestDirectContext3D(), uiApp));
            Assert.Null(context.GetViewScene(view).GetDrawable("Node3"));
            context.RemoveViewScene(view);
            context.RemoveDocumentScene(doc);
            context.RemoveGlobalScene();
        }

        [Fact]
        public void TheSystemDatabaseIsSetUpOnlyForASavedProject()
        {
            var building = new Building();
            Assert.Equal(Result.Succeeded, BuildingJobTests.Run(new TestInitializeSystem(), building.UiApp));

            // An empty path counts as an unsaved project, and the set-up then fails.
            building.Doc.PathName = string.Empty;
            Assert.Equal(Result.Failed, BuildingJobTests.Run(new TestInitializeSystem(), building.UiApp));
        }
    }
}

/*
 * Checks the add-in's start-up and shutdown. OnStartup runs each assembly initializer and
 * registers the application as the shared instance. View activations raised on the UI application
 * reach the ViewActivated and DocumentSwitched events. An opened project receives a version
 * record, and pushed documents override the active one until they are popped.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using BrareRio.DBUtils;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Xunit;

namespace BrareRio.Tests.Core
{
    /// <summary>Counts how often the start-up runs the initializer of this assembly.</summary>
    public class CoreTestInitializer : AssemblyInitializerBase
    {
        /// <summary>
        /// Static, so runs from other tests in the same process add to it as well; tests compare a
        /// before and after value instead of expecting a fixed count.
        /// </summary>
        public static int Runs;

        /// <summary>
        /// The only effect is the increment, so each call raises Runs by exactly one.
        /// </summary>
        protected override void subOnAssemblyLoaded(UIControlledApplication application)
        {
            Runs++;
        }
    }

    public class ApplicationTests : System.IDisposable
    {
        /// <summary>
        /// xUnit disposes each test's class instance after the test, so display-trigger subscribers
        /// added during a test are dropped before the next test runs.
        /// </summary>
        public void Dispose()
        {
            BrareRio.Tests.Results.ResultsTests.DropDisplayTriggerSubscribers();
        }

        [Fact]
        public void StartupRunsTheInitializersAndForwardsViewsAndDocumentSwitches()
        {
            var uiApp = new UIApplication();
            var controlled = new UIControlledApplication(uiApp);
            var app = new Application();
            var switched = new List<Document>();
            var activated = 0;
            int runsBefore = CoreTestInitializer.Runs;

            Assert.Equal(Result.Succeeded, app.OnStartup(controlled));
            app.DocumentSwitched += doc => switched.Add(doc);
            app.ViewActivated += (s, e) => activated++;

            Document first = CoreModel.NewDocument();
            Document second = CoreModel.NewDocument();
            var firstView = new View();
            first.AddElement(firstView);
            var secondView = new View();
            second.AddElement(secondView);
            // The three activations: the first has no previous view and reports the first document
            // as switched. The second stays in the same document, so activated rises but switched
            // gets nothing. The third moves to the second document. This gives 3 activations and
            // switches [first, second].
            uiApp.RaiseViewActivated(new ViewActivatedEventArgs(first, null, firstView));
            uiApp.RaiseViewActivated(new ViewActivatedEventArgs(first, firstView, firstView));
            uiApp.RaiseViewActivated(new ViewActivatedEventArgs(second, firstView, secondView));
            app.OnShutdown(controlled);

            Assert.Equal(runsBefore + 1, CoreTestInitializer.Runs);
            Assert.Same(app, Application.Instance);
            Assert.Same(uiApp, app.RevitUIApplication);
            Assert.Equal(3, activated);
            Assert.Equal(new[] { first, second }, switched);
        }

        [Fact]
        public void OpenedProjectGetsThePluginsFormatVersionOnce()
        {
            var uiApp = new UIApplication();
            var controlled = new UIControlledApplication(uiApp);
            var app = new Application();
            app.OnStartup(controlled);
            Document doc = CoreModel.NewDocument();
            string key = Plugin.instance().Id.GetGUID() + "_VersionInfo";

            uiApp.ControlledApplication.RaiseDocumentOpened(new DocumentOpenedEventArgs(doc));
            int storages = new FilteredElementCollector(doc).OfClass(typeof(DataStorage)).GetElementCount();
            uiApp.ControlledApplication.RaiseDocumentOpened(new DocumentOpenedEventArgs(doc));
            app.OnShutdown(controlled);

            Assert.True(new ProjectDictionaryAccess(doc).deserializeFromDictionary(key, out VersionInfo info));
            Assert.Equal(1, info.FormatVersion);
            Assert.False(string.IsNullOrEmpty(info.AssemblyVersionString));
            // The second open added no DataStorage, and IsModifiable being false shows that no
            // transaction was left open.
            Assert.Equal(storages, new FilteredElementCollector(doc).OfClass(typeof(DataStorage)).GetElementCount());
            Assert.False(doc.IsModifiable);
        }

        [Fact]
        public void DocumentContextStacksOverTheActiveDocument()
        {
            var app = new Application();
            Document active = CoreModel.NewDocument();
            Document pushed = CoreModel.NewDocument();
            app.RevitUIApplication = new UIApplication { ActiveUIDocument = new UIDocument(active) };

            app.pushRevitDocumentContext(pushed);
            Assert.Same(pushed, app.RevitDocument);
            app.popRevitDocumentContext();
            // Popping once more than was pushed does not throw, and RevitDocument then falls back
            // to the active UI document's document.
            app.popRevitDocumentContext();

            Assert.Same(active, app.RevitDocument);
        }
    }
}

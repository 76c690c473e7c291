/*
 * Tests the add-in's start-up, its panes and ribbon controls, and the AnalysisDesignManager
 * singleton's design catalogue. One test runs a separate host executable on an example model and
 * checks its console listing. The other tests build a UIApplication in process and call the
 * commands, the ribbon helper and the manager directly. The manager tests key their designs by a
 * new object's hash code and end by emptying the garbage and releasing that document, because the
 * singleton is shared by the whole test process. StartAddIn and StopAddIn wrap OnStartup and
 * OnShutdown so that a test can trigger the document-change handler with a transaction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Tests.Analysis;
using Xunit;

namespace BrareRio.Tests.Start
{
    /// <summary>
    /// Part 009's start-up (its AssemblyInitializer, run by BrareRio.Application in the host), the
    /// design browser pane it registers (job 37), its ribbon tab: the system combobox (job 22) and
    /// the structural properties palette button (job 21), and the design catalogue everything
    /// design-related rests on (AnalysisDesignManager), which its document-change handler keeps up to date.
    /// </summary>
    public class AnalysisStartTests
    {
        /// <summary>
        /// Runs the host executable synchronously with the given arguments and returns everything
        /// it wrote to standard output.
        /// </summary>
        private static string host(params string[] args)
        {
            string bin = Path.GetDirectoryName(new Uri(typeof(AnalysisStartTests).Assembly.CodeBase).LocalPath);
            // The host is found three directories above the test binaries, in the RevitHost build
            // output.
            string hostDir = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "stubs", "RevitHost", "bin", "Debug"));
            string exe = Path.Combine(hostDir, "RevitHost.exe");
            // Every argument is quoted, so a path containing spaces arrives as one argument.
            string arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
            // Under the Mono runtime the executable cannot be started directly, so mono is
            // launched with the executable's path as its first argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = hostDir,
            };
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, since waiting first could block
                // once the redirected output buffer is full.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void TheAnalysisInitializerRunsAtTheStartAndRegistersBothPanesHidden()
        {
            // The model path is relative to the host's working directory, and "list" makes the
            // host print its registrations.
            string output = host(Path.Combine("..", "..", "example.model"), "list");

            Assert.Contains("Started BrareRio.Application (BrareRio): Succeeded", output);
            // its document and view handlers ran on opening the model without failing
            Assert.Contains("Opened Example frame: ", output);
            Assert.DoesNotContain("handler failed", output);
            // the panes and the tab are the initializer's last registrations, after its handlers
            Assert.Contains("  Tab BrareRio Analysis", output);
            Assert.Contains("  " + AnalysisDesignBrowserOnOffCmd.PaneId.Guid + " ", output);
            Assert.Contains("  " + PropertyPalettePage.PaneId.Guid + " ", output);
            // Picks out the listing lines of the two panes by their Guid.
            string[] panes = output.Split('\n').Where(l => l.StartsWith("  " + AnalysisDesignBrowserOnOffCmd.PaneId.Guid) || l.StartsWith("  " + PropertyPalettePage.PaneId.Guid)).ToArray();
            // Every listed pane line ends with "(hidden)", so both panes start hidden.
            Assert.All(panes, l => Assert.EndsWith("(hidden)", l.TrimEnd()));
        }

        private class BrowserOnOff : AnalysisDesignBrowserOnOffCmd
        {
            /// <summary>
            /// Gives the test a public way to call subExecute with an empty message and an empty
            /// element set.
            /// </summary>
            public Result Run(ExternalCommandData data) { string m = string.Empty; return subExecute(data, ref m, new ElementSet()); }
        }

        [Fact]
        public void TheDesignBrowserCommandShowsAndHidesThePaneTheStartUpRegistered()
        {
            // The command needs an active UI document, so a UIApplication is built around an empty
            // document.
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(new Document()) };
            // The pane has to be registered before the command can find it and toggle it.
            AnalysisDesignBrowser.InitializeDesignBrowserPane(new UIControlledApplication(uiApp));
            showsThenHides(uiApp.GetDockablePane(AnalysisDesignBrowserOnOffCmd.PaneId), () => new BrowserOnOff().Run(new ExternalCommandData(uiApp)));
        }

        /// <summary>The first press of a pane's button shows the hidden pane, the second hides it.</summary>
        private static void showsThenHides(DockablePane pane, Func<Result> press)
        {
            // The pane must start hidden, otherwise the first press would hide it instead.
            Assert.False(pane.IsShown());
            Assert.Equal(Result.Succeeded, press());
            Assert.True(pane.IsShown());
            Assert.Equal(Result.Succeeded, press());
            Assert.False(pane.IsShown());
        }

        [Fact]
        public void OpeningAModelFillsTheSystemComboboxWithItsSubsystemsAndChoosingOneActivatesItsView()
        {
            UIApplication uiApp = SubsystemTests.NewProject(out Document doc);
            RevitRibbonHelper.createRibbon(new UIControlledApplication(uiApp));
            // Two subsystem views and one plain 3D view, which must not show up in the combobox.
            View3D deck = SubsystemTests.AddSubsystemView(doc, "Deck");
            SubsystemTests.AddSubsystemView(doc, "Basement");
            doc.AddElement(new View3D { Name = "3D / plain" });

            // what the start-up's document switch runs when the model is opened
            SubsystemIntegration.UpdateSubsystemPanelItems(doc);

            var combobox = (ComboBox)RevitRibbonHelper.getPanelItem(uiApp, "brarerio_fea_analysis_panel", "brarerio_system_combobox");
            // Skip(2) leaves out the first two items, and of the remaining visible items the
            // subsystems appear in name order, Basement before Deck, not in the order they were
            // added.
            Assert.Equal(new[] { "Basement", "Deck" }, combobox.GetItems().Skip(2).Where(i => i.Visible).Select(i => i.ItemText));
            // Setting Current runs the combobox's change handling, which activates the chosen
            // subsystem's view.
            combobox.Current = combobox.GetItems().Single(i => i.ItemText == "Deck");
            Assert.Same(deck, uiApp.ActiveUIDocument.ActiveView);
            // The current system file is Deck.cdb in frame/frame_subsystems next to the model.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(doc.PathName), "frame", "frame_subsystems", "Deck.cdb"),
                SubsystemIntegration.GetCurrentSystemFullname(uiApp));
        }

        private class PropertiesOnOff : StructuralPropertiesOnOffCmd
        {
            public Result Run(ExternalCommandData data) { string m = string.Empty; return subExecute(data, ref m, new ElementSet()); }
        }

        [Fact]
        public void TheStructuralPropertiesButtonShowsAndHidesThePalettePane()
        {
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(new Document()) };
            var application = new UIControlledApplication(uiApp);
            PropertyPalettePage.InitializeStructuralPalettePane(application);
            RevitRibbonHelper.createRibbon(application);
            var userInterface = (PulldownButton)RevitRibbonHelper.getPanelItem(uiApp, "brarerio_fea_manage_panel", "UserInterface");
            // The pulldown's StructuralProperties button has to be bound to the command class that
            // the test then runs.
            Assert.Equal(typeof(StructuralPropertiesOnOffCmd).FullName, userInterface.GetItems().Single(b => b.Name == "StructuralProperties").ClassName);
            showsThenHides(uiApp.GetDockablePane(PropertyPalettePage.PaneId), () => new PropertiesOnOff().Run(new ExternalCommandData(uiApp)));
        }

        /// <summary>
        /// A follower with unique id "uid-" plus the id, that id as element id, and a display name.
        /// </summary>
        private static DesignFollower follower(int id) => new DesignFollower("uid-" + id, id, "Element " + id);

        [Fact]
        public void AnElementMovedToAnotherDesignLeavesItsOldOneOutOfDateAndAnEmptiedDesignIsDiscarded()
        {
            var manager = AnalysisDesignManager.Instance;
            // A new object's hash code serves as the document key under which the manager files
            // these designs.
            manager.CurrentDocumentHashCode = new object().GetHashCode();
            DesignFollower a = follower(1), b = follower(2);
            Assert.True(manager.Add<ColumnDesignItem>("C1", new List<DesignFollower> { a, b }));
            ColumnDesignItem c1 = manager.GetTypedDesignItems<ColumnDesignItem>().Single();
            c1.DesignProperties.OutputPresetName = "Preset";
            // Marked calculated so the test can see the move put it out of date.
            c1.CalculationState = DesignCalculationState.Calculated;

            // b goes to a new design C2: C1 has lost an element, C2 starts as a copy of C1
            Assert.True(manager.Add<ColumnDesignItem>("C2", new List<DesignFollower> { b }));
            Assert.Equal(DesignCalculationState.CalculationOutOfDate, c1.CalculationState);
            ColumnDesignItem c2 = manager.GetTypedDesignItems<ColumnDesignItem>().Single(d => d.Name == "C2");
            Assert.Equal(new[] { "uid-2" }, c2.Followers.Select(f => f.UniqueId));
            Assert.Equal("Preset", c2.DesignProperties.OutputPresetName);
            Assert.Equal(DesignCalculationState.NotCalculated, c2.CalculationState);

            // a follows: C1 has no element left and is discarded (its storage is deleted on store)
            Assert.True(manager.Add<ColumnDesignItem>("C2", new List<DesignFollower> { a }));
            Assert.Equal(new[] { "C2" }, manager.GetDesignItems().Select(d => d.Name));
            // The discarded design is kept in the garbage can until it is emptied.
            Assert.Contains(c1, manager.GetTypedGarbageDesignItems<ColumnDesignItem>());
            Assert.Equal(new[] { "uid-1", "uid-2" }, c2.Followers.Select(f => f.UniqueId).OrderBy(u => u));
            // Clears the garbage and the document's designs from the shared singleton for the
            // tests that follow.
            manager.EmptyDesignGarbageCan();
            manager.ReleaseDocument(manager.CurrentDocumentHashCode);
        }

        [Fact]
        public void DeletingADesignsOnlyElementDiscardsItAndLeavesOtherCalculatedDesignsUpToDate()
        {
            var manager = AnalysisDesignManager.Instance;
            manager.CurrentDocumentHashCode = new object().GetHashCode();
            DesignFollower a = follower(1), b = follower(2);
            Assert.True(manager.Add<ColumnDesignItem>("C1", new List<DesignFollower> { a }));
            Assert.True(manager.Add<ColumnDesignItem>("C2", new List<DesignFollower> { b }));
            ColumnDesignItem c2 = manager.GetTypedDesignItems<ColumnDesignItem>().Single(d => d.Name == "C2");
            c2.CalculationState = DesignCalculationState.Calculated;

            // a is deleted: C1 is left empty and discarded, C2 lost nothing
            Assert.Equal(new[] { "C1" }, manager.Remove(new List<DesignFollower> { a }).Select(d => d.Name));
            Assert.Equal(new[] { "C2" }, manager.GetDesignItems().Select(d => d.Name));
            // C2 lost no element, so its calculated state is kept.
            Assert.Equal(DesignCalculationState.Calculated, c2.CalculationState);
            manager.EmptyDesignGarbageCan();
            manager.ReleaseDocument(manager.CurrentDocumentHashCode);
        }

        /// <summary>Starts the add-in in the session, as Revit does: the parts' initializers subscribe their handlers to its events.</summary>
        internal static BrareRio.Application StartAddIn(UIApplication uiApp)
        {
            // OnStartup has to succeed, or the test stops before anything is subscribed.
            var app = new BrareRio.Application();
            Assert.Equal(Result.Succeeded, app.OnStartup(new UIControlledApplication(uiApp)));
            return app;
        }

        /// <summary>Shuts the add-in down; its result display triggers' subscribers, which outlive it in the test process, are dropped.</summary>
        internal static void StopAddIn(BrareRio.Application app, UIApplication uiApp)
        {
            app.OnShutdown(new UIControlledApplication(uiApp));
            // The result display trigger subscribers are dropped so they do not act in later
            // tests.
            BrareRio.Tests.Results.ResultsTests.DropDisplayTriggerSubscribers();
        }

        [Fact]
        public void ACalculatedDesignWhoseColumnIsChangedInATransactionIsOutOfDate()
        {
            UIApplication uiApp = SubsystemTests.NewProject(out Document doc);
            BrareRio.Application app = StartAddIn(uiApp);
            Element column = BrareRio.Tests.Core.CoreModel.AddElement(doc, BuiltInCategory.OST_StructuralColumns);
            Parameter mark = column.AddParameter(BuiltInParameter.ALL_MODEL_MARK, StorageType.String, "C1");
            var manager = AnalysisDesignManager.Instance;
            manager.CurrentDocumentHashCode = new object().GetHashCode();
            // The follower's element id is the column's, so a change to the column reaches this
            // design.
            Assert.True(manager.Add<ColumnDesignItem>("C1", new List<DesignFollower> { follower(column.Id.IntegerValue) }));
            DesignItemBase design = manager.GetDesignItems().Single();
            design.CalculationState = DesignCalculationState.Calculated;

            // Changing the column's mark in a committed transaction raises the document change
            // that the started add-in handles.
            using (var trx = new Transaction(doc, "Edit column"))
            {
                trx.Start();
                mark.Set("C2");
                trx.Commit();
            }
            // The add-in is stopped before the assert, so its handlers are unsubscribed even if
            // the assert fails.
            StopAddIn(app, uiApp);

            Assert.Equal(DesignCalculationState.CalculationOutOfDate, design.CalculationState);
            manager.ReleaseDocument(manager.CurrentDocumentHashCode);
        }

        [Fact]
        public void OnlyTheManagerRenamesADesignAndItTellsItsElementsTheOldAndNewName()
        {
            var manager = AnalysisDesignManager.Instance;
            manager.CurrentDocumentHashCode = new object().GetHashCode();
            Assert.True(manager.Add<ColumnDesignItem>("Old", new List<DesignFollower> { follower(7) }));
            DesignItemBase design = manager.GetDesignItems().Single();
            var events = new List<AnalysisDesignChangedArgs>();
            EventHandler<AnalysisDesignChangedArgs> handler = (s, e) => events.Add(e);
            // the start-up's controller (subscribed once a document is opened) acts on the Revit
            // document; this test looks at what the manager tells its listeners
            manager.RaiseDesignChangedEvent -= AnalysisDataController.HandleDesignChangedEvent;
            manager.RaiseDesignChangedEvent += handler;
            try
            {
                // Renaming the item directly is refused and leaves its name as it was.
                Assert.False(design.ChangeName("Elsewhere"));
                Assert.Equal("Old", design.Name);

                manager.Rename(design, "New");
                Assert.Equal("New", design.Name);
                // The project file name follows the new name: "column_" plus "New".
                Assert.Equal("column_New", design.ProjectFile);
                AnalysisDesignChangedArgs renamed = Assert.Single(events);
                Assert.Equal(AnalysisDesignChangedReason.DesignRenamed, renamed.Reason);
                // The event's arg carries the old and the new name as a pair.
                Assert.Equal(Tuple.Create("Old", "New"), renamed.arg);
                Assert.Equal(new[] { "uid-7" }, renamed.Elements);

                manager.Remove(design);
                Assert.Equal(AnalysisDesignChangedReason.DesignRemoved, events.Last().Reason);
                Assert.Equal(new[] { "uid-7" }, events.Last().Elements);
                // Removing the design's last reference leaves the catalogue empty.
                Assert.True(manager.IsEmpty);
            }
            finally
            {
                // The finally block unsubscribes and releases the document even when an assert
                // fails.
                manager.RaiseDesignChangedEvent -= handler;
                manager.ReleaseDocument(manager.CurrentDocumentHashCode);
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>
    /// Subsystems (part 009): the subsystem 3D views and the paths of the subsystems' files (the
    /// ribbon combobox that chooses the current system: tests/Start/AnalysisStartTests).
    /// </summary>
    public class SubsystemTests
    {
        /// <summary>The pack: scheme of WPF resources, known in the host once WPF is loaded.</summary>
        static SubsystemTests()
        {
            _ = System.IO.Packaging.PackUriHelper.UriSchemePack;
        }

        /// <summary>A saved project frame.rvt in a new folder, active in its new session.</summary>
        internal static UIApplication NewProject(out Document doc)
        {
            string dir = Path.Combine(Path.GetTempPath(), "subsystem_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            doc = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);
            doc.PathName = Path.Combine(dir, "frame.rvt");
            var uiApp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
            BrareRio.Application.Instance.RevitUIApplication = uiApp;
            return uiApp;
        }

        /// <summary>A 3D view that stands for the named subsystem (its subsystem name parameter is set).</summary>
        internal static View3D AddSubsystemView(Document doc, string name)
        {
            var view = new View3D { Name = "3D / " + name, Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Views) };
            doc.AddElement(view);
            using (var trx = new Transaction(doc, "subsystem"))
            {
                trx.Start();
                var parameter = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_SubsystemName);
                if (!parameter.exists())
                    parameter.addForInstances(BuiltInCategory.OST_Views, BuiltInParameterGroup.PG_IDENTITY_DATA);
                Assert.True(BrareRio.DBUtils.Parameters.setParameter(view, SharedParameter.Parameter.BrareRio_SubsystemName, name));
                trx.Commit();
            }
            return view;
        }

        [Fact]
        public void SubsystemFilesLieInTheirFolderOrBesideTheMainSystem()
        {
            NewProject(out Document doc);
            string main = Path.GetDirectoryName(BrareRio.Application.Instance.MainSystemPathName(doc));

            Assert.Equal(Path.Combine(main, "frame_subsystems", "Deck.cdb"), SubsystemIntegration.CreateSubsystemCdbFullPath(doc, "Deck", ""));
            Assert.Equal(Path.Combine(main, "levels", "Deck.cdb"), Path.GetFullPath(SubsystemIntegration.CreateSubsystemCdbFullPath(doc, "Deck", "levels")));
            Assert.Equal(string.Empty, SubsystemIntegration.CreateSubsystemCdbFullPath(doc, "", "levels"));
        }
    }
}

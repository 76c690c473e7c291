/*
 * Runs two internal commands through a reflective helper that wraps a document in a UI
 * application, fills the command context and invokes subExecute directly. One test builds two
 * walls with analytical surfaces and a beam with an analytical stick, then checks that renumbering
 * gives each kind its own sequence from 1001. The other test swaps the warning callback to capture
 * what the family content folder command reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Properties;
using Xunit;

namespace BrareRio.Tests.Resources
{
    /// <summary>Jobs 16 and 50: the utility commands of Commands.Utilities.cs (no licence), run through subExecute.</summary>
    public class UtilityCommandsTests
    {
        private static Document NewDocument() => new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);

        /// <summary>Runs an internal command's code after the licence check (subExecute) on the document.</summary>
        private static Result SubExecute(string commandClass, Document doc, out string message)
        {
            var uiDoc = new UIDocument(doc);
            var uiApp = new UIApplication { ActiveUIDocument = uiDoc };
            uiDoc.Application = uiApp;
            // The add-in's application singleton gets the same UI application as the command data.
            BrareRio.Application.Instance.RevitUIApplication = uiApp;
            var data = new ExternalCommandData(uiApp);
            // The command class is looked up by name in the assembly that holds MessageBox; the
            // true argument allows a non-public constructor.
            object cmd = Activator.CreateInstance(typeof(BrareRio.Analysis.MessageBox).Assembly.GetType("BrareRio.Analysis." + commandClass), true);
            // Execute is bypassed, so the base class's command context field is filled here by
            // reflection before subExecute runs.
            typeof(BrareRio.ExternalCommandBase).GetField("m_commandContext", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cmd, data);
            // The message is passed by reference, so after Invoke, args[1] holds the text the
            // command wrote.
            object[] args = { data, string.Empty, new ElementSet() };
            var result = (Result)cmd.GetType().GetMethod("subExecute", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cmd, args);
            message = (string)args[1];
            return result;
        }

        [Fact]
        public void AnalyticalElementsAreRenumberedFrom1001PerKind()
        {
            Document doc = NewDocument();
            var surfaces = new List<AnalyticalModelSurface>();
            var walls = new List<Wall>();
            for (int i = 0; i < 2; i++)
            {
                var wall = new Wall();
                doc.AddElement(wall);
                var surface = new AnalyticalModelSurface(wall.Id);
                // Each surface gets an integer area load number parameter starting at 0, which the
                // command is expected to overwrite.
                surface.AddParameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_AREA_LOAD_NUMBER, StorageType.Integer, 0);
                doc.AddElement(surface);
                walls.Add(wall);
                surfaces.Add(surface);
            }
            var beam = new FamilyInstance { StructuralType = StructuralType.Beam };
            doc.AddElement(beam);
            var stick = new AnalyticalModelStick(beam.Id);
            stick.Curves.Add(Line.CreateBound(XYZ.Zero, new XYZ(5, 0, 0)));
            stick.AddParameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_SUPPORT_CONDITION_NUMBER, StorageType.Integer, 0);
            doc.AddElement(stick);

            Assert.Equal(Result.Succeeded, SubExecute("RenumberStructuralElementsCmd", doc, out string message));

            var pm = new PropertyManager(doc);
            // The walls, and likewise their surfaces, are numbered 1001 and 1002 in creation
            // order, while the single beam and its stick start again at 1001. This shows that each
            // kind keeps a separate counter.
            Assert.Equal(new[] { 1001, 1002 }, walls.Select(w => pm.getProperties(w).Id));
            Assert.Equal(1001, pm.getProperties(beam).Id);
            Assert.Equal(new[] { 1001, 1002 }, surfaces.Select(s => s.get_Parameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_AREA_LOAD_NUMBER).AsInteger()));
            Assert.Equal(1001, stick.get_Parameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_SUPPORT_CONDITION_NUMBER).AsInteger());
        }

        [Fact]
        public void TheFamilyContentFolderCommandWarnsWhenTheFolderIsMissing()
        {
            string warned = null;
            RvtUIBulletin saved = BrareRio.Analysis.MessageBox.warning;
            // The replacement callback records the warning text and returns true.
            BrareRio.Analysis.MessageBox.warning = s => { warned = s; return true; };
            try
            {
                Assert.Equal(Result.Failed, SubExecute("OpenFamilyContentFolderCmd", NewDocument(), out string message));
                // The missing folder makes the command fail, and its warning names
                // family_templates.
                Assert.Contains("family_templates", warned);
            }
            finally
            {
                // MessageBox.warning is static and shared, so the original callback is restored
                // even when an assertion throws.
                BrareRio.Analysis.MessageBox.warning = saved;
            }
        }
    }
}

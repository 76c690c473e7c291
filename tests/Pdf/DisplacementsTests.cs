/*
 * Checks the JavaScript that DiplacementsHandler writes to move displaced elements in the exported
 * 3D view. It runs under the de-DE culture, so a number formatted with that culture's decimal
 * comma would break the expected 1.5. Only elements that are both exported and displaced in the
 * given view are moved. A child displacement adds its parent's offset, and setSense flips every
 * sign.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Autodesk.Revit.DB;
using BrareRio.Rvt2pdf;
using Xunit;

namespace BrareRio.Tests.Pdf
{
    public class DisplacementsTests
    {
        [Fact]
        public void ScriptMovesOnlyExportedDisplacedElementsByTheirAbsoluteDisplacement()
        {
            // The thread culture is restored in the finally block so later tests on this thread
            // are not left under de-DE.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var doc = new Document { PathName = "/tmp/model.rvt" };
                var view = new View3D();
                doc.AddElement(view);
                var other = new View3D();
                doc.AddElement(other);
                Element moved = new Element { Name = "Moved" };
                Element nested = new Element { Name = "Nested" };
                Element still = new Element { Name = "Still" };
                Element notExported = new Element { Name = "NotExported" };
                foreach (Element e in new[] { moved, nested, still, notExported })
                    doc.AddElement(e);

                var parent = new DisplacementElement(view, new List<ElementId> { moved.Id, notExported.Id }, new XYZ(1.5, 0, 0));
                doc.AddElement(parent);
                doc.AddElement(new DisplacementElement(view, new List<ElementId> { nested.Id }, new XYZ(0, 2, 0), parent));
                // This displacement belongs to another view, so still is left out even though it
                // is exported.
                doc.AddElement(new DisplacementElement(other, new List<ElementId> { still.Id }, new XYZ(0, 0, 9)));

                var exported = new List<Element> { moved, nested, still };
                var handler = new DiplacementsHandler(doc, exported, view);
                Assert.True(handler.HasDisplacedElements);
                string js = handler.getDisplacementJS();
                // The pattern (^|\D)id(\D|$) finds the id in a mesh name only as a whole number:
                // with id 12, Wall_12 matches but Wall_123 does not.
                Assert.Contains("/(^|\\D)" + moved.Id.IntegerValue + "(\\D|$)/.test(mesh.name)", js);
                Assert.Contains("explodedVector.set(1.5,0,0);", js);
                Assert.Contains("/(^|\\D)" + nested.Id.IntegerValue + "(\\D|$)/.test(mesh.name)", js);
                // The nested element moves by its own offset plus its parent's, (0,2,0) +
                // (1.5,0,0) = (1.5,2,0).
                Assert.Contains("explodedVector.set(1.5,2,0);", js);
                Assert.DoesNotContain("\\D)" + still.Id.IntegerValue + "(\\D", js);
                Assert.DoesNotContain("\\D)" + notExported.Id.IntegerValue + "(\\D", js);

                handler.setSense(-1);
                Assert.Contains("explodedVector.set(-1.5,0,0);", handler.getDisplacementJS());

                // still is displaced only in the other view, so a handler exporting just still has
                // nothing to move.
                Assert.False(new DiplacementsHandler(doc, new List<Element> { still }, view).HasDisplacedElements);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

/*
 * ElementCollector created with true limits the export to the current selection and expands a
 * selected group into its member elements. Created with false, it takes all of the document's
 * elements, including unselected ones and the group element itself.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Rvt2pdf;
using Xunit;

namespace BrareRio.Tests.Pdf
{
    public class ElementCollectorTests
    {
        [Fact]
        public void ASelectionLimitsTheExportAndSelectedGroupsGiveTheirMembers()
        {
            var doc = new Document { Application = new Autodesk.Revit.ApplicationServices.Application() };
            var uiApp = new UIApplication(doc.Application);
            uiApp.ActiveUIDocument = new UIDocument(doc) { Application = uiApp };
            Element alone = new Wall { Name = "Alone" };
            Element member = new Wall { Name = "Member" };
            Element notSelected = new Wall { Name = "NotSelected" };
            foreach (Element e in new[] { alone, member, notSelected })
                doc.AddElement(e);
            var group = new Group { Name = "Group" };
            doc.AddElement(group);
            group.MemberIds.Add(member.Id);
            uiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { alone.Id, group.Id });

            // The group is selected but only its member appears, beside the directly selected
            // wall; the unselected wall is absent.
            var selected = new ElementCollector(doc, true).collectElements();
            Assert.Equal(new[] { alone.UniqueId, member.UniqueId }.OrderBy(u => u), selected.Select(i => i.ElementUniqueId).OrderBy(u => u));

            // Without the selection limit, the group element is collected as an element of its
            // own.
            var all = new ElementCollector(doc, false).collectElements().Select(i => i.ElementUniqueId).ToList();
            Assert.Contains(notSelected.UniqueId, all);
            Assert.Contains(group.UniqueId, all);
        }
    }
}

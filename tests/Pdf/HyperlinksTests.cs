/*
 * Checks how HyperlinksHandler finds each exported element's URL and writes the JavaScript that
 * maps element keys to links. An element's own URL wins over its type's, and an element without
 * one falls back to its type. Elements whose URL is blank get no entry. Names and URLs are escaped
 * for JavaScript string literals, and the format and closeScript argument change which parts the
 * script contains.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.Rvt2pdf;
using Xunit;

namespace BrareRio.Tests.Pdf
{
    public class HyperlinksTests
    {
        /// <summary>
        /// With a null url no URL parameter is added at all, which differs from an element given a
        /// blank value.
        /// </summary>
        private static Element addElement(Document doc, string name, ElementId typeId, string url)
        {
            var element = new Element { Name = name, TypeId = typeId };
            doc.AddElement(element);
            if (url != null)
                element.AddParameter(BuiltInParameter.ALL_MODEL_URL, StorageType.String, url);
            return element;
        }

        [Fact]
        public void InstanceUrlWinsTypeUrlFillsInAndBlankUrlsGetNoLink()
        {
            var doc = new Document { PathName = "/tmp/model.rvt" };
            var type = new ElementType { Name = "Type" };
            doc.AddElement(type);
            type.AddParameter(BuiltInParameter.ALL_MODEL_URL, StorageType.String, "http://type");

            Element own = addElement(doc, "Own", type.Id, "http://own");
            Element fromType = addElement(doc, "FromType", type.Id, null);
            // The URL is whitespace only, so it neither yields a link nor falls back to the type's
            // URL.
            Element blank = addElement(doc, "Blank", type.Id, "  ");
            // No type and no URL of its own, so nothing is found anywhere.
            Element none = addElement(doc, "None", ElementId.InvalidElementId, null);

            Assert.Equal("http://own", HyperlinksHandler.tryGetElementURL(own));
            Assert.Equal("http://type", HyperlinksHandler.tryGetElementURL(fromType));
            Assert.Null(HyperlinksHandler.tryGetElementURL(none));

            var handler = new HyperlinksHandler(doc, new List<Element> { own, fromType, blank, none });
            Assert.True(handler.HasHyperlinks);
            string js = handler.getHyperlinksJS();
            // Each key is the element name, an underscore and the element id.
            Assert.Contains("hLinks[\"Own_" + own.Id + "\"] = \"http://own\";", js);
            Assert.Contains("hLinks[\"FromType_" + fromType.Id + "\"] = \"http://type\";", js);
            Assert.DoesNotContain("Blank_", js);
            // The array is sized 2: of the four elements only own and fromType carry a usable URL.
            Assert.Contains("var hLinks = new Array(2);", js);
        }

        [Fact]
        public void ScriptEscapesTextFollowsTheFormatAndClosesOnlyWhenAsked()
        {
            var doc = new Document { PathName = "/tmp/model.rvt" };
            Element quoted = addElement(doc, "Say \"hi\"", ElementId.InvalidElementId, "http://a/b?c='d'");

            var prc = new HyperlinksHandler(doc, new List<Element> { quoted }, PdfFormat.PRC);
            string open = prc.getHyperlinksJS(closeScript: false);
            // Double quotes in the name and single quotes in the URL are each preceded by a
            // backslash in the output.
            Assert.Contains("hLinks[\"Say \\\"hi\\\"_" + quoted.Id + "\"] = \"http://a/b?c=\\'d\\'\";", open);
            // The PRC handler's script contains an objName.lastIndexOf lookup; the handler built
            // without a format argument does not.
            Assert.Contains("objName.lastIndexOf", open);
            // With closeScript false, the Elements URLs from Project text is left out; the default
            // call includes it, together with a line comment holding the document path.
            Assert.DoesNotContain("Elements URLs from Project", open);

            var u3d = new HyperlinksHandler(doc, new List<Element> { quoted });
            string closed = u3d.getHyperlinksJS();
            Assert.DoesNotContain("objName.lastIndexOf", closed);
            Assert.Contains("Elements URLs from Project", closed);
            Assert.Contains("//" + doc.PathName, closed);
        }
    }
}

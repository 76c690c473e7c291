/*
 * Follows the 3D PDF export from element collection to a file that PdfSharp can read. The
 * collector's elements that have geometry go to SolidMaker. SolidMaker turns the wall into a
 * named, coloured and triangulated solid carrying parameter and material attributes. U3DManager
 * writes that solid to PRC and then to a PDF, whose page, 3D annotation and PRC stream are then
 * inspected.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using BrareRio.Rvt2pdf;
using elbenor.pdf3d.wrapper;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Advanced;
using Xunit;

namespace BrareRio.Tests.Pdf
{
    public class PdfWriterTests
    {
        /// <summary>
        /// The four edges run counterclockwise in the XY plane at z = 0, and (i + 1) % 4 makes the
        /// last edge return to the first corner.
        /// </summary>
        private static CurveLoop square(double size)
        {
            var loop = new CurveLoop();
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(size, 0, 0), new XYZ(size, size, 0), new XYZ(0, size, 0) };
            for (int i = 0; i < 4; i++)
                loop.Append(Line.CreateBound(corners[i], corners[(i + 1) % 4]));
            return loop;
        }

        /// <summary>
        /// The 3D-PDF export command after its settings window, as far as Mono goes (PdfCreator
        /// reads a WPF colour, so its create3dPdf is followed here): the collector's elements with
        /// geometry become solids, and the writer puts them in a PDF.
        /// </summary>
        [Fact]
        public void TheExportsElementsBecomeColouredSolidsInAPdfThatReadsBack()
        {
            var doc = new Document { PathName = Path.Combine(Path.GetTempPath(), "Tower.rvt"), Application = new Autodesk.Revit.ApplicationServices.Application() };
            var uiApp = new UIApplication(doc.Application);
            uiApp.ActiveUIDocument = new UIDocument(doc) { Application = uiApp };
            var view = new View3D { DisplayStyle = DisplayStyle.Shading };
            doc.AddElement(view);
            doc.ActiveView = view;
            var material = new Material { Name = "Concrete", Color = new Color(200, 10, 10), Transparency = 20 };
            doc.AddElement(material);
            var wall = new Wall { Name = "Wall", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls) };
            doc.AddElement(wall);
            // A 1 by 1 square extruded 10 along Z gives a box: 6 faces of 2 triangles each, the 12
            // triangles checked below.
            wall.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { square(1.0) }, XYZ.BasisZ, 10.0));
            wall.MaterialIds.Add(material.Id);
            wall.AddParameter(BuiltInParameter.ALL_MODEL_MARK, StorageType.String, "W1");

            // Nothing is selected, so the export takes the elements of the active view.
            List<Element> exported = new ElementCollector(doc, true).collectElements().Select(id => DocumentHelper.getElement(doc, id)).Where(e => e.get_Geometry(new Options()) != null).ToList();
            // Of the added elements only the wall has geometry, so the view and the material, if
            // collected, are removed by the geometry filter.
            Assert.Equal(new Element[] { wall }, exported);

            // Naming ALL_MODEL_MARK in the list is what puts the wall's mark W1 among the solid's
            // attributes.
            var maker = new SolidMaker(exported[0], view, 0.3, 0.1, false, new List<string> { "ALL_MODEL_MARK" }, false, PdfFormat.PRC);
            Assert.True(maker.generateU3Dobject(Transform.Identity));
            Solid3d solid = maker.getU3Dsolid();
            Assert.Equal("Wall_" + wall.Id, solid.Name);
            Assert.Equal(12, solid.TriangleCount);
            Assert.Equal(new[] { 200, 10, 10 }, solid.Color);
            // The material's Transparency of 20 becomes an opacity of 100 - 20 = 80.
            Assert.Equal(80, solid.Opacity);
            // The height of 10 internal feet comes out as 10 × 304.8 = 3048 in the solid's
            // positions.
            Assert.Equal(3048.0, solid.Positions.Max(), 2);
            Assert.Contains(new KeyValuePair<string, string>("ALL_MODEL_MARK", "W1"), solid.Attributes);
            Assert.Contains(new KeyValuePair<string, string>("Material Name", "Concrete"), solid.Attributes);

            // A fresh GUID in the base name keeps runs from reusing or overwriting one another's
            // files.
            string basePath = Path.Combine(Path.GetTempPath(), "rvt2pdf_" + System.Guid.NewGuid().ToString("N"));
            U3DManager writer = U3DManager.create(basePath);
            writer.addSolid(solid);
            // The box passed here, from (0,0,0) to (304.8, 304.8, 3048), matches the wall's 1 by 1
            // by 10 feet extent in the same units.
            writer.createPRC(new[] { new double[] { 0, 0, 0 }, new double[] { 304.8, 304.8, 3048 } }, false, 1.0);
            writer.createPDFdoc(new[] { 255, 255, 255 }, new double[] { 0, 0, 1 }, PDFpageSize.A3, PDFpageOrientation.Landscape, false, true, false, "", "", true, "var a = 1;");

            // Creating the PDF leaves no .prc file behind at the base path.
            Assert.False(File.Exists(basePath + ".prc"));
            PdfDocument pdf = PdfReader.Open(basePath + ".pdf", PdfDocumentOpenMode.Import);
            Assert.Equal(1, pdf.PageCount);
            // A landscape A3 page is wider than it is tall.
            Assert.True(pdf.Pages[0].Width.Point > pdf.Pages[0].Height.Point);
            // The page's first annotation must be the 3D one; its /3DD entry leads to the model
            // stream, whose subtype is PRC.
            var annotation = (PdfDictionary)((PdfReference)pdf.Pages[0].Annotations.Elements[0]).Value;
            Assert.Equal("/3D", annotation.Elements.GetName("/Subtype"));
            var model = (PdfDictionary)((PdfReference)annotation.Elements["/3DD"]).Value;
            Assert.Equal("/PRC", model.Elements.GetName("/Subtype"));
            // The unfiltered stream bytes, read as UTF-8, must name the solid after the element,
            // Wall_ followed by its id.
            Assert.Contains("solid Wall_" + wall.Id, Encoding.UTF8.GetString(model.Stream.UnfilteredValue));
            File.Delete(basePath + ".pdf");
        }
    }
}

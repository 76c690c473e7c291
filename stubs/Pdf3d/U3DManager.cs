// Stand-in for the maker's 3D-PDF writer (elbenor.pdf3d.wrapper.U3DManager): not the maker's code, written from the callers in 012, over PDFsharp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace elbenor.pdf3d.wrapper
{
    /// <summary>
    /// Collects the solids and tags of one model, writes the model file beside the PDF
    /// (&lt;base&gt;.u3d or &lt;base&gt;.prc) and then the PDF (&lt;base&gt;.pdf) with the model embedded in a 3D
    /// annotation. The model file is a plain-text stand-in (a listing of the solids, their
    /// triangles, colours, information and tags), not a U3D or PRC encoding.
    /// </summary>
    public class U3DManager
    {
        private readonly string m_basePath;
        private readonly List<Solid3d> m_solids = new List<Solid3d>();
        private readonly List<Tag3d> m_tags = new List<Tag3d>();
        private string m_modelPath;
        private string m_modelSubtype;

        private U3DManager(string basePath)
        {
            m_basePath = basePath;
        }

        /// <summary>
        /// basePath is the output path without extension.
        /// </summary>
        public static U3DManager create(string basePath)
        {
            return new U3DManager(basePath);
        }

        public string PdfPath { get { return m_basePath + ".pdf"; } }

        public void addSolid(Solid3d solid)
        {
            if (solid != null)
                m_solids.Add(solid);
        }

        public void addTag(Tag3d tag)
        {
            if (tag != null)
                m_tags.Add(tag);
        }

        /// <summary>
        /// boundingBox is [min, max], each x, y, z.
        /// </summary>
        public void createU3D(double[][] boundingBox, bool optimizeFileSize)
        {
            writeModel(".u3d", "U3D", boundingBox, optimizeFileSize, 1.0);
        }

        /// <summary>
        /// unitFactor brings the model's length unit to millimetres.
        /// </summary>
        public void createPRC(double[][] boundingBox, bool optimizeFileSize, double unitFactor)
        {
            writeModel(".prc", "PRC", boundingBox, optimizeFileSize, unitFactor);
        }

        private void writeModel(string extension, string subtype, double[][] boundingBox, bool optimizeFileSize, double unitFactor)
        {
            m_modelPath = m_basePath + extension;
            m_modelSubtype = subtype;
            File.WriteAllText(m_modelPath, modelText(subtype, boundingBox, optimizeFileSize, unitFactor), Encoding.UTF8);
        }

        private string modelText(string subtype, double[][] boundingBox, bool optimizeFileSize, double unitFactor)
        {
            // A smaller file keeps fewer digits per coordinate.
            string fmt = optimizeFileSize ? "0.###" : "R";
            Func<double, string> n = v => v.ToString(fmt, CultureInfo.InvariantCulture);
            Func<Point3d, string> p = pt => n(pt.X) + " " + n(pt.Y) + " " + n(pt.Z);

            var sb = new StringBuilder();
            sb.AppendLine("# 3D model stand-in (plain text, not a " + subtype + " encoding)");
            sb.AppendLine("format " + subtype);
            sb.AppendLine("unitfactor " + n(unitFactor));
            if (boundingBox != null && boundingBox.Length == 2)
                sb.AppendLine("bbox " + n(boundingBox[0][0]) + " " + n(boundingBox[0][1]) + " " + n(boundingBox[0][2]) + " " +
                              n(boundingBox[1][0]) + " " + n(boundingBox[1][1]) + " " + n(boundingBox[1][2]));
            foreach (Solid3d solid in m_solids)
            {
                sb.AppendLine("solid " + solid.Name);
                if (solid.NodeNames.Count > 0)
                    sb.AppendLine("node " + string.Join("/", solid.NodeNames));
                if (solid.Color != null)
                    sb.AppendLine("color " + solid.Color[0] + " " + solid.Color[1] + " " + solid.Color[2] + " " + solid.Opacity);
                if (solid.TextureSource != null)
                    sb.AppendLine("texture " + solid.TextureSource);
                if (solid.Info != null)
                    sb.AppendLine("info " + solid.Info.Replace("\r", " ").Replace("\n", " "));
                foreach (var attr in solid.Attributes)
                    sb.AppendLine("attr " + attr.Key + "=" + attr.Value);
                foreach (Face face in solid.Faces)
                    sb.AppendLine("tri " + p(face.Corners[0]) + "  " + p(face.Corners[1]) + "  " + p(face.Corners[2]));
                if (solid.Positions != null)
                {
                    for (int i = 0; i + 2 < solid.Positions.Length; i += 3)
                        sb.AppendLine("v " + n(solid.Positions[i]) + " " + n(solid.Positions[i + 1]) + " " + n(solid.Positions[i + 2]));
                }
                if (solid.MeshFaces != null)
                {
                    for (int i = 0; i + 2 < solid.MeshFaces.Length; i += 3)
                        sb.AppendLine("f " + solid.MeshFaces[i] + " " + solid.MeshFaces[i + 1] + " " + solid.MeshFaces[i + 2]);
                }
            }
            foreach (Tag3d tag in m_tags)
                sb.AppendLine("tag " + tag.Id + " \"" + tag.Text + "\" " + n(tag.Scale) + " " + tag.Width + " " + tag.Height + "  " + p(tag.LeaderPoint) + "  " + p(tag.TextPoint));
            return sb.ToString();
        }

        /// <summary>
        /// Writes &lt;base&gt;.pdf: one page of the given size and orientation, the logo on top when a
        /// header is asked for, and below it a 3D annotation holding the model file written before
        /// (or the model as it stands, when none was written), with the background colour
        /// (0..255 per component) in its default view and the script (the JavaScript file, when it is
        /// included, then the additional functions) run when the 3D model is opened.
        /// </summary>
        public void createPDFdoc(int[] backgroundColor, double[] viewDirection, PDFpageSize pageSize, PDFpageOrientation orientation,
                                 bool includeHeader, bool deleteModelFile, bool includeJavaScript, string javaScriptPath,
                                 string logoPath, bool hasAdditionalJs, string additionalJs)
        {
            byte[] model;
            string subtype = m_modelSubtype ?? "U3D";
            if (m_modelPath != null && File.Exists(m_modelPath))
                model = File.ReadAllBytes(m_modelPath);
            else
                model = Encoding.UTF8.GetBytes(modelText(subtype, null, false, 1.0));
            if (viewDirection != null && viewDirection.Length == 3)
            {
                string view = string.Format(CultureInfo.InvariantCulture, "view {0} {1} {2}\n", viewDirection[0], viewDirection[1], viewDirection[2]);
                byte[] viewBytes = Encoding.UTF8.GetBytes(view);
                byte[] joined = new byte[viewBytes.Length + model.Length];
                Buffer.BlockCopy(viewBytes, 0, joined, 0, viewBytes.Length);
                Buffer.BlockCopy(model, 0, joined, viewBytes.Length, model.Length);
                model = joined;
            }

            var document = new PdfDocument();
            document.Version = 17;
            document.Info.Title = Path.GetFileName(m_basePath);
            PdfPage page = document.AddPage();
            page.Size = toPageSize(pageSize);
            page.Orientation = orientation == PDFpageOrientation.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;

            double margin = 20;
            double headerHeight = 0;
            double width = page.Width.Point;
            double height = page.Height.Point;
            if (includeHeader && !string.IsNullOrEmpty(logoPath) && File.Exists(logoPath))
            {
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                using (XImage logo = XImage.FromFile(logoPath))
                {
                    headerHeight = 50;
                    double logoWidth = logo.PixelHeight > 0 ? headerHeight * logo.PixelWidth / logo.PixelHeight : headerHeight;
                    gfx.DrawImage(logo, margin, margin, Math.Min(logoWidth, width - 2 * margin), headerHeight);
                }
                headerHeight += margin;
            }

            var stream = new PdfDictionary(document);
            stream.Elements.SetName("/Type", "/3D");
            stream.Elements.SetName("/Subtype", "/" + subtype);
            stream.CreateStream(model);
            document.Internals.AddObject(stream);

            var script = new StringBuilder();
            if (includeJavaScript && !string.IsNullOrEmpty(javaScriptPath) && File.Exists(javaScriptPath))
                script.AppendLine(File.ReadAllText(javaScriptPath));
            if (hasAdditionalJs && !string.IsNullOrEmpty(additionalJs))
                script.AppendLine(additionalJs);
            if (script.Length > 0)
            {
                var js = new PdfDictionary(document);
                js.CreateStream(Encoding.UTF8.GetBytes(script.ToString()));
                document.Internals.AddObject(js);
                stream.Elements["/OnInstantiate"] = js.Reference;
            }

            var defaultView = new PdfDictionary(document);
            defaultView.Elements.SetName("/Type", "/3DView");
            defaultView.Elements.SetString("/XN", "Default");
            if (backgroundColor != null && backgroundColor.Length == 3)
            {
                var background = new PdfDictionary(document);
                background.Elements.SetName("/Type", "/3DBG");
                background.Elements["/C"] = new PdfArray(document,
                    new PdfReal(backgroundColor[0] / 255.0), new PdfReal(backgroundColor[1] / 255.0), new PdfReal(backgroundColor[2] / 255.0));
                defaultView.Elements["/BG"] = background;
            }
            document.Internals.AddObject(defaultView);
            stream.Elements["/VA"] = new PdfArray(document, defaultView.Reference);
            stream.Elements["/DV"] = new PdfInteger(0);

            var annotation = new PdfDictionary(document);
            annotation.Elements.SetName("/Type", "/Annot");
            annotation.Elements.SetName("/Subtype", "/3D");
            annotation.Elements["/Rect"] = new PdfArray(document,
                new PdfReal(margin), new PdfReal(margin), new PdfReal(width - margin), new PdfReal(height - margin - headerHeight));
            annotation.Elements.SetString("/Contents", Path.GetFileName(m_basePath));
            annotation.Elements.SetInteger("/F", 4);
            annotation.Elements["/3DD"] = stream.Reference;
            annotation.Elements["/3DV"] = defaultView.Reference;
            annotation.Elements["/P"] = page.Reference;
            document.Internals.AddObject(annotation);
            page.Annotations.Elements.Add(annotation.Reference);

            document.Save(PdfPath);
            document.Close();

            if (deleteModelFile && m_modelPath != null && File.Exists(m_modelPath))
                File.Delete(m_modelPath);
        }

        private static PageSize toPageSize(PDFpageSize size)
        {
            switch (size)
            {
                case PDFpageSize.A3: return PageSize.A3;
                case PDFpageSize.A5: return PageSize.A5;
                case PDFpageSize.B4: return PageSize.B4;
                case PDFpageSize.B5: return PageSize.B5;
                case PDFpageSize.Letter: return PageSize.Letter;
                case PDFpageSize.Legal: return PageSize.Legal;
                default: return PageSize.A4;
            }
        }
    }
}

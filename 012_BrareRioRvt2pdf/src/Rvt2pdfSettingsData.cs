/*
 * Holds the 3D PDF export options as public fields whose defaults come partly from the Revit
 * document. It also converts between page size codes and the labels the settings dialog shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Autodesk.Revit.DB;
using elbenor.pdf3d.wrapper;

namespace BrareRio.Rvt2pdf
{
	/// <summary>
	/// SettingsPdfExport stores instances of this class in the project dictionary.
	/// </summary>
	[Serializable]
	public class Rvt2pdfSettingsData
	{
		public Rvt2pdfSettingsData( Document revitDocument )
		{
			m_version = 31;
			m_LoD_overall = 0.3;
			m_LoD_reinforcement = 0.1;
			m_javaScriptPath = "";
            m_includeJavaScript = false;
            m_deleteU3D = true;
			m_includeHeader = true;
			m_pageCode = PDFpageSize.A4;
			m_pageOrientation = PDFpageOrientation.Portrait;
			m_useActiveView = true;

            m_backgroundColor = new int[3] { 255, 255, 255 };
			// An unsaved document has no path, so the PDF gets a fixed relative name; otherwise it
			// goes beside the model, e.g. model.rvt gives model.pdf.
			if ( revitDocument.PathName != null && revitDocument.PathName != "" )
			{
				m_pdfPath = Path.ChangeExtension( revitDocument.PathName, ".pdf" );
			}
			else
			{
				m_pdfPath = "rvt2pdf_01.pdf";
            }

            // The default header image is looked up in the folder of the loaded add-in assembly.
            m_headerPath = Path.Combine( Path.GetDirectoryName( this.GetType().Assembly.Location ), "brarerio.png" );
			m_optiFileSz = false;
			m_exportParameters = new Dictionary<int, List<string>>();
			m_attachUrl = false;
			m_writeJs = false;
			m_3dFormat = PdfFormat.PRC;
		}

		public int m_version;
		public double m_LoD_overall;
		public double m_LoD_reinforcement;
		public string m_pdfPath;
        public string m_javaScriptPath;
        public bool m_includeJavaScript;
        public bool m_deleteU3D;
		public bool m_includeHeader;
        public int[] m_backgroundColor;
		public PDFpageSize m_pageCode;
		public PDFpageOrientation m_pageOrientation;
		public string m_headerPath;
		public bool m_optiFileSz;
		public Dictionary<int, List<string>> m_exportParameters;
		public bool m_attachUrl;
         
		public bool m_useActiveView = true;
		public bool m_writeJs;
		public PdfFormat m_3dFormat;

		/// <summary>
		/// Maps a dialog label back to its page size. The label must match exactly, including the
		/// double space in the Legal entry; null or unknown labels fall back to A4.
		/// </summary>
		public static PDFpageSize pageCode( string dlgDefinition )
		{
			if ( dlgDefinition != null )
			{
				switch ( dlgDefinition )
				{
					case "A3 - 297 x 420 [mm]":
						return PDFpageSize.A3;
					case "A4 - 210 x 297 [mm]":
						return PDFpageSize.A4;
					case "A5 - 148 x 210 [mm]":
						return PDFpageSize.A5;
					case "B4 - 250 x 353 [mm]":
						return PDFpageSize.B4;
					case "B5 - 176 x 250 [mm]":
						return PDFpageSize.B5;
					case "Letter - 8.5 x 11 [inches]":
						return PDFpageSize.Letter;
					case "Legal - 8.5 x 14  [inches]":
						return PDFpageSize.Legal;
					default:
						break;
				}
			}
			return PDFpageSize.A4;
		}

		/// <summary>
		/// Inverse of pageCode, so each label returned here maps back to the same size; unknown
		/// codes get the A4 label.
		/// </summary>
		public static string pageDescription( PDFpageSize code )
		{
			switch ( code )
			{
				case PDFpageSize.A3:
					return "A3 - 297 x 420 [mm]";
				case PDFpageSize.A4:
					return "A4 - 210 x 297 [mm]";
				case PDFpageSize.A5:
					return "A5 - 148 x 210 [mm]";
				case PDFpageSize.B4:
					return "B4 - 250 x 353 [mm]";
				case PDFpageSize.B5:
					return "B5 - 176 x 250 [mm]";
				case PDFpageSize.Letter:
					return "Letter - 8.5 x 11 [inches]";
				case PDFpageSize.Legal:
					return "Legal - 8.5 x 14  [inches]";
				default:
					break;
			}
			return "A4 - 210 x 297 [mm]";
		}
	}
}

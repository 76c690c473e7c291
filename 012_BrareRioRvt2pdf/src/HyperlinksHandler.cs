/*
 * Builds an Acrobat 3D JavaScript that opens a web link when a user clicks an exported element in
 * the PDF scene. The constructor keeps only the elements whose own URL parameter, or their type's,
 * is non-blank, and pairs each with its URL. The script is then produced either as a string by
 * getHyperlinksJS or as a file by wrriteHyperlinksJS. Both emit the same sequence: shared
 * variables, an hLinks table sized to the element count, one entry per element keyed by name and
 * id, a selection handler chosen by the 3D format, a mouse handler and a footer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Autodesk.Revit.DB;

namespace BrareRio.Rvt2pdf
{
	class HyperlinksHandler
	{
		private Document m_revitDocument;
		/// <summary>
		/// Element and URL pairs, filled once in the constructor; every hLinks entry in the script
		/// comes from this list.
		/// </summary>
		private List<Tuple<Element, string>> m_elementSet;
		/// <summary>
		/// Chooses which onSelection script is emitted; PRC gets the variant that cuts the picked
		/// name at its last dot.
		/// </summary>
		private PdfFormat m_format;

		public HyperlinksHandler( Document revitDoc, List<Element> exportSet, PdfFormat format = PdfFormat.U3D )
		{
			m_revitDocument = revitDoc;
			m_elementSet = getElementsWithValidURL( exportSet );
			m_format = format;
		}

		public bool HasHyperlinks
		{
			// False when no export element yielded a non-blank URL; the constructor always stores
			// a list, possibly empty.
			get { return !(m_elementSet == null || m_elementSet.Count == 0); }
		}

		/// <summary>
		/// Walks the export set in order and drops elements whose URL is null, empty or whitespace,
		/// so an empty export set gives an empty list.
		/// </summary>
		private List<Tuple<Element, string>> getElementsWithValidURL( List<Element> exportSet )
		{
			List<Tuple<Element, string>> m_elementSetWithHyperlinks = new List<Tuple<Element, string>>();

			if ( exportSet.Count > 0 ) {
				foreach ( Element elem in exportSet )
				{
					string eUrl = tryGetElementURL( elem );
					if ( !string.IsNullOrWhiteSpace( eUrl ) ) {
						m_elementSetWithHyperlinks.Add( Tuple.Create( elem, eUrl ) );
					}
				}
			}
			return m_elementSetWithHyperlinks;
		}

		/// <summary>
		/// Reads the element's model URL parameter and falls back to the same parameter on its type
		/// only when the element has no such parameter at all. A parameter that exists but has no
		/// value returns null without trying the type.
		/// </summary>
		public static string tryGetElementURL( Element elem )
		{   Document doc = elem.Document;
			Parameter param = elem.get_Parameter( BuiltInParameter.ALL_MODEL_URL );
			if ( param == null ) {
				ElementId eleType = elem.GetTypeId();
				// An element without a type reports the invalid id, so there is nothing to fall
				// back to.
				if (eleType == null || ElementId.InvalidElementId.IntegerValue == eleType.IntegerValue )
					return null; // no type for this element

				Element eType = doc.GetElement( eleType );
				if ( eType == null )
					return null;

				param = eType.get_Parameter( BuiltInParameter.ALL_MODEL_URL );
			}

			if ( param == null || !param.HasValue )
				return null;  // no URL for this element

			return param.AsString();
		}

		/// <summary>
		/// Writes to the default path; with append true the whole script, header included, is added
		/// after what the file already holds.
		/// </summary>
		public void writeHyperlinksJS( bool append = false )
		{
			wrriteHyperlinksJS( defaultNameJsHyperlinks(), append );
		}

		/// <summary>
		/// The script file sits in the Revit document's folder and is named urlElements.js.
		/// </summary>
		public string defaultNameJsHyperlinks()
		{
			string sDir = Path.GetDirectoryName( m_revitDocument.PathName );
			string sFileName = Path.Combine( sDir, "urlElements.js" );
			return sFileName;
		}

		/// <summary>
		/// Same content as the file writer, but closeScript false leaves off the footer that sets
		/// solid outline rendering and records the project path and time, so more script can
		/// follow.
		/// </summary>
		public string getHyperlinksJS( bool closeScript = true )
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine( js_cosntants );
			sb.AppendFormat( js_elemtUrl_ini_format, m_elementSet.Count );
			getHyperlinksOnElements( ref sb );
			sb.AppendLine( m_format == PdfFormat.PRC ? js_onSelection4PRC : js_onSelection );
			sb.AppendLine( js_mouseEvent );
			if ( closeScript )
			{
				sb.AppendFormat( js_closeFileFormat, m_revitDocument.PathName, System.DateTime.Now.ToString() );
			}

			return sb.ToString();
		}

		public void wrriteHyperlinksJS( string fileName, bool append )
		{
			TextWriter tw = new StreamWriter( fileName, append );
			tw.WriteLine( js_cosntants );
			tw.WriteLine( js_elemtUrl_ini_format, m_elementSet.Count );

			writeHyperlinksOnElements( ref tw );
			tw.WriteLine( m_format == PdfFormat.PRC ? js_onSelection4PRC : js_onSelection );
			tw.WriteLine( js_mouseEvent );
			tw.WriteLine( js_closeFileFormat, m_revitDocument.PathName, System.DateTime.Now.ToString() );
			tw.Close();
		}

		private void writeHyperlinksOnElements( ref TextWriter tw )
		{
			foreach ( Tuple<Element, string> elem_url in m_elementSet )
			{
				// The key joins element name and id with an underscore, e.g. name Wall and id 123
				// give Wall_123; the script looks this up by the picked object's name.
				var elemenRep = string.Format( "{0}_{1}", elem_url.Item1.Name, elem_url.Item1.Id.ToString() );
				tw.WriteLine( js_elementUrl_format, jsStringEscape( elemenRep ), jsStringEscape( elem_url.Item2 ) );
			}
		}

		private static string jsStringEscape( string value )
		{
			if ( value == null )
				return string.Empty;
			StringBuilder sb = new StringBuilder( value.Length );
			foreach ( char c in value )
			{
				switch ( c )
				{
					case '\\': sb.Append( "\\\\" ); break;
					case '"': sb.Append( "\\\"" ); break;
					case '\'': sb.Append( "\\'" ); break;
					case '\n': sb.Append( "\\n" ); break;
					case '\r': sb.Append( "\\r" ); break;
					default:
						// U+2028 and U+2029 end a line in JavaScript source, so left raw they
						// would break the string literal.
						if ( c < 0x20 || c == '\u2028' || c == '\u2029' )
							sb.AppendFormat( "\\u{0:x4}", (int)c );
						else
							sb.Append( c );
						break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Same entries as writeHyperlinksOnElements; AppendFormat adds no line ending, but the
		/// format string starts and ends with a newline.
		/// </summary>
		private void getHyperlinksOnElements( ref StringBuilder sb )
		{
			foreach ( Tuple<Element, string> elem_url in m_elementSet )
			{
				var elemenRep = string.Format( "{0}_{1}", elem_url.Item1.Name, elem_url.Item1.Id.ToString() );
				sb.AppendFormat( js_elementUrl_format, jsStringEscape( elemenRep ), jsStringEscape( elem_url.Item2 ) );
			}
		}

		// javaScriptUrls
		static string js_cosntants =
@"
var lDoc = this.host;
var l_app = lDoc.app;

var downX = -999999999999;
var downY = -999999999999;

var clickX = -999999999999;
var clickY = -999999999999;
";

		/// <summary>
		/// Looks up the picked object name in hLinks and launches its URL; names not in the table
		/// do nothing.
		/// </summary>
		static string js_onSelection =
@"
function onSelection( objName ) {
    if (l_app) {
        var link = hLinks[objName];
        if (typeof (link) != 'undefined') {
            l_app.launchURL(link);
        }
    }
}
";
		/// <summary>
		/// Cuts the picked name at its last dot before the lookup, e.g. Wall_123.1 becomes
		/// Wall_123; a dot at position 0 is kept.
		/// </summary>
		static string js_onSelection4PRC =
@"
function onSelection( objName ) {
    if (l_app) {
        var n = objName.lastIndexOf(""."");
        if(n>0)
            objName=objName.substring(0, n); 
        var link = hLinks[objName];
        if (typeof (link) != 'undefined') {
            l_app.launchURL(link);
        }
    }
}
";

		/// <summary>
		/// Treats two mouse-ups at the spot where the button went down as a double click, then
		/// passes the first hit's name to onSelection; the large negative values mean no pending
		/// position.
		/// </summary>
		static string js_mouseEvent =
@"
// to get the selected object from the Acrobat pick right now
var myMouseHandler = new MouseEventHandler();
myMouseHandler.onMouseDown = true; //this prop is true by default
myMouseHandler.onMouseUp = true; //this prop is true by default
myMouseHandler.onMouseMove = false;
myMouseHandler.onMouseDoubleClick = false;
myMouseHandler.isMouseHit = false;
myMouseHandler.isMouseOut = false;
myMouseHandler.isMouseOver = false;
//myMouseHandler.target = scene.meshes.getByIndex(0);
myMouseHandler.reportAllTargets = false;

myMouseHandler.onEvent = function(event)
{
    // simulates a double click event. BuiltIn onMouseDoubleClick 

    // capture mouse down location
    if (event.isMouseDown) {
        downX = event.mouseX
        downY = event.mouseY
    }
    else {
        // check if mouse up is the same location as mouse down
        if (event.isMouseUp) {

            if (clickX == event.mouseX && downY == clickY) {
                if (event.hits.length) {
                    objName = event.hits[0].target.name;
                    onSelection(objName);
                }
                clickX = -999999999999;
                clickY = -999999999999;
            }
            else {

                if (downX == event.mouseX && downY == event.mouseY) {
                    clickX = downX
                    clickY = downY
                }
                downX = -999999999999;
                downY = -999999999999;
            }
        }
    }
}

//Register the handler and turn the mule on
runtime.addEventHandler(myMouseHandler);
";

		/// <summary>
		/// Braces are doubled because this text goes through string formatting; {0} is the project
		/// path and {1} the current time.
		/// </summary>
		static string js_closeFileFormat =
@"
var meshesInScene = scene.meshes.count;
for (var i=0; i < meshesInScene; i++)
{{
   scene.meshes.getByIndex(i).renderMode = ""solid outline"";
}}
//
//-----------------------------------------------------------------------------------
//-----------------------------------------------------------------------------------
//BrareRio 3D PDF Export
//Elements URLs from Project: 
//{0}
//{1}
";
		/// <summary>
		/// {0} receives the number of linked elements.
		/// </summary>
		static string js_elemtUrl_ini_format =
@"
var hLinks = new Array({0});
";
		static string js_elementUrl_format =
@"
hLinks[""{0}""] = ""{1}"";
";
	}
}

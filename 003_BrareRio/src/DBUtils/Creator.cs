/*
 * Creates model lines in the active document of a Revit UI application, each drawn on a sketch
 * plane built to contain it. The constructor picks or makes a transaction and starts it, so
 * newModelLine runs inside it; committing is left to the caller.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using BrareRio.Utils;

namespace BrareRio.DBUtils
{
  public class Creator
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="uiApp">The target application</param>
    /// <param name="trans">The target Transaction. If null, one will be created and then it is the callers responsibility to commit the transaction.</param>
    public Creator(UIApplication uiApp, Autodesk.Revit.DB.Transaction trans)
    {
      if (uiApp == null)
        throw new ArgumentNullException();
      this.m_document = uiApp.ActiveUIDocument.Document;
      this.m_creation = uiApp.ActiveUIDocument.Document.Create;
      if (trans != null)
        this.m_trans = trans;
      else
        m_trans = new Autodesk.Revit.DB.Transaction(this.m_document);
      // A passed-in transaction that is already open is reused as it is; one not yet started,
      // whether passed in or new, is started here.
      if (!m_trans.HasStarted())
        m_trans.Start("Generic Creator Transaction");
    }

    public Autodesk.Revit.Creation.Document getDocumentCreator()
    {
      return this.m_creation;
    }

    public void newModelLine(XYZ start, XYZ end)
    {
      // Coincident end points would give a zero-length line, so the call returns without drawing
      // anything.
      if (start.IsAlmostEqualTo(end))
        return;
      Line curve = Line.CreateBound(start, end);
      if (curve == null)
        throw new Exception("Line creation failed");
      SketchPlane sp = this.newSketchPlanePassLine(curve);
      this.m_creation.NewModelCurve(curve, sp);
    }

    #region line helper
    private SketchPlane newSketchPlanePassLine(Line line)
    {
      // The plane's first axis is the line direction and the second comes from crossing it with an
      // up vector. For a line along (1,0,0), crossing with BasisX would give zero, so BasisY is
      // used instead and gives (0,0,1), a vertical plane holding the line.
      XYZ lineNorm = line.Direction.Normalize();
      XYZ up = XYZ.BasisX;
      if (lineNorm.IsAlmostEqualTo(up) || lineNorm.IsAlmostEqualTo(up.Negate()))
      {
        up = XYZ.BasisY;
      }
      XYZ perpendicular = lineNorm.CrossProduct(up).Normalize();
      // With its origin on the line and the line direction as a basis axis, the plane contains the
      // line, as NewModelCurve requires.
      Plane plane = Plane.CreateByOriginAndBasis(line.Origin, lineNorm, perpendicular);
      return SketchPlane.Create(this.m_document, plane);
    }
    #endregion

    #region members
    // The Document Creator
    private Autodesk.Revit.Creation.Document m_creation;
    // The target Document
    private Autodesk.Revit.DB.Document m_document;
    // The target Transaction
    private Autodesk.Revit.DB.Transaction m_trans;
    #endregion

  }
}

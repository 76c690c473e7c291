/*
 * Loads Revit family documents into project or other documents, opens families for editing, and
 * loads single family types by name. Each load path builds a private IFamilyLoadOptions handler
 * from a flags enum. Revit asks that handler what to do when the family already exists in the
 * target: whether to reload it and whether to overwrite parameter values of existing types. Bad
 * arguments throw before any Revit call, while exceptions from Revit are logged and returned as
 * null. editFamily raises the static FamilyEdited event after Revit opens a family document, so
 * subscribers see each family opened through that method.
 */
using System;

using Autodesk.Revit.DB;


namespace BrareRio.DBUtils
{
  public class FamilyDocumentManager
  {
    /// <summary>
    /// Each member is a separate bit (1, 2, 4, 8, 16), so options combine with |. The handler below
    /// reads only Reload and OverwriteExistingTypes.
    /// </summary>
    [Flags]
    public enum FamilyLoadOptions
    {
      Reload = 1 << 0x00,
      InitialLoad = 1 << 0x01,
      QueryOnReload = 1 << 0x02,
      QueryOnInitialReload = 1 << 0x03,
      OverwriteExistingTypes = 1 << 0x04
    }


    /// <summary>
    /// Callback object passed to Revit's LoadFamily calls. Revit invokes it when the family being
    /// loaded already exists in the target document.
    /// </summary>
    private class FamilyReloadHandler : IFamilyLoadOptions
    {
      private FamilyLoadOptions m_options;

      public FamilyReloadHandler(FamilyLoadOptions options)
      {
        m_options = options;
      }

      /// <summary>
      /// Returning true lets Revit load over the existing family, and returning false declines the
      /// load. familyInUse is ignored, so the decision is the same whether or not instances of the
      /// family exist.
      /// </summary>
      public Boolean OnFamilyFound(Boolean familyInUse, out Boolean overwriteParameterValues)
      {
        overwriteParameterValues = m_options.HasFlag(FamilyLoadOptions.OverwriteExistingTypes);

        if (m_options.HasFlag(FamilyLoadOptions.Reload))
          return true;
        else
          return false;
      }

      public Boolean OnSharedFamilyFound(Family sharedFamily, Boolean familyInUse, out FamilySource source, out Boolean overwriteParameterValues)
      {
        overwriteParameterValues = m_options.HasFlag(FamilyLoadOptions.OverwriteExistingTypes);
        // For a shared nested family that already exists, the copy in the project is kept as the
        // source. Only the parameter overwrite follows the options.
        source = FamilySource.Project;

        if (m_options.HasFlag(FamilyLoadOptions.Reload))
          return true;
        else
          return false;
      }
    }


    public FamilyDocumentManager()
    {
    }


    public Autodesk.Revit.DB.Family loadFamily(Document projectDocument, Document familyDocument)
    {
      if (projectDocument == null || familyDocument == null)
        throw new ArgumentNullException();

      // The target must be a project (non-family) document and the source must be a family
      // document. Swapping them throws ArgumentException.
      if (projectDocument.IsFamilyDocument || !familyDocument.IsFamilyDocument)
        throw new ArgumentException();

      try
      {
        // Reload plus OverwriteExistingTypes means an already loaded family is replaced and the
        // parameter values of its existing types are overwritten from the family document.
        FamilyReloadHandler reloadHandler = new FamilyReloadHandler(FamilyLoadOptions.Reload | FamilyLoadOptions.OverwriteExistingTypes);
        Family loadedFamily = familyDocument.LoadFamily(projectDocument, reloadHandler);
        return loadedFamily;
      }
      catch (Exception e)
      {
        // Any exception from Revit is logged and reported as null, so callers must check the
        // result.
        Application.Instance.logError("Error while loading family.", e);
        return null;
      }
    }


    public Autodesk.Revit.DB.Family loadFamily(Document projectDocument, String familyDocumentPath)
    {
      if (projectDocument == null || familyDocumentPath == null)
        throw new ArgumentNullException();

      // A null path has already thrown ArgumentNullException above. Here an empty or
      // whitespace-only path throws ArgumentException.
      if (projectDocument.IsFamilyDocument || String.IsNullOrWhiteSpace(familyDocumentPath))
        throw new ArgumentException();

      try
      {
        FamilyReloadHandler reloadHandler = new FamilyReloadHandler(FamilyLoadOptions.Reload | FamilyLoadOptions.OverwriteExistingTypes);

        Family loadedFamily = null;
        // When Revit returns false because nothing was loaded, the result is also null. The caller
        // cannot tell this apart from a logged exception.
        Boolean result = projectDocument.LoadFamily(familyDocumentPath, reloadHandler, out loadedFamily);
        if (result)
          return loadedFamily;
        else
          return null;
      }
      catch (Exception e)
      {
        Application.Instance.logError("Error while loading family.", e);
        return null;
      }
    }

    public delegate void FamilyEditedHandler(Autodesk.Revit.DB.Family family, Document familyDocument);
    public static event FamilyEditedHandler FamilyEdited;


    public Document editFamily(Document projectDocument, Autodesk.Revit.DB.Family family)
    {
      if (projectDocument == null || family == null)
        throw new ArgumentNullException();

      // In-place and non-editable families return null without throwing, unlike null arguments.
      if (family.IsInPlace || !family.IsEditable)
        return null;

      try
      {
        // Asserts that the project has no open transaction and is not read-only before EditFamily
        // opens the family document.
        Debug.rvt_assert(!projectDocument.IsModifiable && !projectDocument.IsReadOnly);

        Document document = projectDocument.EditFamily(family);
        // Subscribers are notified only when a document was returned. The null check skips raising
        // the event when nobody has subscribed.
        if (document != null && FamilyEdited != null)
          FamilyEdited(family, document);

        return document;
      }
      catch (Exception e)
      {
        Debug.rvt_assert(false);
        Application.Instance.logError("Failed to edit family.", e);
        return null;
      }
    }


    /// <summary>
    /// Same loading as loadFamily(Document, Document) but without checking document kinds, so the
    /// target may also be a family document.
    /// </summary>
    public Autodesk.Revit.DB.Family loadIntoDocument(Document targetDocument, Document familyToLoad)
    {
      if (targetDocument == null || familyToLoad == null)
        throw new ArgumentNullException();

      try
      {
        FamilyReloadHandler reloadHandler = new FamilyReloadHandler(FamilyLoadOptions.Reload | FamilyLoadOptions.OverwriteExistingTypes);
        Family loadedFamily = familyToLoad.LoadFamily(targetDocument, reloadHandler);
        return loadedFamily;
      }
      catch (Exception e)
      {
        Application.Instance.logError("Error while loading family.", e);
        return null;
      }
    }


    public Autodesk.Revit.DB.Family loadIntoDocument(Document targetDocument, String familyDocumentPath)
    {
      // Here an empty path throws ArgumentNullException rather than ArgumentException, and a
      // whitespace-only path is not rejected and reaches Revit.
      if (targetDocument == null || String.IsNullOrEmpty(familyDocumentPath))
        throw new ArgumentNullException();

      try
      {
        FamilyReloadHandler reloadHandler = new FamilyReloadHandler(FamilyLoadOptions.Reload | FamilyLoadOptions.OverwriteExistingTypes);

        Family loadedFamily = null;
        Boolean result = targetDocument.LoadFamily(familyDocumentPath, reloadHandler, out loadedFamily);
        if (result)
          return loadedFamily;
        else
          return null;
      }
      catch (Exception e)
      {
        Application.Instance.logError("Error while loading family.", e);
        return null;
      }
    }


    public FamilySymbol loadFamilySymbol(Document projectDocument, Document familyDocument, String symbolName)
    {
      if (projectDocument == null || familyDocument == null || symbolName == null)
        throw new ArgumentNullException();

      if (projectDocument.IsFamilyDocument || !familyDocument.IsFamilyDocument || String.IsNullOrWhiteSpace(symbolName))
        throw new ArgumentException();

      try
      {
        // Only Reload is set, so when the family exists the parameter values of its existing types
        // are kept.
        FamilyReloadHandler reloadHandler = new FamilyReloadHandler(FamilyLoadOptions.Reload);
        FamilySymbol loadedSymbol;
        // The type is loaded from the family document's file path, so changes not yet saved to
        // that file are not picked up.
        Boolean result = projectDocument.LoadFamilySymbol(familyDocument.PathName, symbolName, reloadHandler, out loadedSymbol);
        if (result)
          return loadedSymbol;
        else
          return null;
      }
      catch
      {
        // Unlike the other loaders, failures here are swallowed without logging.
        return null;
      }
    }
  }
}

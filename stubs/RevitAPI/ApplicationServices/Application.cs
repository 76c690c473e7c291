// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices.Application): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
  /// <summary>The host application's session: shared parameter file, creation factory, version.</summary>
  public class Application
  {
    public Application()
    {
      Create = new Autodesk.Revit.Creation.Application();
    }

    public Autodesk.Revit.Creation.Application Create { get; }

    /// <summary>The session's events, which the document raises.</summary>
    internal ControlledApplication ControlledApplication { get; set; }

    /// <summary>Path of the shared parameter file OpenSharedParameterFile reads.</summary>
    public string SharedParametersFilename { get; set; } = "";

    public DefinitionFile OpenSharedParameterFile() => DefinitionFile.Open(SharedParametersFilename);

    public string VersionNumber { get; set; } = "2023";
    public string Username { get; set; } = Environment.UserName;
    public LanguageType Language { get; set; } = LanguageType.English_USA;
    public bool IsStructuralAnalysisEnabled { get; set; } = true;
    /// <summary>The stand-in's library of assets.</summary>
    public List<Autodesk.Revit.DB.Visual.Asset> Assets { get; } = new List<Autodesk.Revit.DB.Visual.Asset>();
    public IList<Autodesk.Revit.DB.Visual.Asset> GetAssets(Autodesk.Revit.DB.Visual.AssetType assetType) => new List<Autodesk.Revit.DB.Visual.Asset>(Assets);

    /// <summary>No one is signed in to an online account: online entitlement checks find no user.</summary>
    public string LoginUserId => string.Empty;

    private readonly List<Document> m_documents = new List<Document>();

    public DocumentSet Documents
    {
      get
      {
        var set = new DocumentSet();
        foreach (Document document in m_documents)
          set.Insert(document);
        return set;
      }
    }

    /// <summary>The stand-in's way to make a new project document of this session, holding the 3D view type a project template has.</summary>
    public Document NewProjectDocument(UnitSystem unitSystem)
    {
      var document = new Document { Application = this };
      document.AddElement(new ViewFamilyType { Name = "3D View", ViewFamily = ViewFamily.ThreeDimensional });
      m_documents.Add(document);
      return document;
    }
  }
}

/*
 * Revit command around soil profile mapping for foundations. The command prepares the analysis
 * database and builds foundation exportables from the main system's elements. It then loads the
 * stored soil profile dialog data from the project dictionary and returns Succeeded. The private
 * helpers write a profile number to the soil profile shared parameter of isolated foundations, and
 * read or write the dialog data under one fixed dictionary key.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Exportables;
using BrareRio.DBUtils;
using BrareRio.DB;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
  [Transaction(TransactionMode.Manual)]
  class SoilProfileMappingCmd
    : AnalysisCommand
  {
    /// <summary>
    /// Holds one soil profile number and is stored as part of SoilProfileDialogData.
    /// </summary>
    public class SoilProfileData
    {
      public int BrarerioSoilProfileNumber { get; set; }
    }

    public class SoilProfileDialogData
    {
      public List<SoilProfileData> SoilProfiles { get; set; } = new List<SoilProfileData>();
      public bool ResetMapping { get; set; } = false;
    }

    protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
    {
      // The database is prepared for the active UI document, while the collection below uses
      // RevitDocument.
      var initializer = new ExportInitializer(cmdData.Application.ActiveUIDocument.Document);
      bool success = initializer.InitDatabase();
      if (!success)
      {
        return Result.Failed;
      }

      // collect all exportable elements
      var main_sys_collector = new MainSystemElementCollector(RevitDocument, true, false);
      var all_elements = main_sys_collector.collectElements();
      var factory = new FoundationExportablesFactory(RevitDocument);
      var exlist = factory.createExportables(all_elements);

      var dlgData = getSoilProfileData(RevitDocument);

      return Result.Succeeded;
    }

    /// <summary>
    /// Only IsolatedFoundation exportables are handled; any others in the collection are skipped.
    /// </summary>
    private void assignSoilProfile2Foundations(int sprf, ICollection<IExportable> footExp)
    {
      var sprfParam = new BrareRio.SharedParameter(this.RevitDocument, BrareRio.SharedParameter.Parameter.BrareRio_SoilProfile);
      // Without the shared parameter in the project, nothing is assigned.
      if (!sprfParam.exists())
      {
        return;
      }
      foreach (var fe in footExp)
      {
        if (fe is IsolatedFoundation)
        {
          IsolatedFoundation isolatedFoundation = (IsolatedFoundation)fe;
          var ffe = isolatedFoundation.Element;
          if (ffe != null)
          {
            var par = sprfParam.getElementParameter(ffe);
            if (par == null)
            {
              Application.Instance.logError("Assign Soil Profile: cannot retrieve Soil Profile parameter");
              // Stops at the first foundation whose parameter cannot be read, so later foundations
              // are left unchanged.
              return;
            }

            // The parameter is written only when it has no value or a different one, which avoids
            // needless changes to elements.
            if (!par.HasValue ||
                par.AsInteger() != sprf)
            {
              par.Set(sprf);
            }
          }
        }
      }
    }

    private SoilProfileDialogData getSoilProfileData(Document rvtDoc)
    {
      SoilProfileDialogData data = null;
      var dict = new ProjectDictionaryAccess(rvtDoc);
      // Uses the same dictionary key as setSoilProfileData, so both methods read and write the
      // same entry.
      dict.deserializeFromDictionary<SoilProfileDialogData>("BrareRio_FEA_SoilProfileData", out data);
      if (data == null)
      {
        data = new SoilProfileDialogData();
      }

      return data;
    }

    private void setSoilProfileData(Document rvtDoc, SoilProfileDialogData dlgData)
    {
      var dict = new ProjectDictionaryAccess(rvtDoc);
      dict.serializeToDictionary<SoilProfileDialogData>("BrareRio_FEA_SoilProfileData", dlgData);
    }

  }
}

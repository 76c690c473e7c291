/*
 * Shows and stores the assignment of Revit materials to analysis material numbers. The command
 * prepares the database, collects exportables from the main system, and lets ExportInitializer
 * fill in missing mappings inside a transaction group. It then reads the stored mapping table and
 * builds one dialog row per distinct material key, plus one row for reinforcement if any
 * exportable uses it. When the user confirms, it either deletes the table together with its
 * database materials, or rewrites the table from the dialog rows. Revit changes are committed only
 * when the storage call reports success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RevitProcess = BrareRio.Threading.RevitProcess;
using BrareRio.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Exportables;
using BrareRio.DBUtils;
using BrareRio.Revit.Supplements;

using static BrareRio.Revit.Supplements.FailureHandler;

namespace BrareRio.Analysis
{
  [Transaction(TransactionMode.Manual)]
  public class MaterialMappingCmd
    :
    AnalysisCommand
  {
    override protected Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
    {
      // Clears messages left over from an earlier run, so that notices such as default-material
      // creation refer to this run only.
      FailureHandler.ClearMessages();

      var initializer = new ExportInitializer(RevitDocument);
      if (!initializer.InitDatabase())
      {
        return Result.Failed;
      }

      // collect all exportable elements
      var main_sys_collector = new MainSystemElementCollector(RevitDocument, true, false);
      // The same exportable list feeds both the mapping initialization and the dialog rows, so
      // both see the same set of elements.
      var all_elements = main_sys_collector.collectElements();
      var factory = new StructuralExportablesFactory(RevitDocument);
      var exlist = factory.createExportables(all_elements);

      // The group is committed only when the initial mappings succeed; on failure, all changes
      // made by the initializer are undone.
      using (var trans = new TransactionGroup(RevitDocument))
      {
        trans.Start("Material mapping");
        if (initializer.InitMaterialMappings(exlist))
        {
          trans.Commit();
        }
        else
        {
          trans.RollBack();
        }
      }

      var dlgData = new MaterialMappingDlgData();

      // The work database is taken only after the active one has been checked and updated; if that
      // fails, the command throws instead of returning Failed.
      var sdb = CDBaseIntegration.CheckAndUpdateActiveSdb(RevitDocument) ? BrarerioDB.Instance(RevitDocument)?.Work : null;
      if (sdb == null)
      {
        throw new ArgumentNullException(nameof(sdb));
      }

      dlgData.cdbIndex = sdb.Index;

      MappedBrarerioMaterialDictionary mapped_materials =
        StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(RevitDocument)?.FirstOrDefault();
      // This is only an assertion. A missing mapping table ends the command below.
      Debug.rvt_assert(mapped_materials != null);
      if (mapped_materials == null)
      {
        return Result.Failed;
      }

      // In a workshared model, the owner and last editor of the stored mapping table are logged
      // before editing.
      if (RevitDocument.IsWorkshared)
      {
        var sid = new ElementId(mapped_materials.ElementId);
        var tti = WorksharingUtils.GetWorksharingTooltipInfo(RevitDocument, sid);
        Application.Instance.logMessage("Checkout status of material mapping table:\r\n" +
                                        $"\t\tOwner: {tti.Owner}\r\n" +
                                        $"\t\tLastChangedBy: {tti.LastChangedBy}");
      }

      int reinforcement_material_id = 0;
      System.Collections.Generic.IEnumerable<IExportableWithMaterial> exportable_with_materials =
        exlist.Where(exp => exp is IExportableWithMaterial).Cast<IExportableWithMaterial>();
      foreach (var ema in exportable_with_materials)
      {
        var key = ema.CreateUniqueMaterialKey();
        // Rows are unique by material key, and a key gets a row only if it is in the stored table,
        // so exportables without a stored mapping show no row.
        if (!dlgData.Materials.Any(
              it => it.MaterialKey == key))
        {
          if (mapped_materials.ContainsKey(key))
          {
            var item = new MaterialMappingDlgDataItem();
            item.MaterialKey = key;
            item.RevitMaterialName = ema.Material.Name;
            item.RevitDocumentName = ema.Material.Document.Title;
            item.BrarerioMaterialNumber = mapped_materials[key];

            dlgData.Materials.Add(item);
          }
        }

        // Checked for every exportable. The last positive id wins, but it
        // serves only as a flag below.
        if (ema.BrarerioReinforcementMaterialId > 0)
        {
          reinforcement_material_id = ema.BrarerioReinforcementMaterialId;
        }
      }

      // The reinforcement row comes from the table's ReinforcementMaterial entry, not from the
      // exportable's id, which only decides whether the row appears.
      if (reinforcement_material_id > 0)
      {
        Element material_element = RevitDocument.GetElement(mapped_materials.ReinforcementMaterial.Key);

        {
          var item = new MaterialMappingDlgDataItem();
          item.MaterialKey = mapped_materials.ReinforcementMaterial.Key;
          item.BrarerioMaterialNumber = mapped_materials.ReinforcementMaterial.Value;

          if (material_element != null)
          {
            item.RevitMaterialName = material_element.Name;
            item.RevitDocumentName = material_element.Document.Title;
          }
          else
          {
            // The Revit element may be absent; the row then keeps the stored key and number under
            // a fixed display name.
            item.RevitMaterialName = "Default Reinforcement Material";
          }

          dlgData.Materials.Add(item);
        }
      }

      var matDlg = new MaterialMappingDlg(dlgData);
      // foreign process and world machine must know this is a Revit window.
      RevitProcess.instance().setMainWindowAsOwner(matDlg);

      // MXP#949: save and restore window geometry.
      WPF.WindowPlacingManager.Instance.Manage(matDlg);

      // Cancelling skips all storage, but the command still returns Succeeded.
      if (matDlg.ShowDialog() == true)
      {
        using(var trans = new TransactionGroup(RevitDocument))
        {
          if (trans.Start("Configure Mapping of Materials") != TransactionStatus.Started)
          {
            return Result.Failed;
          }

          var commit_changes = false;
          // Database materials are deleted only when the table itself was deleted, and only
          // numbers above 0, because 0 marks an unmapped row.
          if (dlgData.ResetMapping)
          {
            commit_changes =
              StorableDataHelper<MappedBrarerioMaterialDictionary>.Delete(RevitDocument, mapped_materials);

            // destroy all material mappings
            foreach (var item in mapped_materials.Items)
            {
              if (commit_changes && item.Value > 0)
              {
                // delete in SDB
                sdb.del((int) KW_TYPE.WING_MAT, item.Value);
              }
            }

            if (commit_changes && mapped_materials.ReinforcementMaterial.Value > 0)
            {
              // delete in SDB
              sdb.del((int)KW_TYPE.WING_MAT, mapped_materials.ReinforcementMaterial.Value);
            }

            // flush deletion to SDB
            if (commit_changes)
            {
              // Deletions are flushed once, after all del calls.
              sdb.flush();
            }
          }
          else
          {
            // The table is rebuilt from the dialog rows; a row whose key matches the reinforcement
            // key updates that entry instead of the ordinary mappings.
            mapped_materials.ClearMappings();

            foreach (var item in dlgData.Materials)
            {
              if (item.MaterialKey == mapped_materials.ReinforcementMaterial.Key)
              {
                mapped_materials.ReinforcementMaterial = 
                  new System.Collections.Generic.KeyValuePair<string, int>(item.MaterialKey, item.BrarerioMaterialNumber);
              }
              else
              {
                mapped_materials.AddMapping(item.MaterialKey, item.BrarerioMaterialNumber);
              }
            }

            // The write result decides below whether the group is committed or rolled back.
            commit_changes =
              StorableDataHelper<MappedBrarerioMaterialDictionary>.WriteConditionally(RevitDocument, mapped_materials);
          }

          if (commit_changes)
          {
            trans.Commit();
          }
          else
          {
            trans.RollBack();
          }
        }
      }

      return Result.Succeeded;
    }
  }
}

/*
 * Moves BrareRio system data between a Revit document, the per-document working database returned
 * by BrarerioDB.Instance(doc).Work, and a .cdb file next to the project. InitBrarerioDatabase is
 * the shared copy routine, and the other methods call it in either direction:
 * CheckAndUpdateActiveSdb fills the working database from a file or from records stored in the
 * document, and UpdateCdbFromSdb writes it back to the file. StoreSdbToCdbDataInDocument and
 * RemoveCdbDataFromDocumentAndSdb save or clear the document copy, while the Check methods probe
 * files and report to the user through message boxes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.Analysis.Data;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Util;

namespace BrareRio
{
  public static class CDBaseIntegration
  {
    /// <summary>
    /// Clears keys 1, 2, 4, 14 and 173 in the target before copying them, so records the source
    /// lacks do not survive there; key 10, 0/99 to 0/101 and 200/6 are copied without a prior
    /// delete. A null material_ids copies all of key 1, otherwise only the listed ids. The result
    /// is always true once the copies return without throwing.
    /// </summary>
    public static bool InitBrarerioDatabase(ICdb source, ICdb target, IList<int> material_ids = null, IList<int> section_ids = null,
      bool skip_raw_and_interpolated_sections = false, bool skip_area_parameters = false)
    {
      target.del(1); 
      target.del(2);
      target.del(4);
      target.del(14);
      target.del(173);

      source.copy(target, 10);
      // Only ids above 1 are copied under 0/99, the same filter
      // CDBaseEntity.CreateAllForRevitDocumentFromCDB uses, so ids 0 and 1 are never taken from
      // the source.
      source.copy(target, 0, 99, (int id) => { return id > 1; });
      source.copy(target, 0, 100);
      source.copy(target, 0, 101);

      if (material_ids != null)
        source.copy(target, 1, material_ids);
      else
        source.copy(target, 1);
      source.copy(target, 2);
      source.copy(target, 4);
      source.copy(target, 14);
      source.copy(target, 173);
      if(!skip_area_parameters)
        source.copy(target, 200, 6);

      // Sections under key 9 are synced per id: target sections outside the wanted set are
      // deleted, then each wanted one is copied; e.g. target {1,2,3} and source {2,4} end as
      // {2,4}. With the skip flag, a raw or interpolated section present on both sides keeps the
      // target's version, since it is neither deleted nor copied.
      HashSet<int> src_section_ids = (section_ids == null ? source.GetKeysForKwh(9) : new HashSet<int>(section_ids));
      foreach(int id in target.GetKeysForKwh(9))
      {
        if(!src_section_ids.Contains(id))
          target.del(9, id);
      }
      foreach (int id in src_section_ids)
      {
        if (skip_raw_and_interpolated_sections)
        {
          CrossSectionHelper.SectionType section_type = CrossSectionHelper.GetSectionType(source.Index, id);
          switch (section_type)
          {
            case CrossSectionHelper.SectionType.Raw: continue;
            case CrossSectionHelper.SectionType.Interpolated: continue;
          }
        }
        source.copy(target, 9, id);
      }

      return true;
    }

    /// <summary>
    /// Returns true at once when the file exists; otherwise asks the user, and on consent only
    /// makes sure the file's folder exists, creating it if needed, without creating the file. False
    /// means the user declined or the folder could not be created.
    /// </summary>
    public static bool CheckCdbExistsAskUser(string cdbpath)
    {
      if (File.Exists(cdbpath))
      { return true; }

      if (MessageBox.criticalwarning($"STR_WARNING", string.Format(LocalResources.Instance.GetString("FEAX_WARNING_MISSING_SYSTEM_DATA_FOR_CALCULATION"), Path.GetFileNameWithoutExtension(cdbpath))))
      {
        DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(cdbpath));
        if (!di.Exists)
        {
          di.Create();
          di.Refresh();
          if (!di.Exists)
          {
            MessageBox.warning(string.Format(LocalResources.Instance.GetString("FEAX_WARNING_DIRECTORY_INACCESSIBLE"), di.FullName));
            return false;
          }
        }
        return true;
      }

      return false;
    }

    /// <summary>
    /// Usable means a non-blank path to an existing file that opens without error and reports
    /// system info data; an exception counts as unusable. On failure the error names the file and
    /// appends special_order, or the default analyse instruction when it is blank.
    /// </summary>
    public static bool CheckUsabilityOfCdbNotifyUser(string cdbpath, string special_order = null)
    {
      bool ok = false;
      try
      {
        ok = !string.IsNullOrWhiteSpace(cdbpath);
        if (ok) ok = File.Exists(cdbpath);
        if (ok)
        {
          using (FileCdb cdb = new FileCdb())
          {
            ok = cdb.open(cdbpath) == CdbError.no_error;
            if (ok) ok = cdb.hasSystemInfoData();
          }
        }
      }
      catch(Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        ok = false;
      }

      if (!ok)
      {
        StringBuilder strb = new StringBuilder(string.Format(LocalResources.Instance.GetString("FEAX_WARNING_MISSING_SYSTEM_DATA"), Path.GetFileNameWithoutExtension(cdbpath)));
        if(string.IsNullOrWhiteSpace(special_order))
          strb.AppendLine().Append(LocalResources.Instance.GetString("FEAX_WARNING_MISSING_SYSTEM_ORDER_ANALYSE"));
        else
          strb.AppendLine().Append(special_order);
        MessageBox.error(strb.ToString());
      }
      return ok;
    }

    /// <summary>
    /// True only when at least one load case read through AnalysisModel reports
    /// ContainsAnalysisResults, so an empty load case list counts as no results. Every false
    /// outcome, exceptions included, shows an abort message naming the file.
    /// </summary>
    public static bool CheckCdbContainsAnalysisResults(string source_db)
    {
      bool ok = !string.IsNullOrWhiteSpace(source_db);
      try
      {
        if (ok) ok = File.Exists(source_db);
        if (ok)
        {
          using (FileCdb cdb = new FileCdb())
          {
            ok = cdb.open(source_db) == CdbError.no_error;
            if (ok)
            {
              AnalysisModel analysis = new AnalysisModel(cdb.Index);
              AnalysisResultReader ard = analysis.Result;
              ok = ard.GetLoadCases().Any(lc => lc.ContainsAnalysisResults);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        ok = false;
      }
      if (!ok)
      {
        MessageBox.abort(string.Format(LocalResources.Instance.GetString("STR_WARNING_NO_LOADS_IN_DATA_SOURCE"), Path.GetFileNameWithoutExtension(source_db)));
      }
      return ok;
    }

    /// <summary>
    /// Fills the working database by preference: an existing .sdb means nothing to do; then, when
    /// IsFeax and force_rvt_content is off, the .cdb, converted from a .brarerio project if absent;
    /// last, the records stored in the document. False comes from no path, no folder and no stored
    /// records, no basic license, or an exception; otherwise true, even when no source supplied
    /// data.
    /// </summary>
    public static bool CheckAndUpdateActiveSdb(Document doc, bool force_rvt_content = false)
    {
      try
      {
        string cdbpath = Application.Instance.MainSystemPathNamePreview(doc);
        if (string.IsNullOrEmpty(cdbpath)) return false;

        DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(cdbpath));
        if (!di.Exists && !StorableDataHelper<CDBaseEntity>.Read(doc).Any())
        {
          return false;
        }
        else if(!di.Exists)
        {
          cdbpath = Application.Instance.MainSystemPathName(doc);
        }
        else if(!force_rvt_content && File.Exists(Path.ChangeExtension(cdbpath, "sdb")))
        {
          // force_rvt_content skips this shortcut so the document's records are reloaded even when
          // an .sdb already exists.
          return true;
        }

        string license = string.Empty;
        if (!LicenseManagerLocal.CheckBasicLicense())
        {
          Application.Instance.logError("Failed to acquire GENF license");
          return false;
        }

        if (!force_rvt_content && Application.Instance.IsFeax)
        {
          string cddpath = Path.ChangeExtension(cdbpath, "brarerio");
          // A .brarerio project is converted to a .cdb only when no .cdb exists yet, so an
          // existing .cdb is never replaced.
          if(!File.Exists(cdbpath) && File.Exists(cddpath))
            SSDInitializer.initializeCdbFromBrarerio(cddpath, cdbpath);

          if (File.Exists(cdbpath))
          {
            using (FileCdb tmpcdb = new FileCdb())
            {
              if (tmpcdb.open(cdbpath) == CdbError.no_error)
              {
                // The file is upgraded in place before its data is read; a failed upgrade is only
                // logged and control falls through to the document records.
                CdbUpgradeResult rc = BrarerioCdbInitializer.CheckAndUpgrade(tmpcdb);
                if (rc == CdbUpgradeResult.Failed)
                {
                  Application.Instance.logError("CheckAndUpdateActiveSdb: Failed to upgrade existing cdb or .brarerio project");
                }
                else
                {
                  DllInitializer.InitUnitContext(tmpcdb.Index);
                  ICdb cdb = BrarerioDB.Instance(doc)?.Work;
                  // Returning here keeps the document records from also being exported on top of
                  // the file's data.
                  if (cdb != null && cdb.isOpen() && CDBaseIntegration.InitBrarerioDatabase(tmpcdb, cdb))
                  {
                    Application.Instance.logDebug("CheckAndUpdateActiveSdb: Initialized sdb from .cdb or .brarerio in project folder.");
                    return true;
                  }
                }
              }
            }
          }
        }

        // Records are written into the working database first and upgraded there afterwards; a
        // failed upgrade is logged and the unit context is then left unset.
        List<CDBaseEntity> entities = StorableDataHelper<CDBaseEntity>.Read(doc);
        if (entities?.Count() > 0)
        {
          ICdb cdb = BrarerioDB.Instance(doc)?.Work;
          if (cdb != null && cdb.isOpen() && CDBaseEntity.ExportToCDB(cdb, entities))
          {
            Application.Instance.logDebug("CheckAndUpdateActiveSdb: Initialized sdb from " + entities.Count + " items in Revit Document.");
            CdbUpgradeResult rc = BrarerioCdbInitializer.CheckAndUpgrade(cdb);
            if (rc == CdbUpgradeResult.Failed)
            {
              Application.Instance.logError("CheckAndUpdateActiveSdb: Failed to upgrade BrareRio data from Revit Document. All BrareRio data in the project should be renewed.");
            }
            else
            {
              DllInitializer.InitUnitContext(cdb.Index);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Copies the working database back into the existing .cdb, skipping raw and interpolated
    /// sections, while file sections absent from the working database are deleted. A missing
    /// project folder counts as nothing to do and returns true; a closed working database, missing
    /// .cdb or missing license return false.
    /// </summary>
    public static bool UpdateCdbFromSdb(Document doc)
    {
      try
      {
        string cdbpath = Application.Instance.MainSystemPathNamePreview(doc);
        if (string.IsNullOrEmpty(cdbpath)) return false;

        DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(cdbpath));
        if (!di.Exists) return true;

        ICdb cdb = BrarerioDB.Instance(doc)?.Work;
        bool open = cdb?.isOpen() ?? false;
        if (!open) return false;

        if(!File.Exists(cdbpath)) return false;

        string license = string.Empty;
        if (!LicenseManagerLocal.CheckBasicLicense())
        {
          Application.Instance.logError("Failed to acquire GENF license");
          return false;
        }
    
        using (FileCdb tmpcdb = new FileCdb())
        {
          if (tmpcdb.open(cdbpath) == CdbError.no_error)
            return CDBaseIntegration.InitBrarerioDatabase(cdb, tmpcdb, null, null, true);
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return false;
      }
      return true;
    }
    
    /// <summary>
    /// Requires an .sdb beside the project path and an open working database; the stored list is
    /// merged with the database by UpdateFromCDB before being written back.
    /// </summary>
    public static bool StoreSdbToCdbDataInDocument(Document doc)
    {
      try {
        string cdbpath = Application.Instance.MainSystemPathNamePreview(doc);
        if (string.IsNullOrEmpty(cdbpath)) return false;

        string sdbpath = Path.ChangeExtension(cdbpath, "sdb");
        FileInfo fi = new FileInfo(sdbpath);
        if (!fi.Exists) return false;

        ICdb cdb = BrarerioDB.Instance(doc)?.Work;
        if (cdb == null || !cdb.isOpen())
          return false;

        List<CDBaseEntity> entities = StorableDataHelper<CDBaseEntity>.Read(doc);
        CDBaseEntity.UpdateFromCDB(cdb, entities);

        // Revit reports IsModifiable while a transaction is open, so the write happens only
        // outside any transaction on a writable document; otherwise the merged list is discarded
        // and false returned.
        if (!doc.IsModifiable && !doc.IsReadOnly)
        {
          StorableDataHelper<CDBaseEntity>.Write(doc, entities);
        }
        else
        {
          Debug.rvt_assert(false, "Could not store cdb data to document because document is readonly or a outer transaction is open!");
          return false;
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// All four kinds of stored data are removed in one undoable transaction before the matching
    /// working-database keys are cleared.
    /// </summary>
    public static bool RemoveCdbDataFromDocumentAndSdb(Document doc)
    {
      bool bOk = true;
      try
      {
        using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(doc, "Designation in Undo"))
        {
          if (trans.Start() == Autodesk.Revit.DB.TransactionStatus.Started)
          {
            var entities = StorableDataHelper<CDBaseEntity>.Read(doc);
            if (entities != null && StorableDataHelper<CDBaseEntity>.Delete(doc, entities))
            {
              Application.Instance.logMessage(string.Format("Removed {0} CDBase entries from Revit Document.", entities.Count));
            }

            var material_mappings = StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(doc);
            if (material_mappings != null && StorableDataHelper<MappedBrarerioMaterialDictionary>.Delete(doc, material_mappings))
            {
              Application.Instance.logMessage(string.Format("Removed {0} Material Mapping entries from Revit Document.", material_mappings.Count));
            }

            var section_mappings = StorableDataHelper<MappedBrarerioSectionDictionary>.Read(doc);
            if (section_mappings != null && StorableDataHelper<MappedBrarerioSectionDictionary>.Delete(doc, section_mappings))
            {
              Application.Instance.logMessage(string.Format("Removed {0} Section Mapping entries from Revit Document.", section_mappings.Count));
            }

            var load_nature_mappings = StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Read(doc);
            if (load_nature_mappings != null && StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Delete(doc, load_nature_mappings))
            {
              Application.Instance.logMessage(string.Format("Removed {0} Load Nature Mapping entries from Revit Document.", load_nature_mappings.Count));
            }

            // A failed commit is rolled back and the working database left as is; if Start itself
            // fails, bOk stays true and the keys are still cleared.
            bOk = trans.Commit() == Autodesk.Revit.DB.TransactionStatus.Committed;
            if (!bOk) trans.RollBack();
          }
        }
        ICdb cdb = BrarerioDB.Instance(doc)?.Work;
        if (bOk && cdb != null)
        {
          cdb.del(10);
          cdb.del(0, 99);
          cdb.del(0, 100);
          cdb.del(0, 101);
          cdb.del(1);
          cdb.del(2);
          cdb.del(4);
          cdb.del(9);
          cdb.del(14);
          cdb.del(173);
        }
      }
      catch (Exception ex)
      {
        string e = $"Exception: {ex.Message}\nSource: {ex.Source}\nTrace: {ex.StackTrace}";
        Debug.rvt_assert(false, e);
        Application.Instance.logError(e);
        return false;
      }
      return bOk;
    }

    /// <summary>
    /// Saves key 10 and section 9/csId into a temp scratch file named from the source file's stem
    /// and the id, e.g. model.cdb with csId 5 gives modelCS5_scratch.cdb. An older scratch file is
    /// deleted first; RestoreCSTemporary must derive the same name.
    /// </summary>
    public static void StoreCSTemporary(ICdb source, int csId)
    {
      string cspath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(source.getPath()) + "CS" + csId.ToString() +"_scratch.cdb");
      FileInfo fi = new FileInfo(cspath);
      if (fi.Exists) fi.Delete();
      using (FileCdb cs = new FileCdb())
      {
        if (cs.open(cspath) == CdbError.no_error)
        {
          source.copy(cs, 10);
          source.copy(cs, 9, csId);
        }
      }
    }

    /// <summary>
    /// With yesno true the section is copied back only if the scratch file opens and holds 9/csId;
    /// with false nothing is copied. The file is deleted either way, and the result is whether it
    /// existed, narrowed under yesno to whether the section was found.
    /// </summary>
    public static bool RestoreCSTemporary(ICdb cdb, int csId, bool yesno)
    {
      string cspath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(cdb.getPath()) + "CS" + csId.ToString() + "_scratch.cdb");
      FileInfo fi = new FileInfo(cspath);
      bool exists = fi.Exists;
      if (exists)
      {
        if (yesno)
        {
          using (FileCdb cs = new FileCdb())
          {
            exists = cs.open(cspath) == CdbError.no_error;
            if (exists) exists = cs.exists(9, csId);
            if (exists)
              cs.copy(cdb, 9, csId);
          }
        }
        fi.Delete();
      }
      return exists;
    }
  }
}

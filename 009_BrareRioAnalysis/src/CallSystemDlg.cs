using System;
using System.Collections.Generic;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.DB;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    /// <summary>
    /// create the system
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CallSystemDlg : AnalysisCommand
    {
        // command main implementation
        protected override Autodesk.Revit.UI.Result subExecute(Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // get the system file based on the active document
            string sPath = BrareRio.Application.Instance.MainSystemPathName(RevitUIApplication.ActiveUIDocument.Document);
            if (CheckAndNotify.IsInvalidPathName(sPath))
                return Autodesk.Revit.UI.Result.Failed;

            // The database name is the system path without its extension, e.g.
            // "C:\work\bridge.brarerio" gives "C:\work\bridge".
            string cdb_name = Path.Combine(Path.GetDirectoryName(sPath), Path.GetFileNameWithoutExtension(sPath));
            SystemDialog dlg = new SystemDialog();
            // The Revit main window owns the dialog.
            IntPtr parent = cmdData.Application.MainWindowHandle;

            // if active document is the corresponding system
            if (sPath == BrareRio.Application.Instance.MainSystemPathName(RevitDocument))
            {
                // work with the opened active database
                ICdb active_db = BrarerioDB.Instance(this.RevitDocument)?.Work;
                if (active_db == null)
                {
                    BrareRio.Application.Instance.logError("No valid CDB found for the current model. Please rebuild the model.");
                    return Autodesk.Revit.UI.Result.Failed;
                }

                // The hashes are taken before the dialog opens, so edits can be detected by
                // comparing them afterwards.
                var cur_info = CallSystemDlg.GetSystemInfoHashFromCdb(active_db);

                // show the UI
                bool success = dlg.execute(cdb_name, active_db.Index, parent);
                if (!success)
                    return Autodesk.Revit.UI.Result.Cancelled;

                // something changed in the UI...
                var new_info = CallSystemDlg.GetSystemInfoHashFromCdb(active_db);
                // Both hashes must be unchanged for this to count as no change. The return then
                // leaves the stored entities and the unit context as they were.
                if (new_info.cdbu1 == cur_info.cdbu1 && new_info.cdbu2 == cur_info.cdbu2)
                {
                    // no change
                    return Autodesk.Revit.UI.Result.Cancelled;
                }

                // update the StorableData entities from the given system file
                CallSystemDlg.RenewSystemInfoFromCdb(this.RevitDocument, active_db);

                // after we made changes to cdbu1, cdbu2 and all materials we reinit the unit context
                // this is the only place where we can make this change apart from the unlikely even where the cdb changes on the disk...
                BrareRio.DllInitializer.InitUnitContext(active_db.Index);
            }
            else
            {
                // work with a closed database instance
                using (FileCdb exportdb = new FileCdb())
                {
                    // This database is opened only for the dialog, and the using block disposes
                    // it.
                    CdbError loaderr = exportdb.open(cdb_name);
                    BrareRio.Debug.rvt_assert(loaderr == CdbError.ncNoError);
                    if (loaderr == CdbError.ncNoError)
                    {
                        bool success = dlg.execute(cdb_name, exportdb.getIndex(), parent);
                        if (!success)
                            return Autodesk.Revit.UI.Result.Cancelled;

                        // The edits are flushed and the database closed only after OK. On cancel,
                        // the using block disposes it without this flush.
                        exportdb.flush();
                        loaderr = exportdb.close();
                        BrareRio.Debug.rvt_assert(loaderr == CdbError.ncNoError);
                    }
                }
            }

            // OK - all fine
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        // get labels cdbu1 & cdbu2 hash values from the given database
        private static (string cdbu1, string cdbu2) GetSystemInfoHashFromCdb(ICdb db)
        {
            // If no entity with that KWL exists, the hash stays empty. An entry missing both
            // before and after therefore compares equal.
            string cdbu1_hash = string.Empty;
            string cdbu2_hash = string.Empty;

            // Only entities read with key 10 are hashed: KWL 0 feeds cdbu1 and KWL 1 feeds cdbu2.
            // If several share a KWL, the last one wins.
            var system_info_storables = CDBaseEntity.CreateFromCDB(db, 10);
            foreach(var it in system_info_storables)
            {
                // get the md5 value
                if(it.KWL == 0)
                {
                     cdbu1_hash = HashValueHelper.ComputeMD5HashValueString(it._rawData);
                }
                if (it.KWL == 1)
                {
                    cdbu2_hash = HashValueHelper.ComputeMD5HashValueString(it._rawData);
                }
            }

            // return the hash values
            return (cdbu1_hash, cdbu2_hash);
        }

        // update the system info entities from the given database
        private static void RenewSystemInfoFromCdb(Document doc, ICdb db)
        {
            var storage = StorableDataHelper<CDBaseEntity>.Read(doc);
            // Only KWH 10 entities are collected. The old ones stay in the list while marked, so
            // one Write both removes them and adds the fresh set.
            List<CDBaseEntity> storables = storage.FindAll(e => e.KWH == 10);

            // mark all system info entities for removal
            storables.ForEach(e => e.MarkForRemoval());

            // add back all system info entities from db
            storables.AddRange(CDBaseEntity.CreateFromCDB(db, 10));

            StorableDataHelper<CDBaseEntity>.Write(doc, storables);
        }
    }
}

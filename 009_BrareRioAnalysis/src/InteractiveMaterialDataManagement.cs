/*
 * Manages the material records of a database handle tied to a Revit document for an interactive
 * UI: it lists, creates, edits, deletes, imports from another .cdb file and checks which materials
 * are in use. A feasibility flag is computed once in the constructor, and the public methods
 * return empty or false results when it is false. Dialog edits and deletions are followed by a
 * flush before the store is read again. Deletion also removes the deleted numbers from a material
 * mapping stored in the Revit document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

using BrareRio.DB;
using static BrareRio.Debug;
using BrareRio.DBUtils;
using static BrareRio.ResourceProvider;
using BrareRio.Threading;
using BrareRio.WPF;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;

using RevitApplication = Autodesk.Revit.ApplicationServices.Application;
using RevitDocument = Autodesk.Revit.DB.Document;


namespace BrareRio.Analysis
{
    public class InteractiveMaterialDataManagement : IMaterialsManagement
    {
        private ICdb _cdb;
        private readonly Window _parent;
        private RevitDocument _doc;
        private bool _isFeasible;


        public InteractiveMaterialDataManagement(Window parent, ICdb cdb, RevitDocument doc)
        {
            _parent = parent;
            _cdb = cdb;
            _doc = doc;
            // Feasibility needs a document, a handle with a positive Index and system info data.
            // It is evaluated only here, so later changes to the handle are not seen.
            _isFeasible = (_doc != null && _cdb != null && _cdb.Index > 0 && CdbHelper.hasSystemInfoData(_cdb));
        }


        public IEnumerable<(int Number, string Name)> ListMaterials()
        {
            if (!_isFeasible)
                return new List<(int id, string name)>();

            var materials = GetAllMaterialsFromCdb(_cdb.Index);
            // ToList returns a snapshot, so later database changes do not alter what the caller
            // holds.
            return materials.Select(i => (i.Key, i.Value.Designation)).ToList();
        }


        public bool CreateMaterial(out int number, out string name)
        {
            // The outputs are set first so they hold 0 and an empty string on every false return.
            number = 0;
            name = string.Empty;

            if (!_isFeasible || _parent == null)
                return false;

            // EnsureHandle creates the Win32 handle even if the WPF window was never shown, so the
            // native dialog always gets an owner handle.
            var parent_hwnd = new WindowInteropHelper(_parent).EnsureHandle();
            // A positive number means the dialog stored a new record. Zero or less is treated as
            // no material created.
            number = NativeMaterialDialogs.CreateNewMaterial(parent_hwnd, _cdb.Index);
            if (number > 0)
            {
                // Flush before opening the reader, so the reader on the same index reads the
                // stored record.
                _cdb.flush();
                Material newMat = null;
                using (var materialReader = new MaterialReader(_cdb.Index))
                {
                    newMat = materialReader.ReadMaterial(number);
                }

                // Here number stays positive while the method still returns false.
                if (newMat == null)
                    return false;

                name = newMat.Designation;
                return true;
            }

            return false;
        }


        /// <summary>
        /// An invalid number or a failed delete clears success but does not stop the loop. For
        /// example, [3, 0, 5] with both deletes succeeding returns false.
        /// </summary>
        public bool DeleteMaterials(IEnumerable<int> numbers)
        {
            if (!_isFeasible)
                return false;

            bool success = true;
            foreach (var number in numbers)
            {
                if (number < 1)
                {
                    success = false;
                    continue;
                }

                // The first argument 1 is the same value passed to CdbHelper.copy during import.
                success &= _cdb.del(1, number) == CdbError.SUCCESS;
            }
            _cdb.flush();

            // The mapping is optional. With no stored entry, only the database deletions happen.
            var mapped_materials = StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(_doc)?.FirstOrDefault();
            if (mapped_materials != null)
            {
                // purge the dictionary
                foreach (var number in numbers)
                {
                    // cardinality does not matter - remove all occurrences
                    var idsToRemove = mapped_materials.Items
                        .Where(i => i.Value == number)
                        .Select(i => i.Key)
                        .ToList();

                    // The keys are collected into a list first, so the mapping is not modified
                    // while its Items are enumerated.
                    idsToRemove.ForEach(i =>
                    {
                        mapped_materials.Remove(i);
                    });
                }

                // The purge covers every given number, including ones whose delete failed or that
                // were below 1. The numbers sequence is enumerated a second time here.
                StorableDataHelper<MappedBrarerioMaterialDictionary>.Write(_doc, mapped_materials);
            }

            return success;
        }


        /// <summary>
        /// name is changed only on a true return.
        /// </summary>
        public bool EditMaterial(int number, ref string name)
        {
            if (!_isFeasible || _parent == null)
                return false;

            if (number < 1)
                return false;

            // The material is read first, so an unknown number fails before any dialog opens.
            Material mat = null;
            using (var materialReader = new MaterialReader(_cdb.Index))
            {
                mat = materialReader.ReadMaterial(number);
            }
            if (mat == null)
                return false;

            var parent_hwnd = new WindowInteropHelper(_parent).EnsureHandle();
            // The dialog's result is ignored. Success is judged by re-reading the record after the
            // flush, so a cancelled edit still returns true with the current designation.
            NativeMaterialDialogs.EditMaterial(parent_hwnd, _cdb.Index, number);
            _cdb.flush();

            Material updatedMat = null;
            using (var materialReader = new MaterialReader(_cdb.Index))
            {
                updatedMat = materialReader.ReadMaterial(number);
            }
            if (updatedMat == null)
                return false;

            name = updatedMat.Designation;
            return true;
        }


        /// <summary>
        /// Returns true when the user cancels either dialog or selects nothing. False means a
        /// validation failure, an open failure, no materials in the source, or an exception.
        /// </summary>
        public bool ImportMaterial()
        {
            if (!_isFeasible || _parent == null)
                return false;

            try
            {
                // The last used import folder is stored in the registry. If it is blank or
                // missing, the user's Personal folder is used.
                string directory = Registry.readBrarerioConfigurationKey(RevitAddin.DataMgt, "DataMgtImportPath");
                if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
                    directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                var fileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Title = LocalResources.Instance.GetString("OPEN_CDB_IMPORT_MATERIAL_DLG_TITLE"),
                    Filter = LocalResources.Instance.GetString("STR_BRARERIO_DATABASE") + " (*.cdb)|*.cdb",
                    FilterIndex = 1,
                    DefaultExt = ".cdb",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    InitialDirectory = directory,
                    Multiselect = false
                };

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fileDialog.FileName))
                {
                    var fileInfo = new FileInfo(fileDialog.FileName);
                    if (!fileInfo.Exists)
                    {
                        MessageBox.abort("WARNING_FILE_NOT_FOUND");
                        return false;
                    }

                    // The folder is remembered before the extension check, so a rejected file
                    // still updates it.
                    Registry.writeBrarerioConfigurationKey(RevitAddin.DataMgt, "DataMgtImportPath", fileInfo.DirectoryName);

                    // The comparison is case-sensitive, so a file ending in ".CDB" is rejected.
                    if (fileInfo.Extension != ".cdb")
                    {
                        MessageBox.abort("WARNING_WRONG_FILE_TYPE");
                        return false;
                    }

                    Dictionary<int, Material> source_materials = null;
                    // The source is opened only to list its materials and is closed again before
                    // the selection dialog. It is reopened for the copy.
                    using (ICdb sourceCDB = new FileCdb())
                    {
                        if (sourceCDB.open(fileInfo.FullName) != CdbError.SUCCESS)
                        {
                            MessageBox.abort("MSG_OPEN_CDB_FAILED");
                            return false;
                        }

                        source_materials = GetAllMaterialsFromCdb(sourceCDB.Index);
                    }

                    // GetAllMaterialsFromCdb returns an empty dictionary on a reader error too, so
                    // that case also shows as no material.
                    if (source_materials?.Count == 0)
                    {
                        MessageBox.warning("MSG_CDB_CONTAINS_NO_MATERIAL");
                        return false;
                    }

                    var materialAsset = new List<(int id, string name)>();
                    source_materials.ForEach(i =>
                    {
                        materialAsset.Add((i.Key, i.Value.Designation));
                    });

                    var materialStock = new List<(int id, string name)>();
                    GetAllMaterialsFromCdb(_cdb.Index).ForEach(i =>
                    {
                        materialStock.Add((i.Key, i.Value.Designation));
                    });

                    // The dialog fills this list in place with (source, target) number pairs. The
                    // list is read only after ShowDialog returns.
                    var selection = new List<(int source, int target)>();
                    var dlg = new ImportCdbDataSelectionDlg(materialAsset, materialStock, selection);

                    dlg.Title = LocalResources.Instance.GetString("IMPORT_MATERIAL_DLG_TITLE");
                    RevitProcess.instance().setMainWindowAsOwner(dlg);

                    WindowPlacingManager.Instance.Manage(dlg);
                    if (dlg.ShowDialog() == true && selection.Count > 0)
                    {
                        using (ICdb sourceCDB = new FileCdb())
                        {
                            // If reopening fails, nothing is copied and the method still returns
                            // true.
                            if (sourceCDB.open(fileInfo.FullName) == CdbError.SUCCESS)
                            {
                                selection.ForEach(s =>
                                {
                                    CdbHelper.copy(sourceCDB, _cdb, 1, s.source, s.target);
                                });
                                _cdb.flush();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is reported through rvt_assert and turns into false.
                rvt_assert(false, "Exception during ImportMaterial: \n" + e.Message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// complaints has one slot per input number. Slots for materials in use stay null. Empty
        /// input returns true before feasibility is checked.
        /// </summary>
        public bool ValidateMaterials(int[] numbers, out string[] complaints)
        {
            complaints = new string[numbers.Length];
            if (numbers.Length == 0)
                return true;

            if (!_isFeasible)
            {
                // When the system is not set up, every slot gets the same complaint.
                var complaint = LocalResources.Instance.GetString("FEAX_ALERT_SYSTEM_NOT_PROPERLY_EXPORTED");
                for (int i = 0; i < complaints.Length; ++i)
                    complaints[i] = complaint;
                return false;
            }

            // Collect materials in use
            bool success = true;

            // - in loading settings
            var mapped_materials = StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(_doc)?.FirstOrDefault();

            // - in prestressing processor
            var unusedComplaint = LocalResources.Instance.GetString("MSG_MATERIAL_UNUSED");

            List<int> material_numbers_in_ps = null;
            using (var psReader = new PrestressingSystemReader(_cdb.Index))
            {
                var ps_systems = psReader.ReadSystems();
                material_numbers_in_ps = ps_systems.Select(s => s.SteelMaterialNumber).Distinct().ToList();
            }

            // - in cross-section properties
            var crossSections = CrossSectionDictionary.CreateFromCdb(_cdb.Index);

            for (int i = 0, ie = numbers.Length; i < ie; ++i)
            {
                // The checks run in order from cheapest to broadest: mapped values, the mapped
                // reinforcement material, prestressing steel, then cross-section materials. The
                // first match stops the search.
                bool isInUse = mapped_materials?.Items.Values.Contains(numbers[i]) == true;
                if (!isInUse)
                    isInUse = (mapped_materials?.ReinforcementMaterial.Value ?? 0) == numbers[i];

                if (!isInUse && material_numbers_in_ps != null)
                    isInUse = material_numbers_in_ps.Contains(numbers[i]);

                if (!isInUse && crossSections != null && crossSections.Count > 0)
                {
                    // The number is copied into a local so the lambda captures a plain value.
                    int id = numbers[i];
                    isInUse = crossSections.Values.Any(cs =>
                            cs.IdMaterial == id ||
                            cs.IdReinforcementMaterial == id ||
                            cs.IdShearReinforcementMaterial == id);
                }

                if (!isInUse)
                {
                    complaints[i] = unusedComplaint;
                    // success only moves from true to false. For example, [4, 7] with only 4
                    // mapped gives complaints [null, unused message] and returns false.
                    if (success)
                        success = false;
                }
            }

            return success;
        }


        /// <summary>
        /// Returns an empty dictionary for an index below 1 or on any error. Materials that read as
        /// null are skipped.
        /// </summary>
        private static Dictionary<int, Material> GetAllMaterialsFromCdb(int cdb_index)
        {
            var res = new Dictionary<int, Material>();
            if (cdb_index < 1)
                return res;

            try
            {
                var materialList = new List<(int id, Material mat)>();
                using (var materialReader = new MaterialReader(cdb_index))
                {
                    var ids = materialReader.GetMaterialNumbers();
                    foreach (var id in ids)
                    {
                        var mat = materialReader.ReadMaterial(id);
                        if (mat != null)
                            materialList.Add((id, mat));
                    }
                }
                // Entries are inserted in ascending number order. A duplicate number would make
                // Add throw, which the catch turns into an empty result.
                materialList.OrderBy(i => i.id).ForEach(i =>
                {
                    res.Add(i.id, i.mat);
                });
            }
            catch (Exception e)
            {
                // The partial result is cleared, so callers never get a half-filled dictionary.
                res.Clear();
                rvt_assert(false, "Exception during gathering all materials from cdb:\n" + e.Message);
            }

            return res;
        }
    }
}

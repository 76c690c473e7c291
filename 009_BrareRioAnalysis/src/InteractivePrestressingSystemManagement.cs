/*
 * Manages prestressing systems stored in an open database by handing creation and editing to
 * native dialogs, importing systems from another .cdb file through a selection dialog, deleting by
 * number and validating a system's steel material. Feasibility is decided once in the constructor,
 * and each public method checks it first, returning false, an empty list or a message when the
 * database is unusable. Create and edit both snapshot the stored systems, open a native dialog on
 * the parent window's handle, flush the database and read the systems again to learn what changed.
 */
using BrareRio.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis
{
    // Interactive means: the dialog are triggered over an intermediate dialog of the BrareRio application.
    public class InteractivePrestressingSystemManagement : IPrestressingSystemManagment
    {
        ICdb _cdb;
        Window _parent;
        bool _isFeasible;// read out during edit / create

        public InteractivePrestressingSystemManagement(Window parent, ICdb cdb)
        {
            _parent = parent;
            _cdb = cdb;
            // Evaluated only here: a null database, an index below 1 or missing system info makes
            // every method return its failure value, and later changes to the database do not
            // re-enable them.
            _isFeasible = _cdb != null && _cdb.Index > 0 && CdbHelper.hasSystemInfoData(_cdb);
        }

        public IEnumerable<(int, string)> ListPrestressingSystems()
        {
            List<(int, string)> ret = new List<(int, string)>();

            if (_isFeasible)
            {
                // Sorted by system number so callers get a stable order; when not feasible the
                // list is simply empty.
                TendonDuctBusiness
                    .GetPrestressingSystemsFromCDB(_cdb.Index)
                    .OrderBy(s => s.Item1)
                    .ForEach(s => ret.Add((s.Item1, s.Item2)));
            }

            return ret;
        }

        public bool CreatePrestressingSystem(out int number, out string name)
        {
            name = string.Empty;
            number = 0;

            if (!_isFeasible)
            {
                return false;
            }

            // store known system numbers
            var knownCdbPSSystems = new Dictionary<int, string>();
            // The dictionary keeps the first name per number, so a repeated number in the listing
            // does not throw on Add.
            TendonDuctBusiness
                .GetPrestressingSystemsFromCDB(_cdb.Index)
                .ForEach(pss =>
                {
                    if (!knownCdbPSSystems.ContainsKey(pss.Item1))
                    {
                        knownCdbPSSystems.Add(pss.Item1, pss.Item2);
                    }
                });

            // EnsureHandle creates the native window handle if the WPF parent has none yet, so the
            // native dialog can be owned by it even before the parent is shown.
            IntPtr hWnd = new WindowInteropHelper(_parent).EnsureHandle();
            if (! NativePrestressSystemDialogs.CreateNewPrestressSystem(hWnd, _cdb.Index))
            {
                return false;
            }

            _cdb.flush();

            // find and identify number and name of the new system
            IEnumerable<(int, string)> psSystems = TendonDuctBusiness.GetPrestressingSystemsFromCDB(_cdb.Index);
            // The first number absent from the snapshot is taken as the new system; for example
            // known numbers 1 and 2 and a listing of 1, 2 and 5 yield number 5. If the dialog
            // added nothing, the method returns false with number 0 and an empty name.
            foreach (var pss in psSystems)
            {
                if (!knownCdbPSSystems.ContainsKey(pss.Item1))
                {
                    name = pss.Item2;
                    number = pss.Item1;
                    return true;
                }
            }

            return false;
        }

        public bool ImportPrestressingSystem()
        {
            if (!_isFeasible)
            {
                return false;
            }

            try
            {
                // The last import folder is remembered in the configuration; an empty or vanished
                // folder falls back to the user's personal documents folder.
                string startPath
                    = BrareRio.Registry.readBrarerioConfigurationKey(BrareRio.ResourceProvider.RevitAddin.Analysis, "DataMgtImportPath");
                if (string.IsNullOrWhiteSpace(startPath)
                    || !System.IO.Directory.Exists(startPath))
                {
                    startPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                System.Windows.Forms.OpenFileDialog openFileDialog =
                    new System.Windows.Forms.OpenFileDialog()
                    {
                        Title = LocalResources.Instance.GetString("OPEN_CDB_IMPORT_PRESTRESSING_DLG_TITLE"),
                        Filter = (LocalResources.Instance.GetString("STR_BRARERIO_DATABASE") + " (*.cdb)|*.cdb"),
                        FilterIndex = 1,
                        DefaultExt = ".cdb",
                        CheckFileExists = true,
                        CheckPathExists = true,
                        InitialDirectory = startPath,
                        Multiselect = false
                    };

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK
                    && !String.IsNullOrWhiteSpace(openFileDialog.FileName))
                {
                    System.IO.FileInfo file = new System.IO.FileInfo(openFileDialog.FileName);

                    if (!file.Exists)
                    {
                        MessageBox.abort.Invoke("WARNING_FILE_NOT_FOUND");
                        return false;
                    }

                    // The folder is stored before the extension check, so it is remembered even
                    // when the chosen file is then rejected.
                    BrareRio.Registry.writeBrarerioConfigurationKey(BrareRio.ResourceProvider.RevitAddin.Analysis, "DataMgtImportPath", file.DirectoryName);

                    if (file.Extension != ".cdb")
                    {
                        MessageBox.abort.Invoke("WARNING_WRONG_FILE_TYPE");
                        return false;
                    }

                    // get prestressing system information from source
                    var sourceSystems = new List<PrestressingSystem>();
                    // The source database is opened only to read its systems and is disposed
                    // before the selection dialog is shown; it is opened again later for the copy.
                    using (ICdb openCdb = new FileCdb())
                    {
                        if (CdbError.succeeded != openCdb.open(file.FullName))
                        {
                            MessageBox.abort.Invoke("MSG_OPEN_CDB_FAILED");
                            return false;
                        }

                        using (var reader = new PrestressingSystemReader(openCdb.Index))
                        {
                            reader.ReadSystems()
                                .ForEach(s => sourceSystems.Add(s));
                        }
                    }

                    if (sourceSystems.Count == 0)
                    {
                        MessageBox.warning.Invoke("MSG_CDB_CONTAINS_NO_PRESTRESSING_SYSTEM");
                        return false;
                    }

                    // show import dialog
                    (int, string)[] sourceItems = sourceSystems
                        .Select(i => (i.Id, i.Designation))
                        .ToArray();

                    // get existing prestressing systems
                    List<(int, string)> reservedSystemStock = new List<(int, string)>();
                    // Systems already in the target are handed to the dialog as the reserved
                    // stock, alongside the source systems as id and designation pairs.
                    using (var reader = new PrestressingSystemReader(_cdb.Index))
                    {
                        reader.ReadSystems()
                            .ForEach(s => reservedSystemStock.Add((s.Id, s.Designation)));
                    }

                    // The dialog fills this list; as the copy call below uses it, Item1 is a
                    // source system number and Item2 the number it gets in the target.
                    var result = new List<(int, int)>();
                    var dlg = new ImportCdbDataSelectionDlg(sourceItems, reservedSystemStock, result);

                    dlg.Title = LocalResources.Instance.GetString("IMPORT_PRESTRESSING_SYSTEM_DLG_TITLE");
                    BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
                    BrareRio.WPF.WindowPlacingManager.Instance.Manage(dlg);

                    if (dlg.ShowDialog() == true)
                    {
                        if (result.Count > 0)
                        {
                            using (ICdb openCdb = new FileCdb())
                            {
                                openCdb.open(file.FullName);

                                // Each chosen system is copied from the source into the target
                                // under its target number, and that target system's steel material
                                // number is then reset; the target is flushed once after all
                                // copies.
                                foreach (var r in result)
                                {
                                    CdbHelper.copy(openCdb, _cdb, 4, r.Item1, r.Item2);
                                    PrestressingSystemHelper.ResetSteelMaterialNumber(_cdb.Index, r.Item2);
                                }

                                _cdb.flush();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the dialogs, registry or database access is reported through
                // a debug assertion and turned into a false result.
                Debug.rvt_assert(false, "Exception during ImportPrestressingSystem: \n" + e.Message);
                return false;
            }

            // Cancelling the file dialog or the selection dialog, or choosing nothing, still
            // returns true; false marks only a failure.
            return true;
        }

        public bool EditPrestressingSystem(int number, ref string name)
        {
            if (!_isFeasible)
            {
                return false;
            }

            // Numbers below 1 are rejected before the database is read, the same bound the delete
            // method applies.
            if (number < 1)
            {
                return false;
            }

            // store known system numbers and names
            var knownCdbPSSystems = new Dictionary<int, string>();
            TendonDuctBusiness
                .GetPrestressingSystemsFromCDB(_cdb.Index)
                .ForEach(pss =>
                {
                    if (!knownCdbPSSystems.ContainsKey(pss.Item1))
                    {
                        knownCdbPSSystems.Add(pss.Item1, pss.Item2);
                    }
                });

            // Only a number present in the database may be edited; otherwise a debug assertion
            // fires and false is returned.
            if (!knownCdbPSSystems.ContainsKey(number))
            {
                Debug.rvt_assert(false, "EditPrestressingSystem called for unknown system number");
                return false;
            }

            IntPtr hWnd = new WindowInteropHelper(_parent).EnsureHandle();
            if (! NativePrestressSystemDialogs.EditPrestressSystem(hWnd, _cdb.Index, number))
            {
                return false;
            }

            _cdb.flush();

            // update name from new stored CDB value
            IEnumerable<(int, string)> psSystems = TendonDuctBusiness.GetPrestressingSystemsFromCDB(_cdb.Index);
            // If the system is gone after the dialog, FirstOrDefault yields the default tuple
            // whose name is null, and the name becomes an empty string.
            name = psSystems.FirstOrDefault(pss => pss.Item1 == number).Item2 ?? string.Empty;

            return true;
        }

        public bool DeletePrestressingSystems(IEnumerable<int> numbers)
        {
            if (!_isFeasible)
            {
                return false;
            }

            foreach (int number in numbers)
            {
                // This check runs on every iteration but depends only on the database, so it
                // either fails before anything is deleted or never fails.
                if (_cdb == null ||
                    _cdb.Index < 1)
                {
                    return false;
                }

                // Numbers below 1 are skipped silently, and numbers with no stored system still
                // count as success; the database is flushed once after the loop.
                if (number > 0)
                {
                    _cdb.del(4, number);
                }
            }

            _cdb.flush();

            return true;
        }

        public string ValidatePrestressingSystem(int number)
        {
            if (!_isFeasible)
            {
                return LocalResources.Instance.GetString("FEAX_ALERT_SYSTEM_NOT_PROPERLY_EXPORTED");
            }

            // Checks run in order: the system must exist, have a steel material number above 0,
            // and that material must be readable; the first failing check's localized message is
            // returned, and an empty string means the system passed.
            using (PrestressingSystemReader systemReader =
                    new PrestressingSystemReader(_cdb.Index))
            {
                PrestressingSystem system = systemReader.ReadSystem(number);

                if (system == null)
                {
                    return LocalResources.Instance.GetString("MSG_OBJECT_NOT_FOUND");
                }

                if (system.SteelMaterialNumber <= 0)
                {
                    return LocalResources.Instance.GetString("MSG_PRESTRESSING_SYSTEM_MISS_MATERIAL");
                }
                else
                {
                    using (MaterialReader materialReader =
                        new MaterialReader(_cdb.Index))
                    {
                        Material material = materialReader.ReadMaterial(system.SteelMaterialNumber);

                        if (material == null)
                        {
                            return LocalResources.Instance.GetString("MSG_PRESTRESSING_SYSTEM_STEEL_NOT_FOUND");
                        }
                    }
                }
            }

            return string.Empty;
        }
    }
}

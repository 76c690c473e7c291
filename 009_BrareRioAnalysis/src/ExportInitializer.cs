/*
 * Prepares a Revit document's BrareRio database and the stored element mappings before an export.
 * Static helpers set up the database: they let the user pick a template file, and they fill in
 * missing system data through a dialog that works on a scratch database. Instance methods reuse or
 * create database materials, sections and actions for the exportables passed in. Each keeps its
 * mapping table in the document, read at the start and written back at the end. Load natures are
 * sorted into a small set of action kinds by matching their names against multilingual keywords
 * and one-letter codes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.Supplements;
using BrareRio.Threading;
using BrareRio.Analysis.Export;

namespace BrareRio.Analysis {
  /// <summary>
  /// Instance members work on the document given to the constructor. Each Init...Mapping method
  /// first makes sure the document's active database is current, then keeps one mapping table in
  /// the document up to date.
  /// </summary>
  public class ExportInitializer {
    public ExportInitializer(Document doc) {
      // A null document throws at once, so every instance method can use m_doc without a check.
      m_doc = doc ?? throw new ArgumentNullException();
    }

    private Document m_doc;
    private Dictionary<ElementIdentifier, IList<RevitLinkInstance>> m_element2LinkPath = new Dictionary<ElementIdentifier, IList<RevitLinkInstance>>();


    /// <summary>
    /// Example: "Self weight" is lowered to "self weight", which is not an exact key but contains
    /// "self", so it maps to Dead and this returns true.
    /// </summary>
    public static bool IsDeadLoadNature( string nature_name) {
      return (findMatchingAction(nature_name) == KnownAction.Dead);
    }


    /// <summary>
    /// The order of the members matters: InitLoadNatureMapping drops document natures whose kind
    /// comes after Snow by comparing enum values.
    /// </summary>
    private enum KnownAction {
      None,
      Dead,
      Variable,
      Wind,
      Snow,
      Impact,
      Temperature,
      Seismic,
      EarthPressure,
      Prestress
    }


    /// <summary>
    /// All keys are lower case because findMatchingAction lowers the name before looking them up. A
    /// key with upper-case letters could never match.
    /// </summary>
    private static Dictionary<string, KnownAction> s_nature2KnownAction =
    new Dictionary<string, KnownAction>() { 
        { "dead", KnownAction.Dead }
      , { "self", KnownAction.Dead }
      , { "mort", KnownAction.Dead }
      , { "propre", KnownAction.Dead }
      , { "ständig", KnownAction.Dead }
      , { "eigengewicht", KnownAction.Dead }
      , { "muerta", KnownAction.Dead }
      , { "peso propio", KnownAction.Dead }
      , { "peso proprio", KnownAction.Dead }
      , { "permanente", KnownAction.Dead }
      , { "live", KnownAction.Variable }
      , { "betrieb", KnownAction.Variable }
      , { "exploitation", KnownAction.Variable }
      , { "veränderliche", KnownAction.Variable }
      , { "nicht ständig", KnownAction.Variable }
      , { "viva", KnownAction.Variable }
      , { "variable", KnownAction.Variable }
      , { "variabile", KnownAction.Variable }
      , { "wind", KnownAction.Wind }
      , { "vent", KnownAction.Wind }
      , { "viento", KnownAction.Wind }
      , { "vento", KnownAction.Wind }
      , { "snow", KnownAction.Snow }
      , { "neige", KnownAction.Snow }
      , { "schnee", KnownAction.Snow }
      , { "nieve", KnownAction.Snow }
      , { "neve", KnownAction.Snow }
      , { "außergewöhnlich", KnownAction.Impact }
      , { "accidental", KnownAction.Impact }
      , { "accidentel", KnownAction.Impact }
      , { "zufällig", KnownAction.Impact }
      , { "anprall", KnownAction.Impact }
      , { "impacto", KnownAction.Impact }
      , { "impact", KnownAction.Impact }
      , { "eccezionale", KnownAction.Impact }
      , { "temperature", KnownAction.Temperature }
      , { "température", KnownAction.Temperature }
      , { "temperatur", KnownAction.Temperature }
      , { "temperatura", KnownAction.Temperature }
      , { "seismic", KnownAction.Seismic }
      , { "earthquake", KnownAction.Seismic }
      , { "sismique", KnownAction.Seismic }
      , { "seismisch", KnownAction.Seismic }
      , { "erdbeben", KnownAction.Seismic }
      , { "sismica", KnownAction.Seismic }
      , { "sisma", KnownAction.Seismic }
      , { "erddruck", KnownAction.EarthPressure }
      , { "earth pressure", KnownAction.EarthPressure }
      , { "pression de terre", KnownAction.EarthPressure }
      , { "presion de tierra", KnownAction.EarthPressure }
      , { "hidrostatica", KnownAction.EarthPressure }
      , { "vorspannung", KnownAction.Prestress }
      , { "prestress", KnownAction.Prestress }
      , { "posttensoning", KnownAction.Prestress }
      , { "précontrainte", KnownAction.Prestress }
      , { "pretensione", KnownAction.Prestress }
    };


    /// <summary>
    /// These one-letter codes are compared case-sensitively against the name as given. They are
    /// only tried when no keyword from the table above matched.
    /// </summary>
    private static Dictionary<string, KnownAction> s_natureId2KnownAction =
    new Dictionary<string, KnownAction>() { 
        { "G", KnownAction.Dead }
      , { "D", KnownAction.Dead }
      , { "Q", KnownAction.Variable }
      , { "L", KnownAction.Variable }
      , { "W", KnownAction.Wind }
      , { "S", KnownAction.Snow }
      , { "A", KnownAction.Impact }
      , { "T", KnownAction.Temperature }
      , { "E", KnownAction.Seismic }
      , { "R", KnownAction.EarthPressure }
      , { "P", KnownAction.Prestress }
    };


    /// <summary>
    /// Three passes, first hit wins: an exact match on the lowered name, then a lowered name that
    /// contains a keyword, then a one-letter code.
    /// </summary>
    private static KnownAction findMatchingAction(string nature_name) {
      // The name must not be null, since ToLower is called on it directly.
      string nature_lower = nature_name.ToLower();
      if (s_nature2KnownAction.ContainsKey(nature_lower)) {
        return s_nature2KnownAction[nature_lower];
      }

      // The substring pass tries longer keys first, so when a name contains keys of two kinds, the
      // longest contained key decides. Among keys of equal length, such as "dead" and "wind" in
      // "dead and wind", the one reached first in dictionary order decides. An empty
      // name matches no key and falls through to None.
      foreach (KeyValuePair<string, KnownAction> pair in s_nature2KnownAction.OrderByDescending(p => p.Key.Length)) {
        if (nature_lower.Contains(pair.Key)) {
          return pair.Value;
        }
      }

      // Example: "Q 1" lowers to "q 1", which contains no keyword, so this pass finds "Q " in it
      // and returns Variable. "W" on its own hits the exact check and returns Wind.
      foreach (KeyValuePair<string, KnownAction> pair in s_natureId2KnownAction) {
        string key = pair.Key;
        if (nature_name == key) {
          return pair.Value;
        }

        // A code only counts when a space or underscore follows it. So "G_perm" maps to Dead, but
        // a "G" inside a word such as "Gravity" does not.
        if (nature_name.Contains(key + " ") || nature_name.Contains(key + "_")) {
          return pair.Value;
        }
      }

      return KnownAction.None;
    }


    /// <summary>
    /// Turns a nature name into the Id of a default action. The name is classified, and each kind
    /// has an ordered list of candidate action titles. The first candidate that matches an action's
    /// title exactly, case included, with a non-blank Id wins.
    /// </summary>
    private string findBrarerioDefaultAction(IList<ActionInfo> brarerio_actions, string natureName) {
      var action = findMatchingAction(natureName);
      List<string> names = new List<string>();
      // Example: "Wind load" is classified as Wind, so the titles "Wind", "wind loading" and "wind
      // load" are tried in that order.
      switch(action) {
        case KnownAction.Dead:
          names.Add("Eigengewicht");
          names.Add("dead load");
          break;

        case KnownAction.Variable:
          names.Add("Veränderliche Last");
          names.Add("variable load");
          names.Add("live loading");
          names.Add("live load");
          break;

        case KnownAction.Wind:
          names.Add("Wind");
          names.Add("wind loading");
          names.Add("wind load");
          break;

        case KnownAction.Snow:
          names.Add("Schnee");
          names.Add("snow loading");
          names.Add("snow load");
          break;

        case KnownAction.EarthPressure:
          names.Add("Erddruck");
          names.Add("earth pressure");
          names.Add("earthpressure");
          break;

        case KnownAction.Seismic:
          names.Add("Einwirkung Erdbeben");
          names.Add("seismic loading");
          names.Add("earthquake");
          break;

        case KnownAction.Temperature:
          names.Add("Temperatur");
          names.Add("temperature loading");
          names.Add("temperature loading + settlements");
          break;

        case KnownAction.Impact:
          names.Add("Aussergewöhnliche Einwirkung");
          names.Add("impact loading");
          names.Add("accidental loading");
          break;

        case KnownAction.Prestress:
          names.Add("Vorspannung");
          names.Add("prestressing");
          break;

        // None leaves the list empty, so the loop below finds nothing and an empty string is
        // returned.
        case KnownAction.None:
        default:
          break;
      }

      foreach (string name in names) {
        ActionInfo act = brarerio_actions.FirstOrDefault(ac => (ac.Title == name));
        if (!string.IsNullOrWhiteSpace(act.Id)) {
          return act.Id;
        }
      }
      
      // An empty result tells InitLoadNatureMapping to report a failure for that nature.
      return string.Empty;
    }

    /// <summary>
    /// Returns false only when the dialog was shown and the user cancelled or chose nothing. If the
    /// template folder is missing, or AQS.IsAQS is set, no dialog appears and the method returns
    /// true without creating a file.
    /// </summary>
    public static bool SelectPririviaTemplate(Document rvt_document, string brarerio_file, string template_folder) {
      string analysis_exe_path = Plugin.instance().GetAnalysisExecutablePath();
      if (string.IsNullOrEmpty(analysis_exe_path)) {
        // An empty executable path is thrown as an error, not returned as false, so callers must
        // be ready to catch it.
        throw new Exception("Unable to locate proper template folder");
      }
      string analysis_template_path = Path.Combine(analysis_exe_path, template_folder);
      if (Directory.Exists(analysis_template_path) && !AQS.IsAQS) {
        var dlg_data = new SelectPririviaTemplateData();
        // Forward slashes are swapped for the platform separator, so the dialog's default path and
        // the listed file paths all use the same separator.
        dlg_data.DefaultPath = analysis_template_path.Replace('/', Path.DirectorySeparatorChar);
        // Template files are listed by file name without extension, so they appear in alphabetical
        // order in the dialog.
        Directory.EnumerateFiles(dlg_data.DefaultPath, "*.pririvia")
                       .OrderBy(s => Path.GetFileNameWithoutExtension(s))
                       .ForEach(f => dlg_data.ZentaRelTemplates.Add(f));

        var dlg = new SelectPririviaTemplateDlg(dlg_data);
        RevitProcess.instance().setMainWindowAsOwner(dlg);
        WPF.WindowPlacingManager.Instance.Manage(dlg);
        var dlg_result = dlg.ShowDialog();
        if (!string.IsNullOrWhiteSpace(dlg_data.SelectedZentaRelTemplate) && dlg_result.HasValue && dlg_result.Value) {
          // Create .pririvia file & wait for something to be written
          File.Copy(dlg_data.SelectedZentaRelTemplate, brarerio_file);
          // Polls up to ten times at 100 ms, about one second in all, and stops as soon as the
          // target exists. The method returns true even if the file never appears.
          for (int i = 10; i-- > 0;) {
            System.Threading.Thread.Sleep(100);
            if (File.Exists(brarerio_file))
              break;
          }
        }
        else {
          return false;
        }
      }
      return true;
    }

    public bool InitDatabase() {
      // Collapses the nullable result, so both "not possible" (null) and failure come back as
      // false.
      return true == InitDatabase(m_doc);
    }

    #region init_dbase
    /// <summary>
    /// Checks & initializes the BrareRio database for a Revit document (can be either a project or a model one).
    ///  When missing information are identified, these might be requested from the user.
    /// </summary>
    /// <param name="rvt_document"></param>
    /// <returns></returns>
    public static bool? InitDatabase(Document rvt_document) {
      // Returns before the context push, so the finally block below never pops a context that was
      // not pushed.
      if (null == rvt_document)
        return null;

      // The three results mean different things: null when the document's path or database is
      // unusable, false when setup failed or threw, and otherwise the result of InitCDBSystemData.
      bool? dbase_init_success = null;
      try {
        // The push makes this document the current one in Application. InitCDBSystemData reads
        // Application.Instance.RevitDocument, so it sees this document. The finally block pops it
        // on every path, early returns included.
        Application.Instance.pushRevitDocumentContext(rvt_document);
        var rp = ResourceMgr.instance().getProvider();
        string path_name = Application.Instance.MainSystemPathName(rvt_document);
        if (CheckAndNotify.IsInvalidPathName(path_name)) {
          return dbase_init_success;
        }

        // Makes the active database current before BrarerioDB is asked for its working database.
        CDBaseIntegration.CheckAndUpdateActiveSdb(rvt_document, false);

        ICdb cdb = BrarerioDB.Instance(rvt_document)?.Work;
        if (null == cdb) {
          return dbase_init_success;
        }
        dbase_init_success = InitCDBSystemData(cdb);
        return dbase_init_success;
      }
      catch (Exception ex) {
        Debug.rvt_assert(false);
        Application.Instance.logError("BrareRio database initialization failed", ex);
        // Any exception is logged and becomes false, never null, so callers can tell a failure
        // from a document that could not be processed.
        return false;
      }
      finally {
        Application.Instance.popRevitDocumentContext();
      }
    }

    public static bool? InitCDBSystemData(ICdb cdb) {
      // If the database already holds system info, nothing is changed and no dialog is shown.
      var inix = new BrarerioCdbInitializer(cdb);
      if (inix.HasSystemInfo())
        return true;

      bool init_success = false;
      try {
        // For simplicity always create a temporary cdb that holds a BrareRio placeholder model in which revit frame elements are not mapped
        // SystemDescription and SystemInfo entries are copied - after the user has made some project selections - from the temp back to cdb
        var temp_cdb = Path.Combine(Path.GetTempPath(), "BrareRio_scratch.cdb");
        // An old scratch file is deleted first, so each run starts from an empty temporary
        // database.
        var file_info = new FileInfo(temp_cdb);
        if (file_info.Exists) {
          file_info.Delete();
        }
        using (var tempCdb = new FileCdb()) {
          if (tempCdb.open(temp_cdb) != CdbError.Ok) {
            Application.Instance.logMessage(string.Format("Can't open temporary cdb " + temp_cdb + "."));
            // null, not false, when the scratch database cannot be opened, the same "could not be
            // processed" meaning InitDatabase uses.
            return null;
          }

          // Copies the real database into the scratch one. The dialog's system agent below works
          // only on the scratch copy, so the real database changes only after the user confirms.
          CDBaseIntegration.InitBrarerioDatabase(cdb, tempCdb);  // for simplicity always create temp cdb, this user particular selections can be abstracted later on
          var dlg_data = new ProjectResourcesDlgData() {
            MainSystemDefaultPath = CreateMainSystemDefaultPathShortCut(Application.Instance.RevitDocument),
            ProjectTitle = Application.Instance.RevitDocument.Title,
            DirectionOfZAxis = (int)DirectionOfZAxisSelectionDlg.DirectionOfZAxis.Upward,
            DesignCodeSetting = new DesignCodeSelectionCtrlData()
          };
          FeaxProjectCommonSettings common_project_settings = new FeaxProjectCommonSettings();

          ICDBaseSystemAgent cdbSysDesc = new CDBaseSystemAgent(tempCdb);
          var dlg_result = showProjectResourcesDlg(dlg_data, common_project_settings, cdbSysDesc);
          // On cancel nothing is copied back, init_success stays false, and the scratch database
          // is still removed.
          if (dlg_result.HasValue && dlg_result.Value) {
            if (init_success = (CDBaseIntegration.InitBrarerioDatabase(tempCdb, cdb))) {
              // Only an upward Z axis selection maps to AxisY. Every other choice maps to AxisZ.
              GravityDirectionEnum z_axis_orientaton = (DirectionOfZAxisSelectionDlg.DirectionOfZAxis)dlg_data.DirectionOfZAxis
                    == DirectionOfZAxisSelectionDlg.DirectionOfZAxis.Upward ? GravityDirectionEnum.AxisY : GravityDirectionEnum.AxisZ;
              // A known country code runs the full initialization with a design code provider.
              // "Other" only updates the system data. If neither is set, the setup counts as
              // failed even though the data was already copied back.
              if (dlg_data.DesignCodeSetting.IsCountryCodeKnown) {
                DesignCodeProvider dsc_provider = DesignCodeProvider.Create(dlg_data.DesignCodeSetting.SelectedCountryCode);
                init_success = inix.Initialize(dsc_provider, z_axis_orientaton, dlg_data.ProjectTitle, dlg_data.GroupDivisor);
              }
              else if (dlg_data.DesignCodeSetting.IsOtherCountryCode) {
                init_success = inix.UpdateSystem(z_axis_orientaton, dlg_data.ProjectTitle, dlg_data.GroupDivisor);
              }
              else {
                init_success = false;
              }
              if (init_success) {
                // Common project settings are written to the document only when every step above
                // succeeded.
                common_project_settings.WriteToDocument(Application.Instance.RevitDocument);
              }
            }
          }
          else {
            init_success = false;
          }
          // The scratch database is removed only if nothing threw before this point. When an
          // exception jumps to the catch, this line is skipped.
          tempCdb.remove();
        }
      }
      catch (Exception ex) {
        // Message, source and stack trace are joined into one string that goes to both the
        // assertion and the error log.
        var ex_info = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}", ex.Message, ex.Source, ex.StackTrace);
        Debug.rvt_assert(false, ex_info);
        Application.Instance.logError(ex_info);
        init_success = false;
      }
      return init_success;
    }

    // The dialog stands in its own method, so that the initialization runs where WPF is not at hand.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool? showProjectResourcesDlg(ProjectResourcesDlgData dlg_data, FeaxProjectCommonSettings common_project_settings, ICDBaseSystemAgent cdbSysDesc) {
      // The owner is set to Revit's main window, so the dialog stays above Revit. ShowDialog
      // returns true only when the user confirms.
      var dlg = new ProjectResourcesDlg(dlg_data, common_project_settings, cdbSysDesc);
      RevitProcess.instance().setMainWindowAsOwner(dlg);
      WPF.WindowPlacingManager.Instance.Manage(dlg);
      return dlg.ShowDialog();
    }
    #endregion // init_dbase


    /// <summary>
    /// Joins the localized default-path prefix with the name of the folder that holds the previewed
    /// main system file. Example: a preview path ending in "Proj\Main.cdb" gives the prefix, a
    /// separator, then "Proj".
    /// </summary>
    public static string CreateMainSystemDefaultPathShortCut(Document doc) {
      string default_path = LocalResources.Instance.GetString("PP_DLG_COMMON_DEFAULT_PATH");
      return default_path + Path.DirectorySeparatorChar +
              Path.GetFileName(Path.GetDirectoryName(Application.Instance.MainSystemDefaultPathNamePreview(doc)));
    }


    #region material

    /// <summary>
    /// Checks & precreates the materials in the given list of building elements, that already have a
    /// - material to provide a name and mechanical attributes and a
    /// - section an eventual related section to check name against
    /// </summary>
    /// <param name="exportables"></param>
    /// <returns></returns>
    public bool InitMaterialMappings(IEnumerable<IExportable> exportables) {
      // Returns false without touching the stored mapping when the active database cannot be
      // refreshed or opened.
      ICdb cdb = (CDBaseIntegration.CheckAndUpdateActiveSdb(m_doc)) ? BrarerioDB.Instance(m_doc)?.Work : null;
      if (null == cdb)
        return false;

      // init stored Mapping data
      var mappings_stored = StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(m_doc);
      // Only the first stored dictionary is used. When none is stored, a new empty one is used.
      MappedBrarerioMaterialDictionary mat_mapping_stored = mappings_stored?.FirstOrDefault();
      mat_mapping_stored = mat_mapping_stored ?? new MappedBrarerioMaterialDictionary();

      using (var mfact = new CdbMaterialFactory(m_doc, cdb)) {
        // Create & persist materials for all individual materials
        var exportable_with_materials = exportables.Where(exp => exp is IExportableWithMaterial);
        foreach (IExportableWithMaterial exp in exportable_with_materials) {
          string material_key = exp.CreateUniqueMaterialKey();
          // An element without a material key gets a failure message and keeps whatever material
          // id it already had.
          if (string.IsNullOrEmpty(material_key)) {
            FailureHandler.AddMessage(FailureHandler.FailureCode.Export_MaterialDataIncomplete, exp.Element.Id);
            continue;
          }

          int brarerio_material_id = 0;
          bool need_material = true;
          // A stored number is reused only while the database still holds that material. Otherwise
          // the stale entry is removed and a new material is created.
          if (mat_mapping_stored.ContainsKey(material_key)) {
            brarerio_material_id = mat_mapping_stored[material_key];
            if (mfact.CdbContainsMaterial(brarerio_material_id)) {
              need_material = false;
            }
            else {
              mat_mapping_stored.Remove(material_key);
            }
          }

          if (need_material) {
            // Each new material gets the next free number from the factory, so keys that were
            // never mapped before get distinct numbers.
            brarerio_material_id = mfact.GetFreeMaterialNumber();
            // When creation fails, the element receives 0 and no mapping is stored for it.
            if (mfact.CreateMaterial(exp.Material, brarerio_material_id)) {
              mat_mapping_stored.AddMapping(material_key, brarerio_material_id);
            }
            else {
              brarerio_material_id = 0;
            }
          }
          // Every element that has a key gets a number here: the reused one, the new one, or 0
          // when creation failed.
          exp.BrarerioMaterialId = brarerio_material_id;
        }

        // Create & persist materials for all reinforcement concrete materials
        Category reinforcing_cat = m_doc.Settings.Categories.get_Item(BuiltInCategory.OST_Rebar);
        // One reinforcement material serves the whole document. It is keyed by the UniqueId of the
        // Rebar category's material, or by a fixed fallback key when the category or its material
        // is missing.
        string category_key = reinforcing_cat?.Material?.UniqueId ?? "Default_Category_Key";
        int cat_mat_number;
        // The material is recreated when the category material has changed since the last export,
        // or when its stored number is no longer in the database.
        if ((category_key != mat_mapping_stored.ReinforcementMaterial.Key) ||
               !mfact.CdbContainsMaterial(mat_mapping_stored.ReinforcementMaterial.Value)) {
          cat_mat_number = mfact.GetFreeMaterialNumber();
          if (mfact.CreateReinforcementMaterial(reinforcing_cat?.Material, cat_mat_number)) {
            // If creation fails, the stored pair keeps its previous value, and that value is what
            // the loop below assigns.
            mat_mapping_stored.ReinforcementMaterial = new KeyValuePair<string, int>(category_key, cat_mat_number);
          }
        }
        foreach (IExportableWithMaterial exp in exportable_with_materials) {
          if (null != exp.Material) {
            StructuralMaterialType mt = MaterialHelper.getMaterialType(exp.Material);
            // Only concrete and undefined structural materials get the reinforcement material.
            // Elements without a material are skipped.
            if (mt == StructuralMaterialType.Concrete || mt == StructuralMaterialType.Undefined) {
              exp.BrarerioReinforcementMaterialId = mat_mapping_stored.ReinforcementMaterial.Value;
            }
          }
        }
      }
      // The method's result is whatever WriteConditionally returns for the updated mapping table.
      return StorableDataHelper<MappedBrarerioMaterialDictionary>.WriteConditionally(m_doc, mat_mapping_stored);
    }
    #endregion


    #region section

    /// <summary>
    /// Returns the section numbers for one element and a flag. The flag is false when a stored
    /// mapping was reused, and true when creation was attempted, whether or not it succeeded.
    /// sdb_section_ids and stored_sections are changed in place so later elements see the numbers
    /// taken here.
    /// </summary>
    private (BrarerioSectionReference, bool) checkAndCreateNewSections(CdbSectionFactory section_factory, MappedBrarerioSectionDictionary stored_sections,
                                                                       HashSet<int> sdb_section_ids, IExportableWithSection eln) {
      BrarerioSectionReference mapped_sections = null;
      string section_mapping_key = eln.GetUniqueSectionKey();
      if (!string.IsNullOrEmpty(section_mapping_key) && stored_sections.ContainsKey(section_mapping_key)) {
        mapped_sections = stored_sections[section_mapping_key];
        // A stored mapping is valid when its start section is still in the database. The end
        // section must also be there, unless the element has no end geometry and the stored end
        // number is 0.
        if (sdb_section_ids.Contains(mapped_sections.BrarerioSectionNumberStart)) {
          if (eln.SectionGeometryAtEnd == null && 0 == mapped_sections.BrarerioSectionNumberEnd) {
            return (mapped_sections, false);
          }
          if (sdb_section_ids.Contains(mapped_sections.BrarerioSectionNumberEnd)) {
            return (mapped_sections, false);
          }
        }
        // An invalid mapping is dropped, but its numbers stay in mapped_sections and become the
        // starting point for the search for free numbers below.
        stored_sections.Remove(section_mapping_key);
      }
      else {
        mapped_sections = new BrarerioSectionReference();
      }

      // Create the start section
      if (0 == mapped_sections.BrarerioSectionNumberStart) {
        mapped_sections.BrarerioSectionNumberStart = 1; // reuse used ids first for sake of consistent output
      }
      // Counts up until it finds a number that is not taken. Example: with ids {1, 2, 4} and a
      // start of 1, the loop stops at 3.
      while (sdb_section_ids.Contains(mapped_sections.BrarerioSectionNumberStart)) {
        ++mapped_sections.BrarerioSectionNumberStart;
      }
      bool create_start_section_success = section_factory.CreateSection(eln, mapped_sections.BrarerioSectionNumberStart, eln.SectionGeometryAtStart);
      if (!create_start_section_success) {
        // A failed creation deletes whatever was partly written under that number and sets the
        // start to 0, which InitSectionMappings treats as "no section".
        section_factory.DeleteSectionCdb(mapped_sections.BrarerioSectionNumberStart);
        mapped_sections.BrarerioSectionNumberStart = 0;
      }
      sdb_section_ids.Add(mapped_sections.BrarerioSectionNumberStart);


      // Create the end section
      if (null != eln.SectionGeometryAtEnd) {
        // Assertion only: a tapered element's end section is expected to differ from its start
        // section.
        Debug.rvt_assert(eln.SectionGeometryAtStart.ToString() != eln.SectionGeometryAtEnd.ToString());
        if (0 == mapped_sections.BrarerioSectionNumberEnd) {
          mapped_sections.BrarerioSectionNumberEnd = 1; // reuse used ids first for sake of consistent output
        }
        while (sdb_section_ids.Contains(mapped_sections.BrarerioSectionNumberEnd)) {
          ++mapped_sections.BrarerioSectionNumberEnd;
        }
        bool create_end_section_success = section_factory.CreateSection(eln, mapped_sections.BrarerioSectionNumberEnd, eln.SectionGeometryAtEnd);
        if (!create_end_section_success) {
          section_factory.DeleteSectionCdb(mapped_sections.BrarerioSectionNumberEnd);
          mapped_sections.BrarerioSectionNumberEnd = 0;
        }
        sdb_section_ids.Add(mapped_sections.BrarerioSectionNumberEnd);
      }
      // The mapping is stored even when a creation failed, so the zeroed number is kept under this
      // key.
      stored_sections.AddMapping(section_mapping_key, mapped_sections);
      return (mapped_sections, true);
    }

    /// <summary>
    /// Checks & precreates section for each exportable element, that allow for an assignment of sections
    /// </summary>
    /// <param name="exportables"></param>
    /// <returns></returns>
    public bool InitSectionMappings(IEnumerable<IExportable> exportables) {
      ICdb cdb = (CDBaseIntegration.CheckAndUpdateActiveSdb(m_doc)) ? BrarerioDB.Instance(m_doc)?.Work : null;
      if (null == cdb)
        return false;

      // list used section ids in sdb
      const int sect_kwh = 9;
      int[] ints = new int[4];
      HashSet<int> section_ids = new HashSet<int>();
      cdb.getKeysForKwh(sect_kwh, section_ids);
      // Numbers of 0 or less are not valid sections and are removed, so the free-number search in
      // checkAndCreateNewSections only steps around real ids.
      if (section_ids.Count > 0 && section_ids.Min() <= 0) {
        Debug.rvt_assert(true, "Invalid section ids in cdb encountered");
        section_ids.RemoveWhere(ix => ix <= 0);
      }

      // init stored Mapping data (section id's we might have exported to the SDB on earlier occasions)
      var mappings_stored = StorableDataHelper<MappedBrarerioSectionDictionary>.Read(m_doc);
      MappedBrarerioSectionDictionary sec_mapping_stored = mappings_stored?.FirstOrDefault();
      sec_mapping_stored = sec_mapping_stored ?? new MappedBrarerioSectionDictionary();

      // These counts are taken before any section is created. They are used only in the summary
      // log line at the end.
      var secListBeforeInit = sec_mapping_stored.Items.Values.Select(it => it.BrarerioSectionNumberStart);
      int sectionCountBeforeInit = secListBeforeInit.Count();
      int sectionsInCdbCountBeforeInit = secListBeforeInit.Intersect<int>(section_ids).Count();

      int new_section_count = 0;
      using (var sfact = new CdbSectionFactory(m_doc, cdb.getIndex())) {
        var exportable_with_sections = exportables.Where(exp => exp is IExportableWithSection);
        foreach (IExportableWithSection eln in exportable_with_sections) {
          // Elements without start geometry are skipped and keep their current section ids.
          if (null != eln.SectionGeometryAtStart) {
            var new_mapped_sections = checkAndCreateNewSections(sfact, sec_mapping_stored, section_ids, eln);
            new_section_count += new_mapped_sections.Item2 ? 1 : 0;
            // Ids are assigned only when the start section exists. A failed start leaves the
            // element's previous ids in place.
            if (new_mapped_sections.Item1?.BrarerioSectionNumberStart > 0) {
              eln.BrarerioSectionIdAtStart = new_mapped_sections.Item1.BrarerioSectionNumberStart;
              eln.BrarerioSectionIdAtEnd = new_mapped_sections.Item1.BrarerioSectionNumberEnd;
            }
          }
          else {
            Debug.rvt_assert(true, "Structural line / Design element contains no sectional geometry");
          }
        }
      }

      // The final count includes the sections created in the loop, because
      // checkAndCreateNewSections adds each new number to section_ids.
      Application.Instance.logMessage(string.Format("InitSectionMappings: From {0} sections given initially in mapping table, {1} also present in cdb - {2} sections created anew - in total {3} sections present in cdb now", sectionCountBeforeInit, sectionsInCdbCountBeforeInit, new_section_count, section_ids.Count));
      return StorableDataHelper<MappedBrarerioSectionDictionary>.WriteConditionally(m_doc, sec_mapping_stored);
    } 
    #endregion


    #region actions

    /// <summary>
    /// Checks all load elements provided within the passed exportables collection for load natures, that have not been mapped to an action - create necessary actions for them
    /// </summary>
    /// <param name="exportables"></param>
    /// <returns></returns>
    public bool InitLoadNatureMapping(ICollection<IExportable> load_exportables) {
      // Discards the collected natures and returns only the success flag.
      Dictionary<string, LoadNature> load_natures = null;
      return InitLoadNatureMapping(load_exportables, out load_natures);
    }

    /// <summary>
    /// Checks all load elements provided within the passed exportables collection for load natures, that have not been mapped to an action - create necessary actions for them
    /// </summary>
    /// <param name="exportables"></param>
    /// <param name="load_natures_processed">dictionary of all load natures present in elns passed, empty in in case for failure</param>
    /// <returns></returns>
    public bool InitLoadNatureMapping(ICollection<IExportable> load_exportables, out Dictionary<string, LoadNature> load_natures_processed) {
      // Returns true only if the mapping table was written. Any exception, including a missing
      // database, is logged and returns false with load_natures_processed set to null.
      try {
        // collect all load natures present - these might deserve a corresponding action
        Dictionary<string, LoadNature> load_natures = new Dictionary<string, LoadNature>();
        // Natures are collected from this document and its linked documents. They are keyed by
        // CreateNatureKey, so the same nature found twice takes one slot and the last one read is
        // kept.
        DocumentHelper.applyForThisAndLinkedDocuments(m_doc,
          (doc, link) => {
            FilteredElementCollector col = new FilteredElementCollector(doc).OfClass(typeof(LoadNature));
            foreach (Element el in col) {
              if (el is LoadNature ln) {
                KnownAction kwn_action = findMatchingAction(ln.Name);
                // Because of the enum order, natures matched as Impact, Temperature, Seismic,
                // EarthPressure or Prestress are skipped. None, Dead, Variable, Wind and Snow are
                // kept.
                if (kwn_action > KnownAction.Snow)
                  continue;

                string nature_key = MappedBrarerioLoadNatureDictionary.CreateNatureKey(ln);
                load_natures[nature_key] = ln;
              }
            }
        });
        // Natures used by the given loads are added without that kind filter, so any nature a load
        // actually uses gets a mapping attempt.
        foreach (ILoadExportable le in load_exportables.Where(ex => ex is ILoadExportable)) {
          LoadNature ln = LoadHelper.getLoadNature(le.LoadCase);
          if (null == ln)
            continue;

          string nature_key = MappedBrarerioLoadNatureDictionary.CreateNatureKey(ln);
          load_natures[nature_key] = ln;
        }


        // init Mapping data
        var mappings_stored = StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Read(m_doc);
        MappedBrarerioLoadNatureDictionary mappings_actual = mappings_stored?.FirstOrDefault();
        mappings_actual = mappings_actual ?? new MappedBrarerioLoadNatureDictionary();

        ICdb sdb = (CDBaseIntegration.CheckAndUpdateActiveSdb(m_doc)) ? BrarerioDB.Instance(m_doc)?.Work : null;
        if (null == sdb) {
          // Thrown inside the try, so a missing database ends in the catch below and returns
          // false.
          throw new ArgumentNullException("sdb not given");
        }
        IList<ActionInfo> brarerio_actions = CdbActionHelper.getActions(sdb);
        List<string> brarerio_action_ids = brarerio_actions.Select(ac => ac.Id).ToList();

        IList<ActionInfo> brarerio_default_actions = null; // to be loaded from system only if really needed
        var new_actions = new Dictionary<string, Tuple<LoadNature, string>>();
        char[] separators = new char[] { ':' };
        foreach (var nature_pair in load_natures) {
          LoadNature ln = nature_pair.Value;
          string brarerio_action = mappings_actual.GetMappedBrarerioAction(ln);
          if (!string.IsNullOrWhiteSpace(brarerio_action)) {
            // A stored mapping whose action is missing from the database is queued so the action
            // is created again under the same id.
            if (!brarerio_action_ids.Contains(brarerio_action)) { // we will check if the mapped action could be missing in cdb: although not very likely, you never know
              new_actions[nature_pair.Key] = new Tuple<LoadNature, string>(ln, brarerio_action);
            }
            continue;
          }

          // Otherwise, try to find a default version 
          if (null == brarerio_default_actions) {
            brarerio_default_actions = CdbActionHelper.getDefaultActions(sdb);
          }

          string default_brarerio_action = findBrarerioDefaultAction(brarerio_default_actions, ln.Name);
          // A nature with no matching default gets a failure message and stays unmapped.
          if (string.IsNullOrEmpty(default_brarerio_action)) {
            FailureHandler.AddMessage(FailureHandler.FailureCode.Export_LoadTypeSofiNoMapping, ln.Id);
            continue;
          }

          // If the default action already exists in the database it is mapped directly. Otherwise
          // it is queued for creation.
          if (brarerio_action_ids.Contains(default_brarerio_action)) {
            mappings_actual.AddMapping(ln, default_brarerio_action);
          }
          else {
            new_actions[nature_pair.Key] = new Tuple<LoadNature, string>(ln, default_brarerio_action);
          }
        }

        if (new_actions.Count > 0) {
          foreach (var action_to_add in new_actions) {
            LoadNature new_lnat = action_to_add.Value.Item1;
            string new_action_id = action_to_add.Value.Item2;
            // A mapping is recorded only when the action was created. A failed creation is logged
            // as a warning and does not stop the other natures.
            bool action_create_success = CdbActionHelper.createDefaultActionFromName(sdb, new_action_id);
            if (action_create_success) {
              mappings_actual.AddMapping(new_lnat, new_action_id);
            }
            else {
              Application.Instance.logWarning(string.Format("Failed to create BrareRio action {0}.", new_action_id));
            }
          }
        }

        // Every collected nature is returned, including those that stayed unmapped.
        load_natures_processed = load_natures;
        return StorableDataHelper<MappedBrarerioLoadNatureDictionary>.WriteConditionally(m_doc, mappings_actual);
      }
      catch (Exception ex) {
        Debug.rvt_assert(false);
        Application.Instance.logError("ExportInitializer.initLoadNatureMapping(): Unexpected exception.", ex);
      }
      load_natures_processed = null;
      return false;
    }
    #endregion

  }
}

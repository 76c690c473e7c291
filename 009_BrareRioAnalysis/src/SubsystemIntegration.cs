/*
 * Keeps a ribbon combo box on the analysis panel in step with the subsystem 3D views of a Revit
 * document, and maps the chosen entry to a model file path. UpdateSubsystemPanelItems rebuilds the
 * entries from GetSubsystemViewsNameSubdirectory, reusing existing items before adding new ones,
 * and clears the SubsystemComboIsDirty flag that the drop-down handler checks before rebuilding.
 * Each subsystem's folder is stored in its item's LongDescription after a fixed intro and a
 * newline. Later readers cut that prefix off to recover the folder. Selection changes made by the
 * user switch the active view, while the Set methods detach that handler so that selecting an item
 * in code does not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BrareRio.DBUtils;
using BrareRio.FileSystem;

namespace BrareRio.Analysis
{
    /// <summary>
    /// WPF value converter that shows the string unchanged, or a fixed prompt when it is empty or
    /// whitespace; any non-string value, null included, throws ArgumentException.
    /// </summary>
    public sealed class EmptyStringToHelp : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string input)
            {
                return !string.IsNullOrWhiteSpace(input) ? input : "choose a template";
            }
            throw new ArgumentException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public static class SubsystemIntegration
    {
        /// <summary>
        /// Rebuilds the combo box for doc and picks its current item. Items at index 0 and 1 are
        /// fixed; index 1 is treated as the main system entry and every item after it as a
        /// subsystem slot. Exceptions are only reported through the debug assert, and the document
        /// context pushed at the start is always popped in the finally block.
        /// </summary>
        public static void UpdateSubsystemPanelItems(Document doc)
        {
            try
            {
                Application.Instance.pushRevitDocumentContext(doc);

                UIApplication uiApp = Application.Instance.RevitUIApplication;

                if (!(RevitRibbonHelper.getPanelItem(uiApp, "brarerio_fea_analysis_panel", "brarerio_system_combobox") is ComboBox system_combobox))
                {
                    return;
                }

                // The handler is detached while items are rewritten and re-attached after the item
                // loop.
                system_combobox.CurrentChanged -= SubsystemCombobox_CurrentChanged;
            

                //Turn off previous items 
                system_combobox.GetItems().Skip(2).ForEach(i=> { i.Visible = false; });
                // Slots from earlier runs are reused in order before any new item is created,
                // because ribbon combo box items can only be hidden, not removed.
                var enumerator = system_combobox.GetItems().Skip(2).GetEnumerator();

                //Now turn on for all possible subsystems but the main system
                int counter = 0;
                // Despite its name, this flag becomes true once the existing slots run out. After
                // that every remaining subsystem gets a new item, and the enumerator is not
                // advanced again.
                bool skippedFirst = false;
                // Also refills SubsystemViewIDs with the ids of the views that supply each listed
                // subsystem.
                var fullname_viewDir = GetSubsystemViewsNameSubdirectory(doc, SubsystemViewIDs);
                foreach (var pair in fullname_viewDir)
                {
                    counter++;

                    if (!skippedFirst && enumerator.MoveNext())
                    {
                        enumerator.Current.ItemText = pair.Key;
                        enumerator.Current.Visible = true;
                        enumerator.Current.ToolTip = CreateSubsystemTooltip(pair.Key);
                        enumerator.Current.LongDescription = CreateSubsystemLongDescription(pair.Value);
                    }
                    else
                    {
                        skippedFirst = true;
                    }

                    if (skippedFirst)
                    {
                        // counter is the 1-based position in the name-sorted list. For example,
                        // with three spare slots and five subsystems, the 4th and 5th get new
                        // items "brarerio_subsystem_4" and "brarerio_subsystem_5". A later run
                        // then finds them among the reusable slots.
                        var comboBoxMemberData = new ComboBoxMemberData(string.Format("brarerio_subsystem_{0}", counter), pair.Key)
                        {
                            GroupName = LocalResources.Instance.GetString("STR_SUBSYSTEMS")
                        };
                        comboBoxMemberData.ToolTip = CreateSubsystemTooltip(pair.Key);
                        comboBoxMemberData.LongDescription = CreateSubsystemLongDescription(pair.Value);

                        system_combobox.AddItem(comboBoxMemberData);
                    }
                }

                //Readd handler
                system_combobox.CurrentChanged += SubsystemCombobox_CurrentChanged;

                //shouldnt be null if the combo item exists
                ComboBoxMember main_item = system_combobox.GetItems().Skip(1).First();
                // The main entry is enabled only when the project dictionary holds data with a
                // valid main export view id and the view with the stored unique id still exists in
                // doc.
                var proj_dic_access = new ProjectDictionaryAccess(doc);
                bool worked = proj_dic_access.deserializeFromDictionary(SystemGenerateData.ProjectDependendData.Key, out SystemGenerateData.ProjectDependendData projData);

                if (worked)
                {
                    worked = projData != null && projData.MainSystemExportViewId != ElementId.InvalidElementId.IntegerValue;
                }

                if (worked)
                {
                    worked = doc.GetElement(projData.MainSystemExportViewUniqueID) != null;
                }

                main_item.Enabled = worked;
                
                View activeView = uiApp.ActiveUIDocument.ActiveGraphicalView;
                // The active view's subsystem name parameter decides the selection: a visible item
                // with that exact text, otherwise the first item.
                DBUtils.Parameters.readParameter(activeView, SharedParameter.Parameter.BrareRio_SubsystemName, out string current_system);

                //Is there a active system set, then use this,
                //Else if we are currently in the systems analysis view, then set this as so
                //else use the first entry
                if (!string.IsNullOrWhiteSpace(current_system))
                {
                    system_combobox.Current = system_combobox.GetItems().FirstOrDefault(i => i.Visible && (i.ItemText == current_system)) ?? system_combobox.GetItems().First();
                }
                else
                {
                    // With no subsystem name set, the main entry is chosen only if it was enabled
                    // above and the active view is the main export view. projData is dereferenced
                    // only when worked is true.
                    ComboBoxMember new_current = (worked) && (projData.MainSystemExportViewUniqueID == activeView.UniqueId) ? main_item : system_combobox.GetItems().First();
                    system_combobox.Current = new_current;
                }

                // Removing before adding keeps the handler from being attached twice when this
                // method runs repeatedly.
                system_combobox.DropDownOpened -= Combobox_DropDownOpened;
                system_combobox.DropDownOpened += Combobox_DropDownOpened;

                SubsystemComboIsDirty = false;
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
            finally
            {
                Application.Instance.popRevitDocumentContext();
            }

        }

        /// <summary>
        /// Rebuilds the items from the active document only when SubsystemComboIsDirty is set.
        /// Otherwise the drop-down shows the items from the last build.
        /// </summary>
        private static void Combobox_DropDownOpened(object sender, ComboBoxDropDownOpenedEventArgs e)
        {
            if (sender is ComboBox combo_item)
            {
                if (SubsystemComboIsDirty)
                {
                    Document doc = e.Application.ActiveUIDocument.Document;
                    UpdateSubsystemPanelItems(doc);
                }
            }
        }

        /// <summary>
        /// Is the combobox read based on foldercontent or cached data in a project dictionary
        /// </summary>
        public static bool SubsystemComboIsDirty { get; set; } = true;

        /// <summary>
        /// Created lazily and shared by all callers; GetSubsystemViewsNameSubdirectory clears and
        /// refills it when it is passed in.
        /// </summary>
        public static SortedSet<int> SubsystemViewIDs => _subsystemViewIDs ?? (_subsystemViewIDs = new SortedSet<int>());
        private static SortedSet<int> _subsystemViewIDs = null;

        /// <summary>
        /// Returns subsystem name to folder pairs sorted by name, and refills elemIds (null is
        /// allowed) with the view ids behind them. When the main system preview path is empty, the
        /// result and elemIds are both left empty.
        /// </summary>
        public static SortedList<string, string> GetSubsystemViewsNameSubdirectory(Document doc, SortedSet<int> elemIds)
        {
            SortedList<string, string> fullname_viewDirectories = new SortedList<string, string>();
            elemIds?.Clear();

            string path = Application.Instance.MainSystemPathNamePreview(doc);

            if (string.IsNullOrWhiteSpace(path))
            {
                return fullname_viewDirectories;
            }

            // A relative fallback folder name, for example "Bridge_subsystems" for a main file
            // "C:\p\Bridge.cdb". CreateSubsystemCdbFullPath later resolves it against the main
            // file's folder.
            string defaultSubdirectory = Path.GetFileNameWithoutExtension(path) + "_subsystems";

            List<View3D> temp_views = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().Where(v3 => !v3.IsTemplate).ToList();

            // Sorting by ascending element id means that when several views carry the same
            // subsystem name, the lowest-id view is the one whose folder and id are kept.
            temp_views.Sort((a, b) =>
            {
                return a.Id.IntegerValue > b.Id.IntegerValue ? 1
                : a.Id.IntegerValue < b.Id.IntegerValue ? -1
                : 0;
            });

            foreach (View3D temp_view in temp_views)
            {
                DBUtils.Parameters.readParameter(temp_view, SharedParameter.Parameter.BrareRio_SubsystemName, out string systemName);
                if (!string.IsNullOrWhiteSpace(systemName))
                {
                    bool worked = DBUtils.Parameters.readParameter(temp_view, SharedParameter.Parameter.BrareRio_SubsystemPath, out string subdirectory);
                    if (!worked || string.IsNullOrWhiteSpace(subdirectory))
                    {
                        subdirectory = defaultSubdirectory;
                    }

                    if (!fullname_viewDirectories.ContainsKey(systemName))
                    {
                        fullname_viewDirectories.Add(systemName, subdirectory);
                        elemIds?.Add(temp_view.Id.IntegerValue);
                    }
                }
            }

            return fullname_viewDirectories;
        }

        /// <summary>
        /// Builds "&lt;folder&gt;\&lt;name&gt;.cdb" next to the main system file. An empty folder
        /// becomes "&lt;main name&gt;_subsystems" beside the main file, and a relative folder is
        /// made absolute against the main file's directory. For example, main "C:\p\Bridge.cdb"
        /// with name "Deck" and no folder gives "C:\p\Bridge_subsystems\Deck.cdb". A missing name
        /// or main path yields an empty string.
        /// </summary>
        public static string CreateSubsystemCdbFullPath(Document doc, string subSystemName, string subSystemPath)
        {
            if (string.IsNullOrWhiteSpace(subSystemName))
            {
                Debug.rvt_assert(false, "Can't create path for subsystem without name for subsystem!");
                return string.Empty;
            }

            string main_system = Application.Instance.MainSystemPathName(doc);
            if (string.IsNullOrWhiteSpace(main_system))
            {
                return string.Empty;
            }
            string directory = Path.GetDirectoryName(main_system);
            if (string.IsNullOrWhiteSpace(subSystemPath))
            {
                subSystemPath = Path.Combine(directory, Path.GetFileNameWithoutExtension(main_system) + "_subsystems");
            }
            else if (!Path.IsPathRooted(subSystemPath))
            {
                subSystemPath = FileSystem.Utils.makeAbsolutePath(subSystemPath, directory);
            }

            return Path.Combine(subSystemPath, subSystemName) + ".cdb";
        }

        /// <summary>
        /// The resource strings are read once and cached. The intro's length is what readers of
        /// LongDescription skip over.
        /// </summary>
        static string SubsystemToolTipFormat
        {
            get { return _subsystemToolTipFormat ?? (_subsystemToolTipFormat = LocalResources.Instance.GetString("SUBSYS_TT_RIBBON_CB_ITEM")); }
        }
        static string _subsystemToolTipFormat = null;

        static string SubsystemLongDescriptionIntro
        {
            get { return _subsystemLongdescriptionIntro ?? (_subsystemLongdescriptionIntro = LocalResources.Instance.GetString("SUBSYS_TT_RIBBON_CB_ITEM_LONG")); }
        }
        static string _subsystemLongdescriptionIntro = null;

        /// <summary>
        /// Path.GetFileNameWithoutExtension drops anything after the last dot, so a subsystem named
        /// "Deck.v2" appears as "Deck" in the tooltip.
        /// </summary>
        static string CreateSubsystemTooltip(string fullfilename)
        {
            return string.Format(SubsystemToolTipFormat, Path.GetFileNameWithoutExtension(fullfilename));
        }

        static string CreateSubsystemLongDescription(string subSystemPath)
        {
            // AppendLine writes Environment.NewLine, which matches the prefix length that
            // GetCurrentSystemFullname and the Set methods cut off. An empty path gives an empty
            // description, and readers treat that as "no subsystem folder".
            return string.IsNullOrWhiteSpace(subSystemPath) ? string.Empty : new StringBuilder().Append(SubsystemLongDescriptionIntro).AppendLine().Append(subSystemPath).ToString();
        }
        /// <summary>
        /// Looks for a PNG with the same base name beside the subsystem's .cdb file and falls back
        /// to the logo on any failure. An empty cdb path becomes an empty png path, which
        /// File.Exists rejects, so the logo is used.
        /// </summary>
        static System.Windows.Media.Imaging.BitmapImage GetSubsystemTooltipImage(Document doc, string subSystemName, string subSystemPath)
        {
            try
            {
                string pictureAssociatedPath = Path.ChangeExtension(CreateSubsystemCdbFullPath(doc, subSystemName, subSystemPath), "png");

                if (File.Exists(pictureAssociatedPath))
                {
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(pictureAssociatedPath, UriKind.Absolute));
                }
                return new System.Windows.Media.Imaging.BitmapImage(BrarerioLargeIconUri);
            }
            catch (Exception)
            {
                return new System.Windows.Media.Imaging.BitmapImage(BrarerioLargeIconUri);
            }
        }
        static Uri BrarerioLargeIconUri { get; } = new Uri("pack://application:,,,/elbenor_wpf_resources_fea;component/Images/BrareRio_Logo_64_96dpi.png");

        /// <summary>
        /// Returns the main system path when the current item has no stored folder. Otherwise it
        /// returns the .cdb path built from the item text and the folder recovered from its
        /// LongDescription. The result is empty when the combo box or its current item is missing.
        /// </summary>
        public static string GetCurrentSystemFullname(UIApplication uiApp)
        {
            UIApplication app = uiApp ?? Application.Instance.RevitUIApplication;
            ComboBox system_combobox = RevitRibbonHelper.getPanelItem(app, "brarerio_fea_analysis_panel", "brarerio_system_combobox") as ComboBox;

            if (null == system_combobox || null == system_combobox.Current)
            {
                return string.Empty;
            }

            if(string.IsNullOrWhiteSpace(system_combobox.Current.LongDescription))
            {
                return Application.Instance.MainSystemPathName(app.ActiveUIDocument.Document);
            }
            
            string subsystemName = system_combobox.Current.ItemText;
            string subsystemPath = system_combobox.Current.LongDescription.Substring(SubsystemLongDescriptionIntro.Length + Environment.NewLine.Length); 

            return CreateSubsystemCdbFullPath(app.ActiveUIDocument.Document, subsystemName, subsystemPath);
        }

        /// <summary>
        /// Reacts to user selection. A subsystem entry activates its 3D view, and the main entry
        /// activates the main export view.
        /// </summary>
        private static void SubsystemCombobox_CurrentChanged(object sender, ComboBoxCurrentChangedEventArgs e)
        {
           
            // Only for combobox we do sth
            if ( !(sender is ComboBox system_combobox) )
            {
                return;
            }

            // And make sure we call the right routine  
            try
            {
                Document doc = e.Application.ActiveUIDocument.Document;

                string subsystem_name = e.NewValue.ItemText;

                // Is it a subsystem? if yes, do not read or change the options, 
                if (e.NewValue.GroupName == LocalResources.Instance.GetString("STR_SUBSYSTEMS"))
                {
                    // GetSubsystemViews sorts by name and then by id, so this match is the
                    // lowest-id view for the name, the same view that
                    // GetSubsystemViewsNameSubdirectory keeps.
                    var sys_view_ids = SubsystemIntegration.GetSubsystemViews(doc);
                    var match = sys_view_ids.FirstOrDefault(i => i.Item1 == subsystem_name);

                    if (null != match)
                    {
                        e.Application.ActiveUIDocument.ActiveView = doc.GetElement(match.Item2) as View;
                    }
                    else
                    {
                        // The view behind this entry no longer exists, so the next drop-down
                        // opening rebuilds the list.
                        SubsystemComboIsDirty = true;
                    }
                }
                else
                {
                    ComboBox system_box = RevitRibbonHelper.getPanelItem(e.Application, "brarerio_fea_analysis_panel", "brarerio_system_combobox") as ComboBox;

                    if (null == system_box || null == system_box.Current)
                    {
                        return;
                    }

                    // Index 1 is the main system entry. A disabled entry is ignored here.
                    if ((e.NewValue == system_box.GetItems().Skip(1).First()) && e.NewValue.Enabled)
                    {
                        var proj_dic_access = new ProjectDictionaryAccess(doc);
                        bool worked = proj_dic_access.deserializeFromDictionary(SystemGenerateData.ProjectDependendData.Key, out SystemGenerateData.ProjectDependendData projData);

                        if (worked && projData != null)
                        {
                            View sys_view = doc.GetElement(projData.MainSystemExportViewUniqueID) as View;
                            if (null != sys_view)
                            {
                                e.Application.ActiveUIDocument.ActiveView = sys_view;
                            }
                            else
                            {
                                // The stored main export view is gone, so the entry is disabled
                                // until UpdateSubsystemPanelItems or SetCurrentSystemMainItem
                                // enables it again.
                                e.NewValue.Enabled = false;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Debug.rvt_assert(false, exc.Message);
            }
        }

        /// <summary>
        /// Lists every non-template 3D view with a subsystem name, duplicates included. The list is
        /// ordered by ordinal-insensitive culture string comparison of the name, then by ascending
        /// element id.
        /// </summary>
        public static List<Tuple<string, ElementId>> GetSubsystemViews(Document doc)
        {
            var sys_view_ids = new List<Tuple<string, ElementId>>();
            List<View3D> temp_views = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().Where(v3 => !v3.IsTemplate).ToList();

            foreach (View3D temp_view in temp_views)
            {
                DBUtils.Parameters.readParameter(temp_view, SharedParameter.Parameter.BrareRio_SubsystemName, out string systemName);

                if (!string.IsNullOrWhiteSpace(systemName))
                {
                    sys_view_ids.Add(new Tuple<string, ElementId>(systemName, temp_view.Id));
                }
            }
            sys_view_ids.Sort((a, b) =>
            {
                int result = string.Compare(a.Item1, b.Item1);
                if (result != 0)
                {
                    return result;
                }
                else
                {
                    return a.Item2.IntegerValue > b.Item2.IntegerValue ? 1
                    : a.Item2.IntegerValue < b.Item2.IntegerValue ? -1
                    : 0;
                }
            });
            return sys_view_ids;
        }
        /// <summary>
        /// Selects the item matching a name and, when subsystemPath is not empty, also its stored
        /// folder. If no item matches, it falls back to the first item. The handler is detached so
        /// that selecting in code does not switch views.
        /// </summary>
        public static void SetCurrentSystemItem (UIApplication uiApp, string subsystemName, string subsystemPath)
        {
            try 
            {
                ComboBox system_box = RevitRibbonHelper.getPanelItem(uiApp, "brarerio_fea_analysis_panel", "brarerio_system_combobox") as ComboBox;

                if (null == system_box || null == system_box.Current)
                {
                    return;
                }

                string currentItem = system_box.Current.ItemText ?? string.Empty;
                // The folder is recovered by skipping the intro text and newline that
                // CreateSubsystemLongDescription put in front of it.
                string currentItemPath = string.IsNullOrWhiteSpace(system_box.Current.LongDescription) ? string.Empty : system_box.Current.LongDescription.Substring(SubsystemLongDescriptionIntro.Length + Environment.NewLine.Length);

                if (currentItem == subsystemName && currentItemPath == subsystemPath)
                {
                    return;
                }

                system_box.CurrentChanged -= SubsystemCombobox_CurrentChanged;

                var match = system_box.GetItems().FirstOrDefault(i => i.ItemText == subsystemName);

                bool gotit = (null != match);
                if (gotit)
                {
                    // An empty subsystemPath accepts the first item with that text, whatever its
                    // folder.
                    gotit = string.IsNullOrWhiteSpace(subsystemPath);
                    if (!gotit)
                    {
                        string matchPath = string.IsNullOrWhiteSpace(match.LongDescription) ? string.Empty : match.LongDescription.Substring(SubsystemLongDescriptionIntro.Length + Environment.NewLine.Length);
                        gotit = (matchPath == subsystemPath);
                    }
                    if (gotit)
                    {
                        system_box.Current = match;
                    }
                }

                if (!gotit)
                {
                    system_box.Current = system_box.GetItems().First();
                }

                system_box.CurrentChanged += SubsystemCombobox_CurrentChanged;

            }
            catch (Exception exc)
            {
                Debug.rvt_assert(false, exc.Message);
            }
        }
        /// <summary>
        /// Re-enables the main entry (index 1) and selects it without triggering the view switch in
        /// SubsystemCombobox_CurrentChanged. Failures are both asserted and logged with source and
        /// stack trace.
        /// </summary>
        public static void SetCurrentSystemMainItem(UIApplication uiApp)
        {
            try
            {
                ComboBox system_box = RevitRibbonHelper.getPanelItem(uiApp, "brarerio_fea_analysis_panel", "brarerio_system_combobox") as ComboBox;

                if (null == system_box || null == system_box.Current)
                {
                    return;
                }

                var main_item = system_box.GetItems().Skip(1).First();
                // Enabled is set even when the main entry is already current, so a previously
                // disabled entry becomes usable again.
                main_item.Enabled = true;

                if (system_box.Current == main_item)
                {
                    return;
                }

                system_box.CurrentChanged -= SubsystemCombobox_CurrentChanged;

                system_box.Current = main_item;

                system_box.CurrentChanged += SubsystemCombobox_CurrentChanged;
            }
            catch (Exception exc)
            {
                string message = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}", exc.Message, exc.Source, exc.StackTrace);
                Debug.rvt_assert(false, message);
                Application.Instance.logError(message);
            }
        }
    }
}

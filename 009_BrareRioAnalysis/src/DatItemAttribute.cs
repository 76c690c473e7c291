using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    /// <summary>
    /// multipurpose help for fields used in DAT-context,
    /// read over DatItemAttribute.InitAttributeDictionary().
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DatItemAttribute : Attribute
    {
        // member variables in the sequence of the public properties.

        /// <summary>
        /// defines the name of the command line
        /// </summary>
        private string _stamp;

        /// <summary>
        /// optional description makes easier to understand by
        /// providing a more descriptive attribute name
        /// </summary>
        private string _description;

        /// <summary>
        /// optional formatter specification like "0.", "e3.1", "NONE".
        /// nether to be used in conjunction with the ":f" ":l" ":L"
        /// </summary>
        private string _format;

        /// <summary>
        /// optional unit name like "[kN]" Pa, "[m]", "[o]".
        /// Writes as the exact string which has been specified
        /// </summary>
        private string _unit;

        /// <summary>
        /// optional default value to be used, when no explizit value
        /// has been provides by the creator.
        /// </summary>
        private object _default;


        /// <summary>
        /// constructor with the one and only mandatory argument:
        /// the name of the command accords to the dat specification (not the Propertyname)
        /// </summary>
        /// <param name="stamp"></param>
        public DatItemAttribute(string stamp)
        {
            _stamp = stamp;
        }



        /// <summary>
        /// the exact name of the DAT command will be used as value for the field/property (e.g. "nr", "nsta", "cc").
        /// </summary>
        public virtual string Stamp { get { return _stamp; } }

        /// <summary>
        /// description to provide a more readable keyword in writing destination
        /// </summary>
        public virtual string Description { get { return _description; } set { _description = value; } }


        /// <summary>
        /// optional formatter specification like "0.", "e3.1", "NONE".
        /// nether to be used in conjunction with the ":f" ":l" ":L"
        /// </summary>
        public virtual string Format { get { return _format; } set { _format = value; } }


        /// <summary>
        /// optional unit name like "[kN]" Pa, "[m]", "[o]".
        /// Writes as the exact string which has been specified
        /// </summary>
        public virtual string Unit { get { return _unit; } set { _unit = value; } }


        /// <summary>
        /// optional default value to be used, when no explizit value
        /// has been provides by the creator.
        /// </summary>
        public virtual object Default { get { return _default; } set { _default = value; } }



        /// <summary>
        /// Maps each stamp to (format, unit, description), using only fields declared directly on
        /// thisType; inherited fields are skipped.
        /// </summary>
        public static Dictionary<string, (string, string, string)> InitAttributeDictionary(Type thisType)
        {
            try
            {
                Dictionary<string, (string, string, string)> attrDict = new();

                TypeInfo ti = thisType.GetTypeInfo();
                FieldInfo[] fieldInfos = ti.DeclaredFields.ToArray();
                foreach (FieldInfo fi in fieldInfos)
                {
                    string stampKey = string.Empty;
                    string description = string.Empty;
                    string format = string.Empty;
                    string unit = string.Empty;

                    // DeclaredFields also contains static fields, but this lookup has no Static
                    // flag, so static fields give null and are skipped.
                    FieldInfo f_info = thisType.GetField(fi.Name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    // Only the first custom attribute is checked; a field whose DatItemAttribute
                    // is not its first attribute is ignored.
                    var item_attrs = f_info?.CustomAttributes.FirstOrDefault();

                    if (item_attrs?.AttributeType == typeof(DatItemAttribute))
                    {
                        // A missing or empty stamp leaves stampKey empty, and the field is
                        // skipped.
                        stampKey = (item_attrs.ConstructorArguments.FirstOrDefault().Value as string)?.Substring(0) ?? string.Empty;
                        if (!string.IsNullOrEmpty(stampKey))
                        {
                            foreach (var attr in item_attrs.NamedArguments)
                            {
                                switch (attr.MemberName)
                                {
                                    case "Description": description = (attr.TypedValue.Value as string)?.Substring(0) ?? string.Empty; break;
                                    case "Format": format = (attr.TypedValue.Value as string)?.Substring(0) ?? string.Empty; break;
                                    case "Unit": unit = (attr.TypedValue.Value as string)?.Substring(0) ?? string.Empty; break;
                                }
                            }
                            // If two fields share a stamp, the first field declared wins.
                            if (!attrDict.ContainsKey(stampKey))
                                attrDict.Add(stampKey, (format, unit, description));
                        }
                    }
                }

                return attrDict;
            }
            catch (Exception e)
            {
                // On failure the method returns null, and callers then get a null dictionary.
                Debug.rvt_assert(false, e.Message);
            }
            return default;
        }



        /// <summary>
        /// Writes each attributed field's Default into the instance; a field without a Default
        /// named argument is set to null or to its type default.
        /// </summary>
        public static void SetDefaultValues(object instance)
        {
            Type thisType = instance.GetType();

            try
            {
                TypeInfo ti = thisType.GetTypeInfo();
                FieldInfo[] fieldInfos = ti.DeclaredFields.ToArray();
                foreach (FieldInfo fi in fieldInfos)
                {
                    FieldInfo f_info = thisType.GetField(fi.Name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    var item_attrs = f_info?.CustomAttributes.FirstOrDefault();

                    if (item_attrs?.AttributeType == typeof(DatItemAttribute))
                    {
                        var dv = item_attrs.NamedArguments.FirstOrDefault(arg => arg.MemberName == "Default");
                        // SetValue throws if the type of the default value does not fit the field,
                        // and the catch then stops the remaining fields.
                        f_info.SetValue(instance, dv.TypedValue.Value);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
        }
    }

    /// <summary>
    /// Provides static functions to resolve the path of the database
    /// a design takes its data from.
    /// </summary>
    public class DesignDataSourcePath
    {
        private string _fullPath;

        public string FullPath => _fullPath;

        private string _relativePath;
        public string RelativePath => _relativePath;

        private string _taggedRelativePath;
        public string TaggedRelativePath => _taggedRelativePath;


        /// <summary>
        /// -1 unresolved, 0 main system, 1 standard subsystem, 2 custom folder.
        /// </summary>
        private int _pathNature = -1;

        public bool IsMainSystem => _pathNature == 0;
        public bool IsStandardSubsystem => _pathNature == 1;
        public bool IsCustomSystem => _pathNature == 2;

        private DesignDataSourcePath()
        { }

        /// <summary>
        /// convention:
        ///     mainsystem.cdb
        ///     mainsystem_subsystems\sub1.cdb
        ///     mainsystem_subsystems\{folder1\sub2.cdb, ...}
        ///     c:\xyz\abc.cdb
        /// </summary>
        public static DesignDataSourcePath CreateFromView(Document doc, View current_view)
        {
            string dsp_fullname;
            string dsp_relpath;
            string dsp_taggedpath;
            int path_nature = -1;


            string datafile_fullname = Application.Instance.MainSystemPathName(doc);
            if (string.IsNullOrWhiteSpace(datafile_fullname))
                return default;

            // A blank or missing view parameter falls through to the main system database.
            DBUtils.Parameters.readParameter(current_view, SharedParameter.Parameter.BrareRio_SubsystemName, out string dsp);

            if (!string.IsNullOrWhiteSpace(dsp))
            {
                // if custom source path is set, we have to get the directory files
                bool path_is_relative = DBUtils.Parameters.readParameter(current_view, SharedParameter.Parameter.BrareRio_SubsystemPath, out string dsp_type);
                // With no usable path type the name is taken from the "<main>_subsystems" folder
                // next to the main system file, for example C:\p\M.cdb plus "S1" gives
                // C:\p\M_subsystems\S1.cdb.
                if (!path_is_relative || string.IsNullOrWhiteSpace(dsp_type))
                {
                    // default path from newer addin
                    path_nature = 1;
                    dsp_type = Path.Combine(Path.GetDirectoryName(datafile_fullname), Path.GetFileNameWithoutExtension(datafile_fullname) + "_subsystems");
                    dsp_fullname = Path.Combine(dsp_type, dsp) + ".cdb";
                    dsp_relpath = Path.Combine("..", Path.GetFileName(dsp_type), dsp + ".cdb");
                    dsp_taggedpath = CreateRelativeSubsystemPath(dsp_fullname);
                }
                else
                {
                    path_nature = 2;
                    // A relative custom folder is resolved against the folder of the main system
                    // file.
                    if (!Path.IsPathRooted(dsp_type))
                    {
                        dsp_type = FileSystem.Utils.makeAbsolutePath(dsp_type, Path.GetDirectoryName(datafile_fullname));
                    }
                    string abs_custom_name = Path.Combine(dsp_type, dsp) + ".cdb";
                    dsp_fullname = abs_custom_name;
                    // For a custom folder all three paths are the same absolute name.
                    dsp_relpath = abs_custom_name;
                    dsp_taggedpath = abs_custom_name;
                }
            }
            else
            {
                // default input of younger version
                path_nature = 0;
                dsp_fullname = datafile_fullname;
                dsp_relpath = Path.Combine("..", Path.GetFileName(dsp_fullname));
                dsp_taggedpath = TaggedMainSystemPath();
            }

            return new DesignDataSourcePath()
            {
                _fullPath = dsp_fullname,
                _relativePath = dsp_relpath,
                _taggedRelativePath = dsp_taggedpath,
                _pathNature = path_nature
            };
        }

        /// <summary>
        /// handles the 3 different kinds of specifications of the DesignDataSource.
        /// </summary>
        public static DesignDataSourcePath CreateFromDesignItem(Document doc, DesignItemBase designItem)
        {
            string dsp_fullname;
            string dsp_relpath;
            int path_nature = 2;


            string datafile_fullname = Application.Instance.MainSystemPathName(doc);
            if (string.IsNullOrWhiteSpace(datafile_fullname))
                return default;

            string dsp = designItem.SourceDatabase;

            // An empty source means the main system.
            if (string.IsNullOrWhiteSpace(dsp)) dsp = "<mainsystem>";

            dsp_fullname = dsp;
            dsp_relpath = dsp;


            // <mainsystem>, <mainsystem>\\xyz.cdb, <Subsystems>\\a.cdb, <Subsystems>\\folder1\\b.cdb
            int ib = dsp.IndexOf('<');
            if (ib >= 0)
            {
                int ie = dsp.IndexOf('>', ib);
                if (ie > ib)
                {
                    // The tag is compared without spaces and without case, so "< MainSystem >"
                    // also matches.
                    string s = dsp.Substring(ib, ie - ib + 1).Replace(" ", "").ToLower();
                    bool is_subsystem = (s == "<subsystems>");
                    bool is_main = (s == "<mainsystem>");
                    if (is_subsystem)
                    {
                        path_nature = 1;
                        string dsp_path = Path.Combine(Path.GetDirectoryName(datafile_fullname), Path.GetFileNameWithoutExtension(datafile_fullname) + "_subsystems");
                        string rest = dsp.Substring(ie + 1);
                        // Plain concatenation: rest has to start with a separator, for example
                        // "\a.cdb".
                        dsp_fullname = dsp_path + rest;
                        // The leading separator of rest is trimmed, so "\folder1\b.cdb" gives the
                        // relative path "..\M_subsystems\folder1\b.cdb".
                        dsp_relpath = Path.Combine("..", Path.GetFileName(dsp_path), rest.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    }
                    else if (is_main)
                    {
                        path_nature = 0;
                        dsp_fullname = datafile_fullname;
                        dsp_relpath = Path.Combine("..", Path.GetFileName(dsp_fullname));
                    }
                }
            }
            else if (dsp.StartsWith(@"..\"))
            {
                // that would be a support of "relative pathnames"...
                string rest = dsp.Substring(3);
                dsp_fullname = Path.Combine(Path.GetDirectoryName(datafile_fullname), rest);

                // Compared against doc.Title, not the main system file name; the two must match
                // for this to be recognized.
                if (rest == doc.Title + ".cdb")
                {
                    path_nature = 0;
                    dsp = TaggedMainSystemPath();
                }
                else if (rest.StartsWith(doc.Title + @"_subsystems"))
                {
                    path_nature = 1;
                    dsp = CreateRelativeSubsystemPath(dsp);
                }
            }
            else if (Path.IsPathRooted(dsp))
            {
                // full absolute path name support (experimental - because of potential misconfiguration)
                int _idx = -1;
                // Requires "_subsystems" followed by a separator somewhere after it; otherwise the
                // path stays a custom one (nature 2).
                if ((_idx = dsp.LastIndexOf("_subsystems")) > 0)
                {
                    // test needed, whether pathname contains a setup of "....._subsystems" directly followed by a DirSeparator
                    _idx = dsp.IndexOf(Path.DirectorySeparatorChar, _idx);
                    if (_idx > 0)
                    {
                        path_nature = 1;
                        // The rest of the path is moved under this model's subsystem folder, even
                        // if the absolute path pointed to another model's folder.
                        string dsp_path = Path.Combine(Path.GetDirectoryName(datafile_fullname), Path.GetFileNameWithoutExtension(datafile_fullname) + "_subsystems");
                        string rest = dsp.Substring(_idx + 1);
                        dsp_fullname = Path.Combine(dsp_path, rest);
                        dsp_relpath = Path.Combine("..", Path.GetFileName(dsp_path), rest);
                    }
                }
            }



            return new DesignDataSourcePath()
            {
                _fullPath = dsp_fullname,
                _relativePath = dsp_relpath,
                _taggedRelativePath = dsp,
                _pathNature = path_nature
            };
        }

        public string GetSourceDesignation()
        {
            switch (_pathNature)
            {
                case 0: return LocalResources.Instance.GetString("STR_MAIN_SYSTEM");
                case 1: return Path.GetFileNameWithoutExtension(_fullPath);
                // A custom source shows its name and, on a second line, its folder in parentheses.
                case 2: return new StringBuilder(Path.GetFileNameWithoutExtension(_fullPath)).AppendLine().AppendFormat("({0})", Path.GetDirectoryName(_fullPath)).ToString();
                default: return LocalResources.Instance.GetString("STR_UNKNOWN");
            }
        }

        private static string CreateRelativeSubsystemPath(string cdb_source_file)
        {
            string marker = "_subsystems" + Path.DirectorySeparatorChar;
            int idx = cdb_source_file.LastIndexOf(marker);
            string rest = idx >= 0 ? cdb_source_file.Substring(idx + marker.Length) : Path.GetFileName(cdb_source_file);
            return ".." + Path.DirectorySeparatorChar + "<subsystems>" + Path.DirectorySeparatorChar + rest;
        }

        public static string TaggedMainSystemPath()
        {
            return ".." + Path.DirectorySeparatorChar + "<mainsystem>";
        }
    }
}

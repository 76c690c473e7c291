/*
 * Maps a design calculation state to a brush loaded lazily from a shared WPF resource dictionary.
 * Also provides static helpers that propose unique design names, build design subdirectory paths
 * and file names, and collapse ".." segments in paths. Other helpers delete or rename calculation
 * files on disk. All of the cleanup entry points go through CleanUpBrarerioCalculationFiles, and
 * each caller passes its own list of extensions to keep. Most file-system failures are caught and
 * reported through the debug assertion rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Globalization;
using BrareRio.Analysis.UI;
using System.IO;
using System.Threading;

namespace BrareRio.Analysis
{
  /// <summary>
  /// One-way converter that turns a boxed DesignCalculationState into a brush for display;
  /// converting back is not supported.
  /// </summary>
  public sealed class StateToBrushConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A null value or a value of another type fails this test, so the converter throws
      // ArgumentException.
      if (value is DesignCalculationState?)
      {
        switch ((value as DesignCalculationState?).Value)
        {
          case DesignCalculationState.NotCalculated:
            // Each brush is looked up only on its first use and is then cached in a static field
            // shared by all converter instances.
            return _sign0 ?? (_sign0 = InitBrush("PlbMissingDocDrawingBrush"));
          case DesignCalculationState.Calculated:
            return _sign1 ?? (_sign1 = InitBrush("PlbOKDocDrawingBrush"));
          // An out-of-date calculation uses the same cached brush as a current one.
          case DesignCalculationState.CalculationOutOfDate:
            return _sign1 ?? (_sign1 = InitBrush("PlbOKDocDrawingBrush"));
          case DesignCalculationState.CalculationErrors:
            return _sign2 ?? (_sign2 = InitBrush("PlbDocumentDrawingBrush"));
          default:
            // Enum values outside the listed cases fall back to white instead of throwing.
            return Brushes.White;
        }
      }
      else
        throw new ArgumentException();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }


    #region Privat

    /// <summary>
    /// Loads the resource dictionary once into the static field and returns the named brush; if the
    /// key is absent or is not a Brush, dark gray is returned.
    /// </summary>
    private Brush InitBrush(string res_name)
    {
      if (_resdict == null)
      {
        _ = new Uri("pack://application:,,,/elbenor_wpf_resources_fea;component/Sketch/");
        _resdict = new ResourceDictionary() { Source = new Uri("pack://application:,,,/elbenor_wpf_resources_fea;component/ResourceDictionary.xaml") };
      }

      if (_resdict == null)
        return Brushes.Red;

      var b = _resdict[res_name] as Brush;

      return b ?? Brushes.DarkGray;
    }

    static private Brush _sign0, _sign1, _sign2;

    static private ResourceDictionary _resdict;

    #endregion

  }

  public static class AnalysisDesignUtil
  {

    /// <summary>
    /// Collects the names of all existing designs of type T so that the proposed name avoids them
    /// and stays within the maximum design name length.
    /// </summary>
    public static string CreateDesignNameProposal<T>() where T : DesignItemBase, new()
    {
      string[] known_designs = AnalysisDesignManager.Instance.GetTypedDesignItems<T>().Select(item => item.Name).ToArray<string>();
      return Glossary.BuildUniqueName(LocalResources.Instance.GetString("STR_NEW_GROUP"), known_designs, CommonConstants.MaxDesignNameLength);
    }

    public static string CreateDesignNameProposal(string[] known_designs)
    {
      return Glossary.BuildUniqueName(LocalResources.Instance.GetString("STR_NEW_GROUP"), known_designs, CommonConstants.MaxDesignNameLength);
    }

    /// <summary>
    /// Resolves the document's main system path and delegates to the string overload.
    /// </summary>
    public static string DesignSubdirectoryPath(Autodesk.Revit.DB.Document doc, DesignCategory category)
    {
      return DesignSubdirectoryPath(Application.Instance.MainSystemPathName(doc), category);
    }

    public static string DesignSubdirectoryPath(string mainSystemPathName, DesignCategory category)
    {
      try
      {
        // The exception thrown here is caught by the handler below, so for Count the method
        // returns an empty string.
        if (category == DesignCategory.Count)
          throw new ArgumentException("Undefined Category!");

        // For example, Column gives "_column_design".
        string end = "_" + category.ToString().ToLower() + "_design";

        if (Application.IsInvalidPathName(mainSystemPathName))
          return string.Empty;

        // For example, "C:\proj\model.ext" with Beam gives "C:\proj\model_beam_design\", always
        // ending in a separator.
        var sb = new StringBuilder(255);
        sb.Append(Path.GetDirectoryName(mainSystemPathName)).Append(Path.DirectorySeparatorChar);
        sb.Append(Path.GetFileNameWithoutExtension(mainSystemPathName));
        sb.Append(end).Append(Path.DirectorySeparatorChar);

        return sb.ToString();
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Builds "&lt;category&gt;_&lt;name&gt;", for example "slab_A1" for Slab and "A1"; the name is
    /// validated rather than sanitized.
    /// </summary>
    public static string CreateDesignFileName(DesignCategory category, string designName)
    {
      if (category == DesignCategory.Count)
        throw new ArgumentException("Unspecific design!");

      var fileName = new StringBuilder(category.ToString().ToLower(), 64);
      fileName.Append("_").Append(designName);

      var filenameAsStr = fileName.ToString();
      // Rejects any name that contains an invalid design-name character or ends in a dot.
      if (
        filenameAsStr.IndexOfAny(CommonConstants.InvalidDesignNameChars) < 0 &&
        filenameAsStr.Last<char>() != '.'
        )
        return filenameAsStr;

      throw new ArgumentException("Unallowed char in design name!");
    }

    /// <summary>
    /// Resolves "." and ".." segments lexically, without touching the file system; a path with no
    /// separator-bounded ".." is returned unchanged.
    /// </summary>
    public static string CompactPath(string path)
    {
      try
      {
        string path_compact = path;

        if (path.Contains(Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar))
        {
          string[] parts = path.Split(Path.DirectorySeparatorChar);
          List<string> path_comps = new List<string>();
          string part_start = string.Empty;
          int length = parts.Count<string>();

          for (int i = 0; i < length; ++i)
          {
            // A leading drive part such as "C:" is kept apart as a prefix, so ".." can never
            // remove it.
            if (i == 0 && parts[i].EndsWith(":"))
              part_start = parts[i];
            else if (i == 0 && parts[i] == string.Empty)
              part_start = Path.DirectorySeparatorChar.ToString();
            else if (parts[i] == "..")
            {
              // A ".." with nothing left to pop ends the loop, and every part after it is dropped.
              int last_index = path_comps.Count - 1;
              if (last_index < 0)
                break;

              path_comps.RemoveAt(last_index);
            }
            else if (parts[i] == "." && i != (length - 1))
              continue;
            else
              path_comps.Add(parts[i]);
          }

          // Example: "C:\a\b\..\c" splits into C:, a, b, .., c; the components become a, c, and
          // the result is "C:\a\c".
          if (string.IsNullOrEmpty(part_start))
            path_compact = Path.Combine(path_comps.ToArray());
          else
            path_compact = part_start + Path.DirectorySeparatorChar + Path.Combine(path_comps.ToArray());
        }

        return path_compact;
      }
      catch (Exception)
      {
        // On any exception the caller receives the original path.
        return path;
      }
    }

    /// <summary>
    /// Files with these extensions are never deleted by the cleanup, even when the cleanup list
    /// includes them.
    /// </summary>
    static string[] ProtectedFileExtensions = new string[] { ".rvt", ".brarerio" };
    /// <summary>
    /// Deletes the calculation files of one file body in a directory. A file is kept if its
    /// extension is protected, if it is in ignore_extensions, or if it is .cdb while a .brarerio
    /// file exists. Otherwise it is deleted when its extension is in the cleanup list or starts
    /// with ".$" or ".#".
    /// </summary>
    public static void CleanUpBrarerioCalculationFiles(string dir, string filename_body, string[] ignore_extensions = null)
    {
      if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(filename_body))
        return;

      try
      {
        DirectoryInfo dinfo = new DirectoryInfo(dir);
        if (!dinfo.Exists)
          return;

        string[] cleanup_extensions = new string[] { ".cdb", ".sdb", ".dat", ".brarerio", ".pririvia", ".gra", ".results", ".lst", ".erg", ".prt", ".plb", ".cde" };

        // Besides body.*, this also matches .dat files carrying an underscore and exactly four
        // extra characters after the body.
        var files = dinfo.GetFiles(filename_body + ".*").Concat(dinfo.GetFiles(filename_body + "_????.dat")).ToArray();
        if (files.Length == 0)
          return;

        bool has_brarerio_file = files.Any(fi => fi.Extension == ".brarerio");

        foreach (FileInfo fileinfo in files)
        {
          var extension = fileinfo.Extension;
          // Extensions are compared case-sensitively, so ".DAT" does not match ".dat".
          if (!(cleanup_extensions.Contains(extension) || extension.StartsWith(".$") || extension.StartsWith(".#")))
            continue;

          if (ProtectedFileExtensions.Contains(extension))
            continue;

          // When a .brarerio file is present the .cdb is kept. .brarerio is also protected above,
          // so it is never deleted here even when listed in cleanup_extensions.
          if (has_brarerio_file && extension == ".cdb")
            continue;

          if (ignore_extensions != null && ignore_extensions.Contains(extension))
            continue;

          // Each delete is tried up to 10 times, with a 500 ms wait between attempts and none
          // after the last. Exceptions other than IOException go to the outer handler and stop the
          // loop over the remaining files.
          int loop_counter = 10;
          do
          {
            try
            {
              fileinfo.Delete();
              break;
            }
            catch (IOException)
            {
              if (loop_counter > 1)
                Thread.Sleep(500);
            }
          } while (--loop_counter > 0);
        }
      }
      catch (Exception ex)
      {
        BrareRio.Debug.rvt_assert(false, ex.Message);
      }
    }

    /// <summary>
    /// Deletes .cdb (unless a .brarerio file exists), .dat, .pririvia, .lst, .erg, .prt, .cde and
    /// the ".$"/".#" files, and keeps the listed result and plot files.
    /// </summary>
    public static void PurgeProjectDirectory(Autodesk.Revit.DB.Document doc)
    {
      string sys = Application.Instance.MainSystemPathNamePreview(doc);
      string dir = System.IO.Path.GetDirectoryName(sys);
      string filename_body = System.IO.Path.GetFileNameWithoutExtension(sys);

      CleanUpBrarerioCalculationFiles(dir, filename_body, new string[] { ".sdb", ".plb", ".gra", ".results", ".dwg" });
    }

    /// <summary>
    /// Keeps the model data (.cdb, .brarerio, .dat) and the results, and deletes only .sdb,
    /// .pririvia, .lst, .erg, .prt, .cde and the ".$"/".#" files.
    /// </summary>
    public static void CleanUpProjectDirectory(Autodesk.Revit.DB.Document doc)
    {
      string sys = Application.Instance.MainSystemPathNamePreview(doc);
      string dir = System.IO.Path.GetDirectoryName(sys);
      string filename_body = System.IO.Path.GetFileNameWithoutExtension(sys);

      CleanUpBrarerioCalculationFiles(dir, filename_body, new string[] { ".cdb", ".brarerio", ".dat", ".plb", ".gra", ".results", ".dwg" });
    }
    /// <summary>
    /// Uses the category subdirectory of the active document and removes file groups that do not
    /// belong to any known column design.
    /// </summary>
    public static void RemoveUnmangedColumnDesignCalculationFiles(Autodesk.Revit.UI.UIApplication app, object data)
    {
      Autodesk.Revit.DB.Document doc = app.ActiveUIDocument.Document;
      CleanUpUnmangedDesignFiles<ColumnDesignItem>(DesignSubdirectoryPath(doc, DesignCategory.Column));
    }

    public static void RemoveUnmangedBeamDesignCalculationFiles(Autodesk.Revit.UI.UIApplication app, object data)
    {
      Autodesk.Revit.DB.Document doc = app.ActiveUIDocument.Document;
      CleanUpUnmangedDesignFiles<BeamDesignItem>(DesignSubdirectoryPath(doc, DesignCategory.Beam));
    }

    public static void RemoveUnmangedSlabDesignCalculationFiles(Autodesk.Revit.UI.UIApplication app, object data)
    {
      Autodesk.Revit.DB.Document doc = app.ActiveUIDocument.Document;
      CleanUpUnmangedDesignFiles<SlabDesignItem>(DesignSubdirectoryPath(doc, DesignCategory.Slab));
    }

    /// <summary>
    /// Keeps .dat and .cdb and removes the other calculation artefacts of the body.
    /// </summary>
    public static void CleanUpBrarerioResultFiles(string dir, string filename_body)
    {
      CleanUpBrarerioCalculationFiles(dir, filename_body, new string[] { ".dat", ".cdb" });
    }

    /// <summary>
    /// Treats each .dat file in the directory as one file group and removes every group whose base
    /// name is not the ProjectFile of a known design of type T.
    /// </summary>
    public static void CleanUpUnmangedDesignFiles<T>(string directory) where T : DesignItemBase, new()
    {
      try
      {
        if (!Directory.Exists(directory))
          return;

        string[] datfilenames = Directory.GetFiles(directory, "*.dat");

        if (datfilenames.Length == 0)
          return;

        List<T> known_designs = AnalysisDesignManager.Instance.GetTypedDesignItems<T>();

        foreach (string datfile in datfilenames)
        {
          string datfilename = Path.GetFileNameWithoutExtension(datfile);
          // The match is an exact, case-sensitive string comparison, and designs with an empty
          // ProjectFile never protect a file.
          if (known_designs.Exists(d => !string.IsNullOrEmpty(d.ProjectFile) && d.ProjectFile == datfilename))
            continue;

          CleanUpBrarerioCalculationFiles(directory, datfilename);
        }
      }
      catch (Exception ex)
      {
        BrareRio.Debug.rvt_assert(false, ex.Message);
      }
    }

    /// <summary>
    /// Renames every "filename.*" in dir to newfilename with the same extension. Returns true when
    /// nothing matches, and false for blank arguments, a missing directory or any failure.
    /// </summary>
    public static bool RenameDesignFiles(string dir, string filename, string newfilename)
    {
      if (string.IsNullOrWhiteSpace(dir) || string.IsNullOrWhiteSpace(filename) || string.IsNullOrWhiteSpace(newfilename))
        return false;

      try
      {
        if (!Directory.Exists(dir))
          return false;

        string[] filenames = Directory.GetFiles(dir, filename + ".*");
        if (filenames.Length == 0)
          return true;

        foreach (string file in filenames)
        {
          string moveTo = Path.Combine(dir, newfilename + Path.GetExtension(file));
          // File.Move throws if the target already exists; the handler then returns false, and
          // files already moved stay renamed.
          File.Move(file, moveTo);
        }
      }
      catch (Exception ex)
      {
        BrareRio.Debug.rvt_assert(false, ex.Message);
        return false;
      }

      return true;
    }
  }

} // !namespace BrareRio.Analysis

using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace BrareRio
{
  /// <summary>
  /// Localized strings of one add-in assembly, in the add-in's language setting or the UI culture.
  /// </summary>
  public class ResourceProvider
  {
    /// <summary>The add-ins; each keeps its own settings (language, help root ...).</summary>
    public enum RevitAddin
    {
      RVT_ADDIN_REVIT,
      FEA,
      FEAX,
      ResultsImport,
      Import,
      Analysis,
      AnalysisAndDesign,
      analysis_design,
      // The analysis add-in's help root is added under analysis_design and read under IL_FEA_INT.
      IL_FEA_INT = analysis_design,
      RXA,
      COLUMN_CALC,
      BrareRio_RevitAddin_Import_ResultPackages,
      ReinforcementDetailing,
      BiMTOOLS,
      SIX,
      DataMgt
    }

    private readonly ResourceManager m_resourceManager;
    private readonly RevitAddin m_addin;

    private ResourceProvider(string baseName, Assembly assembly, RevitAddin addin)
    {
      m_resourceManager = new ResourceManager(baseName, assembly);
      m_addin = addin;
    }

    public static ResourceProvider create(string baseName, Assembly assembly)
    {
      return create(baseName, assembly, RevitAddin.RVT_ADDIN_REVIT);
    }

    public static ResourceProvider create(string baseName, Assembly assembly, RevitAddin addin)
    {
      return new ResourceProvider(baseName, assembly, addin);
    }

    /// <summary>The culture strings are read in.</summary>
    public CultureInfo Culture
    {
      get { return getOverrideCulture(m_addin) ?? Thread.CurrentThread.CurrentUICulture; }
    }

    /// <summary>The string, or the name itself when the assembly has none under that name.</summary>
    public string GetString(string name)
    {
      return GetString(name, name);
    }

    public string GetString(string name, string defaultValue)
    {
      try
      {
        return m_resourceManager.GetString(name, Culture) ?? defaultValue;
      }
      catch (MissingManifestResourceException)
      {
        return defaultValue;
      }
    }

    /// <summary>Language numbers of the BrareRio programs and their cultures.</summary>
    private static readonly string[] s_languageCultures = { "de", "en", "fr" };

    /// <summary>The culture of the add-in's language setting; null when none is set.</summary>
    public static CultureInfo getOverrideCulture(RevitAddin addin)
    {
      int code;
      if (!int.TryParse(Registry.readBrarerioLanguage(addin), out code) || code < 0 || code >= s_languageCultures.Length)
        return null;
      return CultureInfo.GetCultureInfo(s_languageCultures[code]);
    }

    /// <summary>The language number of the add-in's setting, else the one of the UI culture (English if none fits).</summary>
    public static int getCurrentBrarerioLanguageCode(RevitAddin addin)
    {
      int code;
      if (int.TryParse(Registry.readBrarerioLanguage(addin), out code) && code >= 0)
        return code;
      int index = Array.IndexOf(s_languageCultures, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
      return index >= 0 ? index : 1;
    }
  }
}

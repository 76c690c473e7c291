using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Debug = BrareRio.Debug;

namespace BrareRio
{
  /// <summary>
  /// Viewer for BrareRio manual pages.
  /// </summary>
  public static class HelpViewingUtil
  {
    /// <summary>
    /// Shows help for FEAX in a web browser.
    /// </summary>
    /// <param name="htmlPage">The help page to show.</param>
    public static void ShowFEAX(string htmlPage)
    {
      try
      {
        // The help root for FEAX and the page name are joined as plain strings, so htmlPage must
        // carry any separator it needs.
        Uri myUri = new Uri(Application.Instance.HelpRootPath[ResourceProvider.RevitAddin.FEAX] + htmlPage, UriKind.RelativeOrAbsolute);
        
        // Opens the absolute URI with the shell's default handler, usually the web browser; any
        // failure only asserts.
        Process.Start(myUri.AbsoluteUri);  

      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
      }
    }
  }


  /// <summary>
  /// Registry access utils.
  /// </summary>
  public static class Registry
  {
    /// <summary>
    /// Opens the specified key.
    /// </summary>
    /// <param name="hKey"></param>
    /// <param name="subKey"></param>
    /// <param name="options"></param>
    /// <param name="sam"></param>
    /// <param name="phkResult"></param>
    /// <returns></returns>
    [DllImport("advapi32.dll",
        CharSet = CharSet.Auto,
        EntryPoint = "RegOpenKeyEx",
        SetLastError = true)]
    static extern Int32 RegOpenKeyEx_DllImport(
  UIntPtr hKey,
  String subKey,
  UInt32 options,
  Int32 sam,
  out IntPtr phkResult);

    /// <summary>
    /// Gets value from registry.
    /// </summary>
    /// <param name="hKey"></param>
    /// <param name="lpValueName"></param>
    /// <param name="lpReserved"></param>
    /// <param name="lpType"></param>
    /// <param name="lpData"></param>
    /// <param name="lpcbData"></param>
    /// <returns></returns>
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueEx", SetLastError = true)]
    static extern int RegQueryValueEx_DllImport(
        IntPtr hKey,
        string lpValueName,
        int lpReserved,
        out uint lpType,
        StringBuilder lpData,
        ref uint lpcbData);

    /// <summary>
    /// Reads the brarerio language from the registry.
    /// </summary>
    /// <returns></returns>
    public static String readBrarerioLanguage()
    {
      try
      {
        // If the value or key is missing, or on error, "1" is returned as the default language id.
        String keyPath = "Software\\BrareRio" + "\\" + Definitions.FeaMajorRelease + "\\General\\Konfiguration";
        RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath);
        if (regKey != null && regKey.GetValue("Language") != null)
        {
          return regKey.GetValue("Language").ToString();
        }
        else
          return "1";
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return "1";
      }
    }
    /// <summary>
    /// Reads the brarerio value from registryBase 'Software\\BrareRio\\{0}\\General\\Konfiguration.
    /// </summary>
    /// <param name="valueName">Name of the value.</param>
    /// <returns>The string value or null if not successful.</returns>
    public static String readBrarerioValue(String valueName)
    {
      try
      {
        String keyPath = String.Format("Software\\BrareRio\\" + Definitions.FeaMajorRelease + "\\General\\Konfiguration");
        RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath);
        if (regKey != null && regKey.GetValue(valueName) != null)
        {
          return regKey.GetValue(valueName).ToString();
        }
        else
          return null;
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return null;
      }
    }
    /// <summary>
    /// Reads the brarerio multi value from registryBase 'Software\\BrareRio\\{0}\\General\\Konfiguration.
    /// </summary>
    /// <param name="valueName">Name of the value.</param>
    /// <returns>The Multievalue as string array or null if not successful.</returns>
    public static String[] readBrarerioMultiStringValue(String valueName)
    {
      try
      {
        String keyPath = String.Format("Software\\BrareRio\\" + Definitions.FeaMajorRelease + "\\General\\Konfiguration");
        RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath);
        if (regKey != null && regKey.GetValue(valueName) != null)
        {
          // A value stored with a different kind than multi-string gives null here, the same as a
          // missing value.
          return regKey.GetValue(valueName) as String[];
        }
        else
          return null;
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Writes the string value to registry and checks for success.
    /// </summary>
    /// <param name="name">The name of the value.</param>
    /// <param name="data">The data.</param>
    /// <returns>True if successfull.</returns>
    public static Boolean writeBrarerioValue(String name, String data)
    {
      try
      {
        String keyPath = String.Format("Software\\BrareRio\\" + Definitions.FeaMajorRelease + "\\General\\Konfiguration");
        RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath, true);
        if (regKey == null)
        {
          regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath);
        }
        if(regKey != null) 
        {
          regKey.SetValue(name, data, RegistryValueKind.String);
          // The value is read back after writing, so a write that silently fails to persist
          // returns false.
          return regKey.GetValue(name) != null && regKey.GetValue(name).ToString() == data;
        }
        else
          return false;
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Writes the multi string value to registry and checks for success.
    /// </summary>
    /// <param name="name">The name of the value.</param>
    /// <param name="data">The data.</param>
    /// <returns>True if successfull.</returns>
    public static Boolean writeBrarerioMultiStringValue(String name, String[] data)
    { 
      try
      {
        String keyPath = String.Format("Software\\BrareRio\\" + Definitions.FeaMajorRelease + "\\General\\Konfiguration");
        RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath, true);
        if (regKey == null)
        {
          regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath);
        }
        if (regKey != null)
        {
          regKey.SetValue(name, data, RegistryValueKind.MultiString);
          // SequenceEqual throws on a null read-back or null data; the catch turns that into
          // false.
          return regKey.GetValue(name) != null && Enumerable.SequenceEqual((regKey.GetValue(name) as String[]), data);
        }
        else
          return false;
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return false;
      }
    }
    public static bool RegistryValueExists(string name)
    {
      // An existing value of a non-string kind also counts, since readBrarerioValue converts it
      // with ToString.
      string value = readBrarerioValue(name);
      if (value == null)
      {
        return false;
      }
      else
      {
        return true;
      }
    }
    /// <summary>
    /// Build the registry key for the current addin
    /// </summary>
    /// <param name="addin"></param>
    /// <returns></returns>
    public static string RegistryKeyPath(ResourceProvider.RevitAddin addin)
    {
      StringBuilder keyPath = new StringBuilder("Software\\BrareRio", 256);
      // Reinforcement, FEAX and SIX are keyed by the Revit version, while BiMTOOLS and the default
      // branch use the FEA major release. E.g. FEAX gives Software\BrareRio\FEAX\<revit
      // version>\General\Konfiguration.
      String revitversion = ExternalApplicationBase.m_RevitVersion;
      switch (addin)
      {
        case ResourceProvider.RevitAddin.ReinforcementDetailing:
          keyPath.Append(@"\Reinforcement\").Append(revitversion);
          break;
        case ResourceProvider.RevitAddin.BiMTOOLS:
          keyPath.Append(@"\BiMTOOLS\").Append(Definitions.FeaMajorRelease);
          break;
        case ResourceProvider.RevitAddin.FEAX:
          keyPath.Append(@"\FEAX\").Append(revitversion);
          break;
        case ResourceProvider.RevitAddin.SIX:
          keyPath.Append(@"\SIX\").Append(revitversion);
          break;
        default:
          keyPath.Append(@"\").Append(Definitions.FeaMajorRelease);
          break;
      }
      keyPath.Append(@"\General\Konfiguration");
      return keyPath.ToString();
    }
    /// <summary>
    /// Reads the brarerio language from the 
    /// HKEY_CURRENT_USER\Software\BrareRio\FEA Major Version\General value "Language"
    /// </summary>
    /// <param name="addin">the Addin the reg entry should be read</param>
    /// <returns></returns>
    public static string readBrarerioLanguage(ResourceProvider.RevitAddin addin)
    {
      try
      {
        using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryKeyPath(addin)))
        {
          if (regKey?.GetValue("Language") != null)
          {
            return regKey.GetValue("Language").ToString();
          }
          else
            return String.Empty;
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return String.Empty;
      }
    }

    /// <summary>
    /// Writes the ilang value to the 
    /// HKEY_CURRENT_USER\Software\BrareRio\FEA Major Version\General value "Language"
    /// </summary>
    /// <param name="addin">the Addin the reg entry should be written</param>
    /// <param name="ilang">valid brarerio language id 0-8</param>
    public static void writeBrarerioLanguage(ResourceProvider.RevitAddin addin, int ilang)
    {
      try
      {
        // Out-of-range ids only assert and are still written; -1 is written as an empty string,
        // which clears the per-add-in language.
        if (!(((ilang >= 0 && ilang <= 2) || ilang == 6) || ilang == -1))
          Debug.rvt_assert(false, "Unsupported language");
        String keyPath = RegistryKeyPath(addin);
        using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath))
        {
          if (regKey != null)
          {
            String valueToWrite = ilang == -1 ? String.Empty : ilang.ToString();
            regKey.SetValue("Language", valueToWrite, RegistryValueKind.String);
          }
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
      }
    }

    /// <summary>
    /// Reads the string value from the registry.
    /// <para>
    /// All values are saved under HKEY_CURRENT_USER\Software\BrareRio\FEA Major Version\General "Konfiguration" subkey.
    /// </para>
    /// </summary>
    /// <param name="addin">The addin indicates the name of the calling addin.</param>
    /// <param name="keyname">The keyname to read from</param>
    /// <returns>returns either the value or a possible empty string</returns>
    public static string readBrarerioConfigurationKey(ResourceProvider.RevitAddin addin, string keyname)
    {
      if (String.IsNullOrWhiteSpace(keyname))
        return String.Empty;
      try
      {
        using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryKeyPath(addin)))
        {
          String value = regKey?.GetValue(keyname)?.ToString();
          return value ?? String.Empty;
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        // On error "-1" is returned, while a missing key gives an empty string, so callers can
        // tell the two apart.
        return "-1";
      }
    }

    /// <summary>
    /// Writes the string value to the registry.
    /// <para>
    /// All values are saved under HKEY_CURRENT_USER\Software\BrareRio\FEA Major Version\General "Konfiguration" subkey.
    /// </para>
    /// </summary>
    /// <param name="addin">The addin indicates the name of the calling addin.</param>
    /// <param name="keyname">The keyname to write in the registry</param>
    /// <param name="value">the string value to write</param>
    public static void writeBrarerioConfigurationKey(ResourceProvider.RevitAddin addin, string keyname, string value)
    {
      // A null value is ignored here, but an empty string is written.
      if (String.IsNullOrWhiteSpace(keyname) || value == null)
        return;
      try
      {
        using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryKeyPath(addin)))
        {
          regKey?.SetValue(keyname, value, RegistryValueKind.String);
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
      }
    }
    /// <summary>
    /// Exists the brarerio configuration key.
    /// </summary>
    /// <param name="addin">The addin.</param>
    /// <param name="keyname">The keyname.</param>
    /// <returns><c>true</c> if the string value to the registry exists, <c>false</c> otherwise.</returns>
    public static bool existsBrarerioConfigurationKey(ResourceProvider.RevitAddin addin, string keyname)
    {
      if (String.IsNullOrWhiteSpace(keyname))
        return false;
      try
      {
        using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryKeyPath(addin)))
        {
          return regKey?.GetValue(keyname) != null;
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Deletes the brarerio configuration key.
    /// </summary>
    /// <param name="addin">The addin.</param>
    /// <param name="keyname">The keyname.</param>
    public static void deleteBrarerioConfigurationKey(ResourceProvider.RevitAddin addin, string keyname)
    {
      if (String.IsNullOrWhiteSpace(keyname))
        return;
      try
      {
        // Opening with write access is needed for DeleteValue; a missing value throws, and the
        // catch reduces that to an assert.
        using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryKeyPath(addin), true))
        {
          regKey?.DeleteValue(keyname);
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
      }
    }
    /// <summary>
    /// Determines whether reinforcement experimental mode is enabled.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if [is experimental mode enabled]; otherwise, <c>false</c>.
    /// </returns>
    public static bool isExperimentalModeEnabled()
    {
      return isExperimentalModeEnabled(@"Software\BrareRio");
    }
    /// <summary>
    /// Determines whether the registryBase is [in] experimental mode.
    /// </summary>
    /// <param name="strkey">The string value for the registry root. (e.g. Software\BrareRio)</param>
    /// <returns>
    ///   <c>true</c> if [in] experimental mode enabled; otherwise, <c>false</c>.
    /// </returns>
    public static bool isExperimentalModeEnabled(string strkey)
    {
      try
      {
        RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(strkey);
        // Accepts both "1" as a string and 1 as a DWORD; any other kind or value counts as
        // disabled.
        if (regKey != null && regKey.GetValue("Experimental") != null)
        {
          RegistryValueKind type = regKey.GetValueKind("Experimental");
          if (type == RegistryValueKind.String)
          { 
            string value = regKey.GetValue("Experimental") as String;
            return value == "1";
          }
          if (type == RegistryValueKind.DWord)
          {
            // A DWORD value comes back boxed as an int, so this direct cast works for that kind.
            int value = (int)regKey.GetValue("Experimental");
            return value == 1;
          }
        }
        return false;
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return false;
      }
    }

    public static bool IsFeaBenchModeEnabled(string strkey)
    {
      try
      {
        RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(strkey);
        if (regKey != null && regKey.GetValue("FeaBench") != null)
        {
          RegistryValueKind type = regKey.GetValueKind("FeaBench");
          if (type == RegistryValueKind.String)
          {
            string value = regKey.GetValue("FeaBench") as String;
            return value == "1";
          }
          if (type == RegistryValueKind.DWord)
          {
            int value = (int)regKey.GetValue("FeaBench");
            return value == 1;
          }
        }
        return false;
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return false;
      }
    }
    public static bool isAQS()
    {
      // Only the presence of the variable matters; any non-empty value enables this mode.
      string addsettings = System.Environment.GetEnvironmentVariable("MELVOZA_AQS");
      return !String.IsNullOrEmpty(addsettings);
    }
    /// <summary>
    /// Determines whether the NET version is greater or equal to 4.7
    /// </summary>
    /// <returns></returns>
    public static bool Is47NetOrLater()
    {
      int RelVer = GetVersion();
      // The threshold is the minimum Release value that Is47NetOrLater treats as 4.7.
      if (RelVer >= 460798)
        return true;
      
      return false;
    }
    public static bool Is48NetOrLater()
    {
      int RelVer = GetVersion();
      if (RelVer >= 528040)
        return true;

      return false;
    }
    public static NetVersion GetNetVersion()
    { 
      int RelVer = GetVersion();
      // Checks run from newest to oldest, so the first threshold met gives the highest matching
      // version; values of 4.8 or later still map to NET472.
      if (RelVer >= 461808)
        return NetVersion.NET472;
      if (RelVer >= 461308)
        return NetVersion.NET471;
      if (RelVer >= 460798)
        return NetVersion.NET47;
      if (RelVer >= 394802)
        return NetVersion.NET462;
      if (RelVer >= 394254)
        return NetVersion.NET461;
      if (RelVer >= 393295)
        return NetVersion.NET46;
      if (RelVer >= 379893)
        return NetVersion.NET452;
      if (RelVer >= 378675)
        return NetVersion.NET451;
      if (RelVer >= 378389)
        return NetVersion.NET45;

      return NetVersion.Undefined;
    }

    /// <summary>
    /// Gets the Version of the NET-Framework installed on the system.
    /// </summary>
    /// <returns>0 if an error occurred or no .NET is installed.</returns>
    private static int GetVersion()
    {
      int releaseVersion = 0;
      try
      {
        // The 32-bit view of HKLM is read explicitly, so the result does not depend on the process
        // bitness.
        using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
        {
          // If the key is missing, ndpKey is null and the call throws; the catch then leaves
          // releaseVersion at 0, which all the checks above treat as unknown.
          releaseVersion = Convert.ToInt32(ndpKey.GetValue("Release"));
        }
      }
      catch (Exception ex)
      {
        Application.Instance.logError(@"Cannot Read RegistryKey SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\Release: " + ex.Message);

      }
      return releaseVersion;
    }
  }
}

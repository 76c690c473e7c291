using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Debug = BrareRio.Debug;

namespace BrareRio
{
  /// <summary>
  /// Base class for all BrareRio Revit external commands
  /// </summary>
  abstract public partial class ExternalCommandBase : IExternalCommand
  {
    // For reliable related document handling, we can only support one external command active at each point.
    private static ExternalCommandBase s_activeCommand = null;
    private ExternalCommandData m_commandContext;
    // Properties
    /// <summary>
    /// Returns the Revit document in the current command context.
    /// </summary>
    public Document RevitDocument
    {
      get
      {
        if (m_commandContext == null)
        {
          throw new InvalidOperationException();
        }

        return m_commandContext.Application.ActiveUIDocument.Document;
      }
    }
    /// <summary>
    /// Returns the UIApplication for the current command context.
    /// </summary>
    public UIApplication RevitUIApplication
    {
      get
      {
        if (m_commandContext == null)
        {
          throw new InvalidOperationException();
        }

        return m_commandContext.Application;
      }
    }
    /// <summary>
    /// Returns the UIDocument for the current command context.
    /// </summary>
    public UIDocument RevitUIDocument
    {
      get
      {
        if (m_commandContext == null)
        {
          throw new InvalidOperationException();
        }

        return m_commandContext.Application.ActiveUIDocument;
      }
    }
    /// <summary>
    /// Revit journal data for the current command context.
    /// </summary>
    public IDictionary<String, String> RevitJournalData
    {
      get
      {
        if (m_commandContext == null)
        {
          throw new InvalidOperationException();
        }

        return m_commandContext.JournalData;
      }
    }
    /// <summary>
    /// Method override that executes the command logic.
    /// </summary>
    /// <param name="revit">ExternalCommandData provided by the API.</param>
    /// <param name="message">Error message to display on command failure.</param>
    /// <param name="elements">Related Revit elements.</param>
    /// <returns>The result of the command execution.</returns>
    public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
    {
      try
      {
        Application.Instance.logMessage("ExternalCommandBase.Execute(): Starting External Command execution.");
        // The context is stored before anything else so that the Revit* properties work inside
        // checkLicense and subExecute; it is never cleared, so they keep returning the last
        // command's data after Execute returns.
        m_commandContext = revit;
        Application.Instance.pushRevitDocumentContext(revit.Application.ActiveUIDocument.Document);
        // Set before the licence check, so showHelpForActiveCommand can find this command for the
        // whole run; the finally block always resets it to null, including on early licence
        // failure.
        s_activeCommand = this;
        // Check License
        try
        {
          // A false result or an exception here returns Failed before any transaction group
          // exists, so a licence failure leaves nothing to roll back.
          if (!checkLicense(ref message))
          {
            Application.Instance.logMessage("ExternalCommandBase.Execute(): checkLicense failed: " + message);
            return Result.Failed;
          }
        }
        catch (Exception ex)
        {
          Application.Instance.logCritical("ExternalCommandBase.Execute(): Cannot evaluate License." + ex.Message + "\n" + ex.StackTrace);
          return Result.Failed;
        }

        // We're adding a transaction group around the external command execution to give the user an opportunity to roll changes back via Ctrl+Z/Edit->Undo, e.g., when a command fails.
        TransactionGroup transactionGroup = DBUtils.TransactionHelper.createAndStartTransactionGroup(RevitDocument, findCommandTitle());
        // Execute
        Result subExecResult = subExecute(revit, ref message, elements);
        // Assimilate/roll back
        if (transactionGroup != null)
        {
          // Any result other than Succeeded, including Cancelled, rolls back every transaction the
          // command committed inside the group.
          if (subExecResult == Result.Succeeded)
          {
            // Assimilating merges the inner transactions into one undo entry titled with the
            // command name.
            DBUtils.TransactionHelper.assimilateTransactionGroup(transactionGroup);
          }
          else
          {
            // RollBack can return a status other than RolledBack; that case is only logged and
            // asserted, and the command's own result is still returned unchanged.
            TransactionStatus status = transactionGroup.RollBack();
            if (status == TransactionStatus.RolledBack)
            {
              Application.Instance.logMessage("ExternalCommandBase.Execute(): Rolled back External Command transaction group.");
            }
            else
            {
              Debug.rvt_assert(false);
              Application.Instance.logError(String.Format("ExternalCommandBase.Execute(): Failed to roll back the External Command transaction group. TransactionGroup.RollBack() returned {0}", status));
            }
          }
        }

        Application.Instance.logMessage(String.Format("ExternalCommandBase.Execute(): Ending External Command with result {0}.", subExecResult.ToString()));
        return subExecResult;
      }
      catch (Exception exception)
      {
        // An exception thrown by subExecute skips the assimilate and rollback step, so a started
        // transaction group is left to Revit's own handling.
        Debug.rvt_assert(false);
        Application.Instance.logError("ExternalCommandBase.Execute(): Unhandled External Command exception.", exception);

        // Create Error Message for Exception
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(PureMgdUtilsResourceMgr.instance().getProvider().GetString("INTERNAL_EXTERNAL_CMD_ERROR_TEXT"));
        sb.AppendLine(String.Format("Exception message: {0}", exception.Message));
        // The localized error text and exception message go in front of whatever the command
        // already wrote into message, so both reach the user.
        message = sb.ToString() + System.Environment.NewLine + System.Environment.NewLine + message;

        return Result.Failed;
      }
      finally
      {
        // The document context is popped on every exit path, matching the push made near the start
        // of the try block.
        Application.Instance.popRevitDocumentContext();
        s_activeCommand = null;
      }
    }

    /// <summary>
    /// Determines the title of this command from its ribbon item.
    /// </summary>
    /// <returns>The command title without line breaks, or a generic title if it cannot be determined.</returns>
    private String findCommandTitle()
    {
      try
      {
        // Looks the title up through the ribbon button whose class is this command's runtime type;
        // a command without a ribbon button falls back to the generic title.
        RibbonItem ribbonItem = getCommandRibbonItem(RevitUIApplication, GetType());
        if (ribbonItem != null)
        {
          // Ribbon texts may be split over lines; the breaks are removed so the undo entry shows
          // one line.
          return ribbonItem.ItemText.Replace("\r", String.Empty).Replace("\n", String.Empty);
        }

        Application.Instance.logError(String.Format("Failed to determine title of command {0}.", GetType().FullName));
        return "BrareRio command";
      }
      catch (Exception exception)
      {
        Application.Instance.logError("Unexpected exception in ExternalCommand.findCommandTitle()", exception);
        return "BrareRio command";
      }
    }

    /// <summary>
    /// Method override that performs the actual command logic.
    /// </summary>
    /// <param name="revit">Command data from Revit.</param>
    /// <param name="message">Error message to display on command failure.</param>
    /// <param name="elements">Related Revit elements.</param>
    /// <returns>Result state.</returns>
    abstract protected Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements);

    /// <summary>
    /// Method override that checks if a valid license exists for this command.
    /// </summary>
    /// <param name="message">If return value is false, a message that describes the license problem.</param>
    /// <returns>True if a valid license has been found, false otherwise.</returns>
    abstract protected bool checkLicense(ref string message);

    /// <summary>
    /// HelpResourceAttribute is used to make command help available in the Revit UI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    protected sealed class HelpResourceAttribute : Attribute
    {
      /// <summary>
      /// Separates a help resource represented by a HelpResourceAttribute into the different types of help
      /// offered by Revit (web link or local chm file).
      /// </summary>
      public enum HelpResourceType
      {

        /// <summary>
        /// Consists of a file path or keyword string that a Revit will use to search for a help topic.
        /// </summary>
        LocalFile, //ContextualHelpType.ChmFile

        /// <summary>
        /// Consists of a web URL. The web link should point to an html page with help instructions.
        /// </summary>
        Link //ContextualHelpType.Url
      };

      /// <summary>
      /// Resource identifier, may be a file path or URL depending on ResourceType.
      /// </summary>
      private Uri m_uri;

      /// <summary>
      /// Culture to which the help resource applies.
      /// </summary>
      private System.Globalization.CultureInfo m_culture;

      /// <summary>
      /// True if this resource should be used as default when no resource exact matching UI culture exists.
      /// </summary>
      private bool m_isFallback;


      /// <summary>
      /// Type of the help resource (either local file or web link).
      /// </summary>
      public HelpResourceType ResourceType { get; private set; }
      /// <summary>
      /// For help resources of local file type, this returns the resource local file path; 
      /// for help resources of web link type, this returns the web page URL.
      /// </summary>
      public Uri Uri { get => m_uri; }
      /// <summary>
      /// Culture to which this help resource applies.
      /// </summary>
      public System.Globalization.CultureInfo Culture { get => m_culture; }
      /// <summary>
      /// True if this help resource should be used as a default when no matching culture help resource for the UI culture can be found, false otherwise.
      /// </summary>
      public bool IsFallbackResource { get => m_isFallback; }

      /// <summary>
      /// HelpResourceAttribute constructor.
      /// </summary>
      /// <param name="uri">The location of help resource. If ResourceType is Link, this should be a URL pointing to an html file. If ResourceType is LocalFile, this
      /// should be a local file path which will either be passed to ContextualHelpType.ChmFile or ContextualHelpType.Keyword, depending on the system: optionally, the
      /// file path may include an HTML anchor filter as described by msdn: http://msdn.microsoft.com/en-us/library/windows/desktop/ms670319(v=vs.85).aspx </param>
      /// <param name="culture">IETF language tag, see: http://msdn.microsoft.com/en-us/library/ee825488(v=cs.20).aspx </param>
      /// <param name="useAsFallback">Set to true if this resource may be used as a fallback when the exact culture resource is unavailable.</param>
      /// <param name="type">Specifies whether the resource is a local file or a web link.</param>
      public HelpResourceAttribute(String uri, String culture, Boolean useAsFallback = false, HelpResourceType type = HelpResourceType.LocalFile)
      {
        // A bad uri or an unknown culture name throws here; the attribute is then kept in an
        // invalid state instead of failing type loading, and isValid reports false.
        try
        {
          Debug.rvt_assert(!String.IsNullOrEmpty(uri));
          Debug.rvt_assert(!String.IsNullOrEmpty(culture));

          m_uri = new Uri(uri, UriKind.RelativeOrAbsolute);
          m_culture = System.Globalization.CultureInfo.GetCultureInfo(culture);
          m_isFallback = useAsFallback;
          ResourceType = type;
        }
        catch (Exception)
        {
          // Clearing the uri is enough to make isValid false, because isValid requires both the
          // uri and the culture.
          m_uri = null;
        }
      }

      /// <summary>
      /// Checks if this help resource specification is valid.
      /// </summary>
      /// <returns>True if this is a valid help resource, false otherwise.</returns>
      public Boolean isValid()
      {
        return ((m_uri != null) && (m_culture != null));
      }
    }


    /// <summary>
    /// Returns the type of the external command from within a command's PushButton Ribbon item.
    /// </summary>
    /// <param name="app">Revit UIApplication.</param>
    /// <param name="rbItem">Ribbon item for which to return the command type.</param>
    /// <returns>Command type as a Type instance.</returns>
    public static Type getTypeFromCommandRibbonItem(UIApplication app, RibbonItem rbItem)
    {
      if ((app == null) || (rbItem == null))
      {
        throw new ArgumentNullException();
      }

      // Only push buttons carry a class name and assembly path, so other ribbon item kinds yield
      // null.
      if (!(rbItem is PushButton))
      {
        // Only push buttons may trigger commands.
        return null;
      }

      // Read command type info from ribbon item.
      String typeName = (rbItem as PushButton).ClassName;
      String path = (rbItem as PushButton).AssemblyName;
      // Assemblies are matched only by file name without extension, so two loaded assemblies with
      // the same file name in different folders cannot be told apart; the first one found wins.
      String assemblyName = Path.GetFileNameWithoutExtension(path);

      // Find the command assembly, which should already be loaded.
      Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
      Assembly commandAssembly = null;
      foreach (Assembly asm in loadedAssemblies)
      {
        // Dynamic assemblies have no file location, so they are skipped before Location is read.
        if (asm.IsDynamic)
        {
          continue;
        }

        String asmName = Path.GetFileNameWithoutExtension(asm.Location);
        if (asmName == assemblyName)
        {
          commandAssembly = asm;
          break;
        }
      }

      if (commandAssembly != null)
      {
        // Returns null, not an exception, if the assembly no longer contains a type with that
        // name.
        return commandAssembly.GetType(typeName);
      }

      return null;
    }

    /// <summary>
    /// Returns the help resource information for the given external command type.
    /// </summary>
    /// <param name="commandClass">External command type.</param>
    /// <returns>ContextualHelp object providing command help resource information. Null if no resource for command type commandClass exists.</returns>
    public static ContextualHelp getContextualHelp(Type commandClass)
    {
      try
      {
        // Verify args.
        Debug.rvt_assert(commandClass != null);
        // Only subclasses of this base can carry HelpResourceAttribute, so other types return
        // null.
        if ((commandClass == null) || !commandClass.IsSubclassOf(typeof(ExternalCommandBase)))
        {
          return null;
        }

        // Find an applicable resource.
        HelpResourceAttribute resource = getHelpResourceForCurrentCulture(commandClass);
        if (resource == null)
        {
          return null;
        }

        Debug.rvt_assert(resource.isValid());
        Uri resourcePath = resource.Uri;

        // Create and return Revit help object.
        ContextualHelp contextHelp;
        if (resource.ResourceType == HelpResourceAttribute.HelpResourceType.Link)
        {
          // Link resources are passed to Revit as their original string, so only the
          // well-formedness check guards them; no existence check is made.
          if (!Uri.IsWellFormedUriString(resourcePath.OriginalString, UriKind.RelativeOrAbsolute))
          {
            Application.Instance.logError(String.Format("ExternalCommandBase.getContextualHelp(): Resource uri is not well formed UriString: {0}", resourcePath.OriginalString));
            return null;
          }
          contextHelp = new ContextualHelp(ContextualHelpType.Url, resourcePath.OriginalString);
        }
        else
        {
          // Ensure the resource path is an absolute URI.
          if (!resourcePath.IsAbsoluteUri)
          {
            StringBuilder sb = new StringBuilder("file://");
            sb.Append(Path.Combine(Path.GetDirectoryName(commandClass.Assembly.Location), resourcePath.OriginalString));
            resourcePath = new Uri(sb.ToString());
          }

          if (!File.Exists(resourcePath.LocalPath))
          {
            Application.Instance.logError(String.Format("ExternalCommandBase.getContextualHelp(): Resource path does not exist: {0}", resourcePath.LocalPath));
            return null;
          }
          contextHelp = new ContextualHelp(ContextualHelpType.ChmFile, resourcePath.LocalPath);
          // The fragment carries an optional HTML anchor from the attribute's path; it is used as
          // the topic inside the chm file, or is empty when no anchor is given.
          contextHelp.HelpTopicUrl = resourcePath.Fragment;
        }

        return contextHelp;
      }
      catch (Exception exception)
      {
        Debug.rvt_assert(false);
        Application.Instance.logError(String.Format("ExternalCommandBase.getContextualHelp(): Unhandled exception."), exception);
        return null;
      }
    }

    /// <summary>
    /// Makes the help resource (if any) for the active command visible in help / documentation viewer.
    /// </summary>
    public static void showHelpForActiveCommand()
    {
      // Only meaningful while Execute is running, since s_activeCommand is null at every other
      // time.
      if (s_activeCommand == null)
      {
        Debug.rvt_assert(false);
        Application.Instance.logWarning(String.Format("ExternalCommandBase.showHelpForActiveCommand(): No active command."));
        return;
      }

      ContextualHelp contextHelp = getContextualHelp(s_activeCommand.GetType());
      if (contextHelp == null)
      {
        Application.Instance.logWarning(String.Format("ExternalCommandBase.showHelpForActiveCommand(): No help resource for command {0}.", s_activeCommand.GetType().FullName));
        return;
      }

      contextHelp.Launch();
    }

    /// <summary>
    /// Helper method to find a help resource for the given external command type which best matches the current Culture information.
    /// </summary>
    /// <param name="commandClass">External command type.</param>
    /// <returns>HelpResourceAttribute object providing help resource information, or null if the type has no help resources.</returns>
    private static HelpResourceAttribute getHelpResourceForCurrentCulture(Type commandClass)
    {
      // Find the culture info to use for the help resource.
      System.Globalization.CultureInfo currentCulture = ResourceHelper.getCurrentCulture();

      HelpResourceAttribute helpResourceToUse = null;

      // Fetch HelpResourceAttributes associated with the command class.
      object[] attributes = commandClass.GetCustomAttributes(typeof(HelpResourceAttribute), true);

      // Look for culture that exactly matches the UI language, or a parent culture to it.
      foreach (HelpResourceAttribute attr in attributes)
      {
        // Invalid attributes are skipped with an assert, so one bad declaration does not hide the
        // others.
        if (!attr.isValid())
        {
          Debug.rvt_assert(false);
          continue;
        }

        // Matching works in both directions: a "de" resource serves a "de-AT" UI, and a "de-AT"
        // resource also serves a "de" UI. The first match ends the search.
        if (ResourceHelper.isCultureEqualOrChild(attr.Culture, currentCulture)
          || ResourceHelper.isCultureEqualOrChild(currentCulture, attr.Culture))
        {
          helpResourceToUse = attr;
          break;
        }
        else if (attr.IsFallbackResource)
        {
          // A fallback is only kept until a culture match is found; if several fallbacks exist and
          // none matches, the last one in attribute order wins.
          helpResourceToUse = attr;
        }
      }

      return helpResourceToUse;
    }
  };
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace BrareRio
{
  /// <summary>
  /// The add-in application Revit starts: it keeps the session's state for all BrareRio parts
  /// (log, Revit context, licensing mode, help roots), forwards Revit's document and application
  /// events, and runs the AssemblyInitializer of each BrareRio assembly once it is loaded.
  /// </summary>
  public class Application : ExternalApplicationBase
  {
    private static Application s_instance;
    private static readonly object s_logLock = new object();

    private readonly Stack<Document> m_documentContext = new Stack<Document>();
    private readonly HashSet<string> m_initializedAssemblies = new HashSet<string>();
    private readonly Queue<KeyValuePair<RevitContextHandler, object>> m_revitContextQueue = new Queue<KeyValuePair<RevitContextHandler, object>>();
    private UIControlledApplication m_controlledApplication;
    private Document m_lastActiveDocument;

    /// <summary>Work that needs the Revit API context.</summary>
    public delegate void RevitContextHandler(UIApplication app, object data);

    /// <summary>Raised when another document becomes the active one.</summary>
    public delegate void DocumentSwitchedHandler(Document doc);

    public Application()
    {
      if (s_instance == null)
        s_instance = this;
      LogFilePath = Path.Combine(Path.GetTempPath(), "BrareRio", "BrareRio.log");
    }

    /// <summary>The running application; made on first use when Revit has not started one.</summary>
    public static Application Instance
    {
      get
      {
        if (s_instance == null)
          s_instance = new Application();
        return s_instance;
      }
    }

    #region events
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
    public event EventHandler<DocumentCreatingEventArgs> DocumentCreating;
    public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
    public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
    public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;
    public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
    public event EventHandler<DocumentSynchronizingWithCentralEventArgs> DocumentSynchronizingWithCentral;
    public event EventHandler<DocumentSynchronizedWithCentralEventArgs> DocumentSynchronizedWithCentral;
    public event EventHandler<ViewActivatedEventArgs> ViewActivated;
    public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing;
    public event DocumentSwitchedHandler DocumentSwitched;
    #endregion

    #region properties
    public string LogFilePath { get; set; }

    /// <summary>Help root URL per add-in, filled by the assembly initializers.</summary>
    public Dictionary<ResourceProvider.RevitAddin, string> HelpRootPath { get; } = new Dictionary<ResourceProvider.RevitAddin, string>();

    /// <summary>Language number of the analysis programs.</summary>
    public int SPSLanguage { get; set; } = -1;

    /// <summary>Standalone (RXA) licensing mode, switched by the "RXA" setting of the add-in.</summary>
    public bool IsRxa
    {
      get { return Registry.readBrarerioConfigurationKey(ResourceProvider.RevitAddin.AnalysisAndDesign, "RXA") == "1"; }
    }

    /// <summary>Extended (FEA) licensing mode: the mode when the add-in is not in RXA mode.</summary>
    public bool IsFeax
    {
      get { return !IsRxa; }
    }

    /// <summary>Taken from the UI events and the commands Revit runs.</summary>
    public UIApplication RevitUIApplication { get; set; }

    public UIDocument RevitUIDocument
    {
      get { return RevitUIApplication?.ActiveUIDocument; }
    }

    /// <summary>The document pushed last by pushRevitDocumentContext, else the active document.</summary>
    public Document RevitDocument
    {
      get
      {
        if (m_documentContext.Count > 0)
          return m_documentContext.Peek();
        return RevitUIDocument?.Document;
      }
    }
    #endregion

    #region Revit context
    public void pushRevitDocumentContext(Document doc)
    {
      m_documentContext.Push(doc);
    }

    public void popRevitDocumentContext()
    {
      if (m_documentContext.Count > 0)
        m_documentContext.Pop();
      else
        logWarning("Application.popRevitDocumentContext(): No document context to pop.");
    }

    /// <summary>
    /// Runs the handler in the Revit API context: at the next Idling event once the application
    /// has started, at once otherwise.
    /// </summary>
    public void executeInRevitContext(RevitContextHandler handler, object data)
    {
      if (handler == null)
        throw new ArgumentNullException(nameof(handler));
      if (m_controlledApplication == null)
      {
        handler(RevitUIApplication, data);
        return;
      }
      lock (m_revitContextQueue)
        m_revitContextQueue.Enqueue(new KeyValuePair<RevitContextHandler, object>(handler, data));
    }

    private void onIdling(object sender, IdlingEventArgs e)
    {
      if (sender is UIApplication app)
        RevitUIApplication = app;
      while (true)
      {
        KeyValuePair<RevitContextHandler, object> item;
        lock (m_revitContextQueue)
        {
          if (m_revitContextQueue.Count == 0)
            return;
          item = m_revitContextQueue.Dequeue();
        }
        try
        {
          item.Key(RevitUIApplication, item.Value);
        }
        catch (Exception ex)
        {
          logError("Application.executeInRevitContext(): The handler failed.", ex);
        }
      }
    }
    #endregion

    #region documents and paths
    public bool IsProjectDocument(Document doc)
    {
      return doc != null && !doc.IsFamilyDocument;
    }

    /// <summary>True for an empty name or one that is not a valid path.</summary>
    public static bool IsInvalidPathName(string pathName)
    {
      if (string.IsNullOrWhiteSpace(pathName))
        return true;
      try
      {
        return !Path.IsPathRooted(pathName) || pathName.IndexOfAny(Path.GetInvalidPathChars()) >= 0;
      }
      catch (Exception)
      {
        return true;
      }
    }

    /// <summary>
    /// The main system file of the project: "name.cdb" in the folder "name" beside the project
    /// file, or in the working directory override. Empty while the project has not been saved.
    /// The folder is created.
    /// </summary>
    public string MainSystemPathName(Document doc)
    {
      string pathName = MainSystemPathNamePreview(doc);
      if (!string.IsNullOrEmpty(pathName))
        Directory.CreateDirectory(Path.GetDirectoryName(pathName));
      return pathName;
    }

    /// <summary>The main system file of the active document.</summary>
    public string MainSystemPathName()
    {
      return MainSystemPathName(RevitDocument);
    }

    /// <summary>
    /// As MainSystemPathName, without creating the folder; the folder "name" lies in the project's
    /// working directory override when one is set.
    /// </summary>
    public string MainSystemPathNamePreview(Document doc)
    {
      string pathName = MainSystemDefaultPathNamePreview(doc), directory;
      if (string.IsNullOrEmpty(pathName) || !new DBUtils.ProjectDictionaryAccess(doc).readFromDictionary(WorkingDirectoryOverrideKey, out directory) || string.IsNullOrWhiteSpace(directory))
        return pathName;
      return Path.Combine(directory, Path.GetFileName(Path.GetDirectoryName(pathName)), Path.GetFileName(pathName));
    }

    /// <summary>The project dictionary entry of the working directory override (009's FeaxProjectCommonSettings).</summary>
    public const string WorkingDirectoryOverrideKey = "BrareRio_FeaxProjectCommonSettings_WorkingDirectoryOverride";

    public string MainSystemDefaultPathNamePreview(Document doc)
    {
      if (doc == null || string.IsNullOrWhiteSpace(doc.PathName))
        return string.Empty;
      string name = Path.GetFileNameWithoutExtension(doc.PathName);
      return Path.Combine(Path.GetDirectoryName(doc.PathName), name, name + ".cdb");
    }
    #endregion

    #region logging
    public void logMessage(string message) { log("INFO", message, null); }
    public void logDebug(string message) { log("DEBUG", message, null); }
    public void logWarning(string message) { log("WARNING", message, null); }
    public void logError(string message) { log("ERROR", message, null); }
    public void logError(string message, Exception exception) { log("ERROR", message, exception); }
    public void logCritical(string message) { log("CRITICAL", message, null); }
    public void logCritical(string message, Exception exception) { log("CRITICAL", message, exception); }

    /// <summary>Appends a line to the log file; logging never throws.</summary>
    private void log(string level, string message, Exception exception)
    {
      try
      {
        string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}", DateTime.Now, level, message);
        if (exception != null)
          line += Environment.NewLine + exception;
        lock (s_logLock)
        {
          Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
          File.AppendAllText(LogFilePath, line + Environment.NewLine);
        }
      }
      catch (Exception)
      {
      }
    }
    #endregion

    #region start-up
    /// <summary>Forwards Revit's events and initializes the BrareRio assemblies.</summary>
    protected override Result subOnStartup()
    {
      m_controlledApplication = RevitUiApplication;
      if (s_instance != this)
        s_instance = this;
      logMessage("Application.OnStartup(): Starting BrareRio.");

      var app = RevitUiApplication.ControlledApplication;
      app.DocumentOpened += (s, e) => DocumentOpened?.Invoke(s, e);
      app.DocumentCreating += (s, e) => DocumentCreating?.Invoke(s, e);
      app.DocumentChanged += (s, e) => DocumentChanged?.Invoke(s, e);
      app.DocumentSaving += (s, e) => DocumentSaving?.Invoke(s, e);
      app.DocumentSavingAs += (s, e) => DocumentSavingAs?.Invoke(s, e);
      app.DocumentClosing += onDocumentClosing;
      app.DocumentSynchronizingWithCentral += (s, e) => DocumentSynchronizingWithCentral?.Invoke(s, e);
      app.DocumentSynchronizedWithCentral += (s, e) => DocumentSynchronizedWithCentral?.Invoke(s, e);
      // The analysis plugin keeps its data format version in each project it sees.
      Plugin plugin = Plugin.instance();
      app.DocumentOpened += plugin.OnDocumentOpened;
      app.DocumentCreating += plugin.OnDocumentCreating;
      app.DocumentChanged += plugin.OnDocumentChanged;
      app.DocumentSaving += plugin.OnDocumentSaving;
      app.DocumentSaved += plugin.OnDocumentSaved;
      app.DocumentSavingAs += plugin.OnDocumentSavingAs;
      app.DocumentSavedAs += plugin.OnDocumentSavedAs;
      app.DocumentClosing += plugin.OnDocumentClosing;
      app.DocumentClosed += plugin.OnDocumentClosed;
      app.DocumentOpening += plugin.OnDocumentOpening;
      app.DocumentSynchronizingWithCentral += plugin.OnDocumentSynchronizingWithCentral;
      app.DocumentSynchronizedWithCentral += plugin.OnDocumentSynchronizedWithCentral;
      DocumentSwitched += plugin.OnDocumentSwitched;

      RevitUiApplication.ViewActivated += onViewActivated;
      RevitUiApplication.ApplicationClosing += (s, e) => ApplicationClosing?.Invoke(s, e);
      RevitUiApplication.Idling += onIdling;

      // Assemblies loaded later are initialized when they load.
      AppDomain.CurrentDomain.AssemblyLoad += onAssemblyLoad;
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        initializeAssembly(assembly);
      return Result.Succeeded;
    }

    protected override Result subOnShutdown()
    {
      AppDomain.CurrentDomain.AssemblyLoad -= onAssemblyLoad;
      m_controlledApplication = null;
      logMessage("Application.OnShutdown(): BrareRio ends.");
      return Result.Succeeded;
    }

    private void onAssemblyLoad(object sender, AssemblyLoadEventArgs e)
    {
      initializeAssembly(e.LoadedAssembly);
    }

    private void onDocumentClosing(object sender, DocumentClosingEventArgs e)
    {
      DocumentClosing?.Invoke(sender, e);
      if (e.Document == m_lastActiveDocument)
        m_lastActiveDocument = null;
    }

    private void onViewActivated(object sender, ViewActivatedEventArgs e)
    {
      if (sender is UIApplication app)
        RevitUIApplication = app;
      ViewActivated?.Invoke(sender, e);
      Document doc = e.CurrentActiveView?.Document;
      if (doc != null && doc != m_lastActiveDocument)
      {
        m_lastActiveDocument = doc;
        DocumentSwitched?.Invoke(doc);
      }
    }

    /// <summary>Runs the AssemblyInitializer classes of a BrareRio assembly, once per assembly.</summary>
    private void initializeAssembly(Assembly assembly)
    {
      if (m_controlledApplication == null || assembly.IsDynamic)
        return;
      string name = assembly.GetName().Name;
      if (name != typeof(Application).Assembly.GetName().Name
        && !assembly.GetReferencedAssemblies().Any(r => r.Name == typeof(Application).Assembly.GetName().Name))
        return;
      lock (m_initializedAssemblies)
      {
        if (!m_initializedAssemblies.Add(assembly.FullName))
          return;
      }

      Type[] types;
      try
      {
        types = assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException ex)
      {
        types = ex.Types.Where(t => t != null).ToArray();
      }

      foreach (Type type in types.Where(t => t.IsSubclassOf(typeof(AssemblyInitializerBase)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
      {
        try
        {
          logMessage(string.Format("Application: Initializing assembly {0} with {1}.", name, type.FullName));
          var initializer = (AssemblyInitializerBase)Activator.CreateInstance(type);
          initializer.onAssemblyLoaded(m_controlledApplication);
        }
        catch (Exception ex)
        {
          logError(string.Format("Application: Initializer {0} failed.", type.FullName), ex);
        }
      }
    }
    #endregion
  }
}

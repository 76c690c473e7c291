/*
 * A Revit add-in base class that routes document events to overridable hooks and stamps each
 * project with the add-in's data format version. Each public On* handler forwards to a protected
 * virtual sub* hook. The saving, saved, saving-as, saved-as, opened and switched handlers run
 * their hook between createAndStartTransactionGroup and assimilateTransactionGroup. A VersionInfo
 * record, keyed by the add-in id, is written into the project dictionary on a document's first
 * save-as. On open, the stored format is compared with FORMAT_VERSION, and older documents are
 * upgraded and re-stamped before the opened hook runs. UIHelpers shows message boxes captioned
 * with the plugin name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Web.Script.Serialization;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;

namespace BrareRio
{
  /// <summary>
  /// Subclasses pass id, name and format version to the constructor; raising the format version
  /// makes documents stamped with a lower one go through upgradeFromFormatVersion when next opened.
  /// </summary>
  public abstract class ApplicationPlugin
  {
    #region declarations
    private string m_name = "";
    private readonly string m_basePath;
    /// <summary>
    /// Set once in the constructor and compared against the format version stored in each opened
    /// document.
    /// </summary>
    protected readonly int FORMAT_VERSION;
    private AddInId m_id;
    #endregion

    #region class: UIHelpers
    /// <summary>
    /// Every box is modal and its caption is built from the plugin Name at call time, so a later
    /// change to Name shows up in subsequent captions.
    /// </summary>
    public class UIHelpers
    {
      private ApplicationPlugin m_addin;

      internal UIHelpers(ApplicationPlugin addin) { m_addin = addin; }

      public void showError(string message)
      { MessageBox.Show(message, m_addin.Name + ": Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }

      public void showError(string message, string caption)
      { MessageBox.Show(message, m_addin.Name  + ": " + caption, MessageBoxButtons.OK, MessageBoxIcon.Error); }

      public void showWarning(string message)
      { MessageBox.Show(message, m_addin.Name  + ": Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning); }

      public void showWarning(string message, string caption)
      { MessageBox.Show(message, m_addin.Name + ": " + caption, MessageBoxButtons.OK, MessageBoxIcon.Warning); }

      public void showInfo(string message)
      { MessageBox.Show(message, m_addin.Name, MessageBoxButtons.OK, MessageBoxIcon.Information); }

      public void showInfo(string message, string caption)
      { MessageBox.Show(message, m_addin.Name + ": " + caption, MessageBoxButtons.OK, MessageBoxIcon.Information); }

      /// <summary>
      /// Returns true for Yes; OK is also accepted, anything else (No, closing the box) gives
      /// false.
      /// </summary>
      public bool yesno(string message)
      { DialogResult res = MessageBox.Show(message, m_addin.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Question); return res == DialogResult.Yes || res == DialogResult.OK; }

      public bool yesno(string message, string caption)
      { DialogResult res = MessageBox.Show(message, m_addin.Name + ": " + caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question); return res == DialogResult.Yes || res == DialogResult.OK; }
    }
    #endregion

    #region properties
    public UIHelpers UI { get; private set; }
    public string Name      { get { return m_name; }      set { m_name = value; } }
    public string BasePath  { get { return m_basePath; } }
    public AddInId Id { get { return m_id; } }
    #endregion
    
    #region construction / destruction

    /// <summary>
    /// A null name becomes an empty string. BasePath uses GetType(), so it is the folder of the
    /// concrete subclass's assembly, not necessarily this one's.
    /// </summary>
    protected ApplicationPlugin(AddInId id, string name, int formatVersion)
    { m_id = id; m_name = name != null ? name : ""; FORMAT_VERSION = formatVersion;
      m_basePath = Path.GetDirectoryName(GetType().Assembly.Location);
      UI = new UIHelpers(this); }
    #endregion

    #region event handlers
    /// <summary>
    /// If no transaction group is created (null), the hook still runs and nothing is assimilated;
    /// the same pattern holds for the other grouped handlers.
    /// </summary>
    public void OnDocumentSaving(object sender, DocumentSavingEventArgs e)
    { var trxGrp = DBUtils.TransactionHelper.createAndStartTransactionGroup(e.Document, string.Format("BrareRio {0} - OnDocumentSaving", m_name));
      subOnDocumentSaving(sender, e);
      if (trxGrp != null) DBUtils.TransactionHelper.assimilateTransactionGroup(trxGrp); }

    public void OnDocumentSaved(object sender, DocumentSavedEventArgs e)
    { var trxGrp = DBUtils.TransactionHelper.createAndStartTransactionGroup(e.Document, string.Format("BrareRio {0} - OnDocumentSaved", m_name));
      subOnDocumentSaved(sender, e);
      if (trxGrp != null) DBUtils.TransactionHelper.assimilateTransactionGroup(trxGrp); }

    public void OnDocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
    { var trxGrp = DBUtils.TransactionHelper.createAndStartTransactionGroup(e.Document, string.Format("BrareRio {0} - OnDocumentSavingAs", m_name));
      subOnDocumentSavingAs(sender, e);
      // An empty PathName means the document has never been saved, so the version stamp is written
      // only on its first save; later save-as calls on a saved document leave the stored record as
      // it is.
      if (string.IsNullOrWhiteSpace(e.Document.PathName)) //no previous save
      { using (Transaction trx = new Transaction(e.Document)) {
          // The stamp is written and committed only if the transaction actually started; otherwise
          // the save proceeds without it.
          if (trx.Start("Save current format version") == TransactionStatus.Started) {
            saveVersionInfoToDocument(e.Document);
            trx.Commit(); }} }
      if (trxGrp != null) DBUtils.TransactionHelper.assimilateTransactionGroup(trxGrp); }

    public void OnDocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
    { var trxGrp = DBUtils.TransactionHelper.createAndStartTransactionGroup(e.Document, string.Format("BrareRio {0} - OnDocumentSavedAs", m_name));
      subOnDocumentSavedAs(sender, e);
      if (trxGrp != null) DBUtils.TransactionHelper.assimilateTransactionGroup(trxGrp); }

    public void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
    { subOnDocumentClosing(sender, e); }

    public void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
    { subOnDocumentClosed(sender, e); }

    public void OnDocumentCreating(object sender, DocumentCreatingEventArgs e)
    { subOnDocumentCreating(sender, e); }

    public void OnDocumentOpening(object sender, DocumentOpeningEventArgs e)
    { subOnDocumentOpening(sender, e); }
    
    public void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
    { var trxGrp = DBUtils.TransactionHelper.createAndStartTransactionGroup(e.Document, string.Format("BrareRio {0} - OnDocumentOpened", m_name));
      // vi is always assigned, even when nothing was found, so the comparisons below work on a
      // fresh VersionInfo's default FormatVersion in that case.
      VersionInfo vi; bool bVersionInfoFound = loadVersionInfoFromDocument(e.Document, out vi);
      // Example: plugin at 3, document stamped 5 gives a critical log and no upgrade; document
      // stamped 2 takes the upgrade branch; equal versions skip both, and the opened hook runs in
      // every case.
      if (FORMAT_VERSION < vi.FormatVersion) // can not be loaded
      { Debug.rvt_assert(false); Application.Instance.logCritical("ApplicationPlugin.OnDocumentOpened(): Project was saved with a later version of the plugin."); }
      else if (FORMAT_VERSION > vi.FormatVersion) // can be loaded but needs to be updated
      { using (Transaction trx = new Transaction(e.Document))
        { trx.Start(string.Format("Upgrading plugin {0}", Name));
          // The upgrade hook is called only when a record was found; without one the document is
          // just stamped with the current version.
          if (bVersionInfoFound)
            upgradeFromFormatVersion(e.Document, vi.FormatVersion);
          saveVersionInfoToDocument(e.Document); //Add current version info, even if above did not get VersionInfo
          trx.Commit(); }}
      
      // Runs after any upgrade transaction has committed, so subclass hooks see data in the
      // current format.
      subOnDocumentOpened(sender, e);
      if (trxGrp != null) DBUtils.TransactionHelper.assimilateTransactionGroup(trxGrp); }

    public void OnDocumentSynchronizingWithCentral(object sender, DocumentSynchronizingWithCentralEventArgs e)
    { subOnDocumentSynchronizingWithCentral(sender, e); }
    
     public void OnDocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs e)
    { subOnDocumentSynchronizedWithCentral(sender, e); }
    
    /// <summary>
    /// Receives the document directly rather than event args, so it is raised from some other point
    /// than a Revit document event.
    /// </summary>
    public void OnDocumentSwitched(Autodesk.Revit.DB.Document doc)
    { var trxGrp = DBUtils.TransactionHelper.createAndStartTransactionGroup(doc, string.Format("BrareRio {0} - OnDocumentSwitched", m_name));
      subOnDocumentSwitched(doc);
      if (trxGrp != null) DBUtils.TransactionHelper.assimilateTransactionGroup(trxGrp); }

    public void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
    { subOnDocumentChanged(sender, e); }
    #endregion

    #region virtual Event Handler Looks incl. generic upgrade handler protected virtual void subOnDocument*(object sender, *EventArgs e)
    protected virtual void subOnDocumentSaving(object sender, DocumentSavingEventArgs e)
    { }

    protected virtual void subOnDocumentSaved(object sender, DocumentSavedEventArgs e)
    { }

    protected virtual void subOnDocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
    { }

    protected virtual void subOnDocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
    { }

    protected virtual void subOnDocumentClosing(object sender, DocumentClosingEventArgs e)
    { }

    protected virtual void subOnDocumentClosed(object sender, DocumentClosedEventArgs e)
    { }

    protected virtual void subOnDocumentCreating(object sender, DocumentCreatingEventArgs e)
    { }

    protected virtual void subOnDocumentOpening(object sender, DocumentOpeningEventArgs e)
    { }

    protected virtual void subOnDocumentOpened(object sender, DocumentOpenedEventArgs e)
    { }

    protected virtual void subOnDocumentSynchronizingWithCentral(object sender, DocumentSynchronizingWithCentralEventArgs e)
    { }

    protected virtual void subOnDocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs e)
    { }

    protected virtual void subOnDocumentSwitched(Autodesk.Revit.DB.Document doc)
    { }

    protected virtual void subOnDocumentChanged(object sender, DocumentChangedEventArgs e)
    { }

    /// <summary>
    /// Called inside the open transaction of OnDocumentOpened with the older stored version;
    /// overrides migrate data from that version to FORMAT_VERSION. The new stamp is saved
    /// afterwards by the caller.
    /// </summary>
    protected virtual void upgradeFromFormatVersion(Document doc, int documentFormatVersion)
    { }
    #endregion

    #region private save and load functions for VersionInfo for detecting differences in format or assembly version of plugin
    /// <summary>
    /// Needs an already started transaction, which both callers provide; family documents are
    /// skipped, and failures are logged rather than thrown, so a failed stamp never aborts a save
    /// or open.
    /// </summary>
    private void saveVersionInfoToDocument(Document doc)
    { try
      { if (doc.IsFamilyDocument)
          return;
        if (!doc.IsModifiable)
        { Debug.rvt_assert(false); 
          return; } 

        Application.Instance.logMessage(string.Format("ApplicationPlugin.saveVersionInfoToDocument(): Saving version information to {0}.", doc.PathName));

        VersionInfo vi = new VersionInfo();
        vi.AssemblyVersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        vi.FormatVersion = FORMAT_VERSION;

        var dictionaryAccess = new DBUtils.ProjectDictionaryAccess(doc);
        // The key combines the add-in GUID with a suffix, so add-ins with different ids keep
        // separate records in the same document.
        dictionaryAccess.serializeToDictionary<VersionInfo>(m_id.GetGUID().ToString() + "_VersionInfo", vi);
        Application.Instance.logMessage(string.Format("ApplicationPlugin.saveVersionInfoToDocument(): Saved assembly version is {0}", vi.AssemblyVersionString));
        Application.Instance.logMessage(string.Format("ApplicationPlugin.saveVersionInfoToDocument(): Saved format version is {0}", vi.FormatVersion));
      }
      catch (Exception e)
      { Debug.rvt_assert(false); Application.Instance.logError("Failed to save VersionInfo.", e); }
    }

    /// <summary>
    /// Returns true only when a record with a non-blank assembly version was read; vi is set on
    /// every path, including family documents and exceptions.
    /// </summary>
    private bool loadVersionInfoFromDocument(Document doc, out VersionInfo vi)
    { try
      { if (doc.IsFamilyDocument)
        { vi = new VersionInfo();
          return false; }

        Application.Instance.logMessage(string.Format("ApplicationPlugin.loadVersionInfoFromDocument(): Loading version information from {0}.", doc.PathName));

        var dictionaryAccess = new DBUtils.ProjectDictionaryAccess(doc);
        dictionaryAccess.deserializeFromDictionary<VersionInfo>(m_id.GetGUID().ToString() + "_VersionInfo", out vi);
        Application.Instance.logMessage(string.Format("ApplicationPlugin.loadVersionInfoFromDocument(): Loaded assembly version is {0}.", vi.AssemblyVersionString));
        Application.Instance.logMessage(string.Format("ApplicationPlugin.loadVersionInfoFromDocument(): Loaded format version is {0}.", vi.FormatVersion.ToString()));
        // A record whose assembly version is blank counts as not found, so OnDocumentOpened will
        // stamp the document but not call the upgrade hook.
        return !string.IsNullOrWhiteSpace(vi.AssemblyVersionString);
      }
      catch (Exception e)
      { Debug.rvt_assert(false); Application.Instance.logError("Failed to load VersionInfo.", e); }

      // Reached only after an exception, giving the caller a fresh VersionInfo and false.
      vi = new VersionInfo();
      return false;
    }
    #endregion
  }
}

/*
 * Runs a Revit updater through a fixed sequence, with subclasses supplying the actual work through
 * the three abstract hooks. Execute first checks the update data and document, and skips null
 * data, a missing document, family documents and non-modifiable documents. It then stores the data
 * and runs subExecute inside a pushed document context. Any exception is logged and shown in a
 * dialog instead of being rethrown. RevitDocument works only after Execute has stored data.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Text;
using Debug = BrareRio.Debug;

namespace BrareRio
{
    abstract public class DynamicUpdaterBase : IUpdater
    {
	    /// <summary>
	    /// Built once in the constructor from the add-in id and guid, and handed back unchanged by
	    /// GetUpdaterId.
	    /// </summary>
	    UpdaterId m_updaterId;
	    String m_updaterName;
        /// <summary>
        /// Stays null until Execute accepts data, then holds the latest accepted data.
        /// </summary>
        protected UpdaterData m_updaterData;

	    protected Document RevitDocument
	    {
		    get
		    {
			    // Fails when called before any Execute has passed its checks, for example from a
			    // constructor.
			    if (m_updaterData == null)
			    {
				    throw new System.InvalidOperationException();
			    }

			    return m_updaterData.GetDocument();
		    }
	    }

	    protected DynamicUpdaterBase(AddInId addinId, Guid updaterId, String name)
	    {
		    if ((addinId == null)
			    || (name == null))
		    {
			    throw new ArgumentNullException();
		    }

		    // Null and empty names raise different exceptions: null hits the earlier
		    // ArgumentNullException.
		    if (name.Length == 0)
		    {
			    throw new ArgumentException("Name must not be empty.");
		    }

		    m_updaterId = new UpdaterId(addinId, updaterId);
		    m_updaterName = name;
	    }

	    public UpdaterId GetUpdaterId()
	    {
		    return m_updaterId;
	    }

	    public String GetUpdaterName()
	    {
		    return m_updaterName;
	    }

	    public String GetAdditionalInformation()
	    {
		    return subGetAdditionalInformation();
	    }

	    public ChangePriority GetChangePriority()
	    {
		    return subGetChangePriority();
	    }

	    public void Execute(UpdaterData data)
	    {
		    try
		    {
			    // Check for data validity.
			    if (data == null)
			    {
				    Debug.rvt_assert(false);
				    return;
			    }

			    Document document = data.GetDocument();
			    if (document == null)
			    {
				    Debug.rvt_assert(false);
				    Application.Instance.logWarning("DynamicUpdaterBase Execute(): Skipping updater execution for invalid document.");
				    return;
			    }
			    // Family documents are an expected skip, so they are logged as a message with no
			    // assert.
			    if (document.IsFamilyDocument)
			    {
				    // We ignore family documents.
				    Application.Instance.logMessage(String.Format("DynamicUpdaterBase.Execute(): Skipping updater execution for Family Document {0}.", document.PathName));
				    return;
			    }
			    if (!document.IsModifiable)
			    {
				    Debug.rvt_assert(false);
				    Application.Instance.logWarning(String.Format("DynamicUpdaterBase Execute(): Skipping updater execution for non-modifiable document {0}.", document.PathName));
				    return;
			    }

			    // Stored before subExecute so that overrides can read RevitDocument.
			    m_updaterData = data;
                Application.Instance.pushRevitDocumentContext(document);
			    subExecute(data);
                Application.Instance.popRevitDocumentContext();
		    }
		    catch (Exception exception)
		    {
			    // The exception is not rethrown to Revit; the user sees the resource text plus the
			    // exception message.
			    Debug.rvt_assert(false);
			    Application.Instance.logError("Unhandled External Command exception.", exception);

			    // Create Error Message for Exception
			    StringBuilder sb = new StringBuilder();
			    sb.AppendLine(PureMgdUtilsResourceMgr.instance().getProvider().GetString("INTERNAL_EXTERNAL_CMD_ERROR_TEXT"));
			    sb.AppendLine(String.Format("Exception message: {0}", exception.Message));
			    String message = sb.ToString() + System.Environment.NewLine + System.Environment.NewLine;

			    // Show message
			    TaskDialog.Show("BrareRio Updater Error", message);
                Application.Instance.popRevitDocumentContext();
		    }
	    }

	    protected abstract void subExecute(UpdaterData data);

	    protected abstract String subGetAdditionalInformation();

	    protected abstract ChangePriority subGetChangePriority();
    };
}

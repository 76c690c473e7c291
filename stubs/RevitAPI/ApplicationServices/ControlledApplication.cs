// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices.ControlledApplication): not Revit's code, written from the add-ins' calls.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// The session as an application add-in sees it at start-up: the document events it can
    /// subscribe to. The host raises them through the Raise* methods.
    /// </summary>
    public class ControlledApplication
    {
        /// <summary>
        /// Revit creates this object itself; here the host builds it and links it to the session.
        /// </summary>
        public ControlledApplication(Application application)
        {
            Application = application;
            application.ControlledApplication = this;
        }

        /// <summary>The session behind it.</summary>
        public Application Application { get; }

        public string VersionNumber => Application.VersionNumber;

        public LanguageType Language => Application.Language;

        /// <summary>
        /// Unlike Revit, which raises each of these events, only the five with a Raise method below
        /// can fire here; the rest never do.
        /// </summary>
        public event EventHandler<DocumentCreatingEventArgs> DocumentCreating;
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        public event EventHandler<DocumentSavedEventArgs> DocumentSaved;
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentSynchronizingWithCentralEventArgs> DocumentSynchronizingWithCentral;
        public event EventHandler<DocumentSynchronizedWithCentralEventArgs> DocumentSynchronizedWithCentral;
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        public void RaiseDocumentOpening(DocumentOpeningEventArgs e) => DocumentOpening?.Invoke(Application, e);
        public void RaiseDocumentOpened(DocumentOpenedEventArgs e) => DocumentOpened?.Invoke(Application, e);
        public void RaiseDocumentClosing(DocumentClosingEventArgs e) => DocumentClosing?.Invoke(Application, e);
        internal void RaiseDocumentChanged(DocumentChangedEventArgs e) => DocumentChanged?.Invoke(Application, e);
        public void RaiseApplicationInitialized() => ApplicationInitialized?.Invoke(Application, new ApplicationInitializedEventArgs());
    }
}

// Stand-in for the Revit API (Autodesk.Revit.UI.Events.ViewActivatedEventArgs): not Revit's code, written from the add-ins' calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document, View previousActiveView, View currentActiveView)
        {
            Document = document;
            PreviousActiveView = previousActiveView;
            CurrentActiveView = currentActiveView;
        }

        public Document Document { get; }

        public View PreviousActiveView { get; }

        public View CurrentActiveView { get; }
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB.Events.RevitAPIEventArgs): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIEventArgs : EventArgs
    {
        public bool Cancellable { get; protected set; }

        private bool m_cancelled;

        public void Cancel()
        {
            if (Cancellable)
                m_cancelled = true;
        }
    }
}

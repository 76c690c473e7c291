// Stand-in for the Revit API (Autodesk.Revit.UI.Events.IdlingEventArgs): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
    }
}

// Stand-in for the Revit API (Autodesk.Revit.UI.Events.ComboBoxDropDownOpenedEventArgs): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.UI.Events
{
    public class ComboBoxDropDownOpenedEventArgs : EventArgs
    {
        public ComboBoxDropDownOpenedEventArgs(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }
}

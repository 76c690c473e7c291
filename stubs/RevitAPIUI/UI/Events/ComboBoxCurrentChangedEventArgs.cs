// Stand-in for the Revit API (Autodesk.Revit.UI.Events.ComboBoxCurrentChangedEventArgs): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.UI.Events
{
    public class ComboBoxCurrentChangedEventArgs : EventArgs
    {
        public ComboBoxCurrentChangedEventArgs(UIApplication application, ComboBoxMember oldValue, ComboBoxMember newValue)
        {
            Application = application;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public UIApplication Application { get; }

        public ComboBoxMember OldValue { get; }

        public ComboBoxMember NewValue { get; }
    }
}

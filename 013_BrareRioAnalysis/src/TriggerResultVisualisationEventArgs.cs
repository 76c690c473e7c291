/*
 * Carries the Revit View in which result visualisation should be triggered.
 */
using Autodesk.Revit.DB;
using System;

namespace BrareRio.Analysis;

public class TriggerResultVisualisationEventArgs : EventArgs
{
    public View View { get; private set; }

    public TriggerResultVisualisationEventArgs(View view)
    {
        View = view;
    }
}

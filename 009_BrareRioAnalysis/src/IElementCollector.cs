/*
 * Internal contract that returns the collection of ElementIdentifier values to work on.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;


namespace BrareRio.Analysis
{
    internal interface IElementCollector
    {
        ICollection<ElementIdentifier> collectElements();
    }
}

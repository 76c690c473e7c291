/*
 * Holds one reported failure: its code flags, the affected element ids and display text.
 * FailureLevel keeps only the severity bits of the code, FailureName takes its text from
 * FailureHandler, and ElementId turns the id list into a short summary string.
 */
using System.Collections.Generic;
using System.Text;

using Autodesk.Revit.DB;

namespace BrareRio.Revit.Supplements
{
    public class FailureItem
    {
        public bool Selected { get; set; }

        public string FailureName => FailureHandler.FailureMessage(FailureCode);

        public FailureHandler.FailureCode FailureLevel
        {
            get
            {
                // Clears every bit except Error, Warning and Information, so any other flags in
                // the code do not show up in the level.
                FailureHandler.FailureCode level = FailureCode
                    & (FailureHandler.FailureCode.Error
                        | FailureHandler.FailureCode.Warning
                        | FailureHandler.FailureCode.Information);
                return level;
            }
        }

        public string ElementId
        {
            get
            {
                StringBuilder builder = new StringBuilder(255);
                if (ElementIds.Count > 0)
                {
                    int n = 0;
                    foreach (ElementId id in ElementIds)
                    {
                        // Shows at most two ids: for ids 5, 7, 9 the third pass appends ", ..."
                        // and stops, giving "5, 7, ...".
                        if ((++n) > 2) { builder.Append(", ..."); break; };
                        if (n > 1) builder.Append(", ");
                        builder.Append(id);
                    }
                }
                else
                {
                    // An empty id list gives twenty spaces followed by "!".
                    builder.Append(' ', 20).Append('!');
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// A new item counts as an error until a code is set.
        /// </summary>
        public FailureHandler.FailureCode FailureCode { get; set; } = FailureHandler.FailureCode.Error;
        public List<ElementId> ElementIds = new List<ElementId>();

        public string ElementName { get; set; } = string.Empty;

        public string CategoryName { get; set; } = string.Empty;

        public string LocationMark { get; set; } = string.Empty;
    }
}

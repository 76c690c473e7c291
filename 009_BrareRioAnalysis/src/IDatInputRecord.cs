/*
 * Exposes attributes keyed by string, each with description, value and DatInput text.
 */
using System.Collections.Generic;


namespace BrareRio.Analysis
{
    public interface IDatInputRecord
    {
        Dictionary<string, (string Description, string Value, string DatInput)> AttributeDictionary { get; }

    }
}

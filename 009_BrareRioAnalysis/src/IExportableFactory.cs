/*
 * Internal contract that turns element identifiers into a collection of exportables.
 */
using System.Collections.Generic;


namespace BrareRio.Analysis
{
    internal interface IExportableFactory
    {
        ICollection<IExportable> createExportables(IEnumerable<ElementIdentifier> elementIds);
    }
}
